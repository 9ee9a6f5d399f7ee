// Stand-in for the game's server: reward crates (slots, unlock, open) and rolling a reward's contents from SMReward.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno.Net;

namespace Pellabex.GameServer
{
	public partial class Server
	{
		int nextRewardId = 1;

		void RegisterRewards()
		{
			handlers[ClientCommand.UnlockReward] = (s, r) => {
				JObject reward = UserReward(s.User, (int)r["id"]);
				JObject model = Row("SMReward", (string)reward?["rewardId"]);
				// One slot crate unlocks at a time (the free crates keep their own chain).
				if (model == null || (bool)reward["unlocking"] || Rewards(s.User).Any(x => (int)x["slotIndex"] >= 0 && (bool)x["unlocking"] && DateTime.Parse((string)x["unlockEndDate"]).ToUniversalTime() > DateTime.UtcNow))
					return Error(ClientCommand.UnlockReward, ServerError.Command);
				reward["unlocking"] = true;
				reward["unlockEndDate"] = Now((int?)model["unlockTime"] ?? 0);
				return Message(ServerCommand.UnlockReward, new JObject { ["unlockEndDate"] = reward["unlockEndDate"] });
			};
			handlers[ClientCommand.OpenReward] = (s, r) => OpenReward(s.User, (int)r["id"]);
		}

		internal static JArray Rewards(JObject user) => (JArray)(user["_rewards"] ?? (user["_rewards"] = new JArray()));
		static JObject UserReward(JObject user, int id) => Rewards(user).Children<JObject>().FirstOrDefault(x => (int)x["id"] == id);

		/// <summary>Gives the user a crate of an SMReward; crates that take time to unlock go into the first free of the 4 slots.</summary>
		public JObject GrantReward(JObject user, string rewardId, int tournamentId = -1)
		{
			JObject model = Row("SMReward", rewardId);
			int slot = -1;
			if (model != null && (int?)model["unlockTime"] > 0 && (string)model["type"] == "default") {
				var used = Rewards(user).Select(x => (int?)x["slotIndex"] ?? -1).ToList();
				slot = Enumerable.Range(0, 4).Where(i => !used.Contains(i)).DefaultIfEmpty(-1).First();
				if (slot < 0) return null;
			}
			var reward = new JObject { ["id"] = nextRewardId++, ["rewardId"] = rewardId, ["unlocking"] = false, ["unlockEndDate"] = "",
				["tournamentId"] = tournamentId, ["rank"] = (int)user["fighter"]["rank"], ["slotIndex"] = slot };
			Rewards(user).Add(reward);
			return reward;
		}

		JObject OpenReward(JObject user, int id)
		{
			JObject reward = UserReward(user, id);
			JObject model = Row("SMReward", (string)reward?["rewardId"]);
			if (model == null) return Error(ClientCommand.OpenReward, ServerError.Command);
			string type = (string)model["type"];
			int unlockTime = (int?)model["unlockTime"] ?? 0;
			// Opening before the unlock ends costs gems, as the client's CapsuleData.OpenNowCost shows them.
			int cost = 0;
			if (unlockTime > 0) {
				double left = (bool)reward["unlocking"] ? (DateTime.Parse((string)reward["unlockEndDate"]).ToUniversalTime() - DateTime.UtcNow).TotalSeconds : unlockTime;
				if (left > 0) cost = Math.Max((int)Math.Floor(left * ((double?)model["openHardCurrencyFactor"] ?? 0)), 1);
			}
			if (cost > Hard(user)) return Error(ClientCommand.OpenReward, ServerError.Command);
			user["hardCurrency"] = Hard(user) - cost;
			JObject contents = RollReward(user, model);
			contents["hardCurrencyCost"] = cost;
			Rewards(user).Remove(reward);
			// A free crate is followed by the next one, unlocking from now.
			bool training = type == "free";
			contents["hasTrainingReward"] = training;
			if (training) {
				JObject next = GrantReward(user, (string)model["id"]);
				next["unlocking"] = true;
				next["unlockEndDate"] = Now(unlockTime);
				contents["trainingReward"] = next.DeepClone();
			}
			return Message(ServerCommand.OpenReward, contents);
		}

		/// <summary>
		/// Rolls an SMReward's contents for the user's rank, adds them to the user and returns
		/// {rewardSoftCurrency, rewardHardCurrency, softCurrency, hardCurrency, tactics, equipments, dyes, emotes}.
		/// Dyes and emotes already owned are paid as soft currency (server.json duplicateSoftCurrency).
		/// </summary>
		internal JObject RollReward(JObject user, JObject model)
		{
			int r = (int)user["fighter"]["rank"] - 1;
			int soft = 0, hard = 0;
			var tactics = new List<KeyValuePair<string, int>>();
			var equipments = new List<KeyValuePair<string, int>>();
			var dyes = new List<string>();
			var emotes = new List<string>();
			if ((bool?)model["overrideContents"] == true) {
				soft = (int?)model["overrideSoftCurrency"] ?? 0;
				hard = (int?)model["overrideHardCurrency"] ?? 0;
				var ids = model["overrideTactics"]?.Select(t => (string)t).ToList() ?? new List<string>();
				for (int i = 0; i < ids.Count; i++) tactics.Add(new KeyValuePair<string, int>(ids[i], At(model["overrideTacticXp"], i)));
				equipments.AddRange(model["overrideEquipments"]?.Select(t => new KeyValuePair<string, int>((string)t, 0)) ?? new KeyValuePair<string, int>[0]);
				dyes.AddRange(model["overrideDyes"]?.Select(t => (string)t) ?? new string[0]);
				emotes.AddRange(model["overrideEmotes"]?.Select(t => (string)t) ?? new string[0]);
			} else {
				if (model["rewardSoftCurrencies"] is JArray rs && rs.Count > 0 && (bool)rs[Math.Min(r, rs.Count - 1)]) soft = Between(At(model["minSoftCurrencies"], r), At(model["maxSoftCurrencies"], r));
				if (model["rewardHardCurrencies"] is JArray rh && rh.Count > 0 && (bool)rh[Math.Min(r, rh.Count - 1)]) hard = Between(At(model["minHardCurrencies"], r), At(model["maxHardCurrencies"], r));
				int count = Between((int?)model["minTactics"] ?? 0, (int?)model["maxTactics"] ?? 0);
				var rarities = model["tacticRarities"]?.Select(t => (string)t).ToList() ?? new List<string>();
				for (int i = 0; i < count && rarities.Count > 0; i++) {
					string rarity = rarities[Pick(model["tacticRarityRandomBiases"], rarities.Count)];
					var pool = Rows("SMTactic").Where(t => (string)t["rarity"] == rarity && (bool?)t["selectable"] != false).ToList();
					if (pool.Count == 0) continue;
					int xp = Math.Max(1, Between(1, Math.Max(At(model["maxTacticXp"], i), At(model["rankTacticXp"], r))));
					tactics.Add(new KeyValuePair<string, int>((string)pool[Random.Next(pool.Count)]["id"], xp));
				}
				var equipmentPool = Rows("SMEquipment").Where(e => (bool?)e["rewardable"] == true).ToList();
				for (int i = Between(At(model["minEquipments"], r), At(model["maxEquipments"], r)); i > 0 && equipmentPool.Count > 0; i--)
					equipments.Add(new KeyValuePair<string, int>((string)equipmentPool[Random.Next(equipmentPool.Count)]["id"], Between(1, Math.Max(1, At(model["maxEquipmentXp"], r)))));
				var dyePool = Rows("SMDye").ToList();
				for (int i = Between(At(model["minDyes"], r), At(model["maxDyes"], r)); i > 0 && dyePool.Count > 0; i--) dyes.Add((string)dyePool[Random.Next(dyePool.Count)]["id"]);
				var emotePool = Rows("SMEmote").ToList();
				for (int i = Between(At(model["minEmotes"], r), At(model["maxEmotes"], r)); i > 0 && emotePool.Count > 0; i--) emotes.Add((string)emotePool[Random.Next(emotePool.Count)]["id"]);
			}
			var result = new JObject { ["rewardSoftCurrency"] = soft, ["rewardHardCurrency"] = hard,
				["tactics"] = new JArray(tactics.Select(t => GiveTactic(user, t.Key, t.Value))),
				["equipments"] = new JArray(equipments.Select(e => GiveEquipment(user, e.Key, e.Value))),
				["dyes"] = new JArray(dyes.Select(d => GiveItem(user, "dyes", d, new JObject { ["id"] = d }))),
				["emotes"] = new JArray(emotes.Select(e => GiveItem(user, "emotes", e, new JObject { ["id"] = e, ["index"] = -1 }))) };
			user["softCurrency"] = Soft(user) + soft;
			user["hardCurrency"] = Hard(user) + hard;
			result["softCurrency"] = Soft(user);
			result["hardCurrency"] = Hard(user);
			return result;
		}

		int Between(int min, int max) => max <= min ? min : Random.Next(min, max + 1);

		/// <summary>A weighted index into n choices (even when the weights are missing).</summary>
		int Pick(JToken weights, int n)
		{
			double[] w = Enumerable.Range(0, n).Select(i => weights is JArray a && i < a.Count ? (double)a[i] : 1.0).ToArray();
			double x = Random.NextDouble() * w.Sum();
			for (int i = 0; i < n; i++) if ((x -= w[i]) < 0) return i;
			return n - 1;
		}

		int ClassCount(JObject user) => Math.Max(1, ((JArray)user["fighter"]["classIds"]).Count);

		JArray NoIndexes(JObject user) => new JArray(Enumerable.Repeat(-1, ClassCount(user)));

		/// <summary>Adds tactic xp (a new tactic at level 1); returns FighterRewardTacticData with the total xp.</summary>
		internal JObject GiveTactic(JObject user, string id, int xp)
		{
			JObject tactic = Tactic(user, id);
			bool isNew = tactic == null;
			if (isNew) Tactics(user).Add(tactic = new JObject { ["id"] = id, ["level"] = 1, ["xp"] = 0, ["indexes"] = NoIndexes(user) });
			tactic["xp"] = (int)tactic["xp"] + xp;
			return new JObject { ["isNew"] = isNew, ["id"] = id, ["xp"] = tactic["xp"] };
		}

		internal JObject GiveEquipment(JObject user, string id, int xp)
		{
			JObject item = Equipment(user, id);
			bool isNew = item == null;
			if (isNew) ((JArray)user["fighter"]["equipments"]).Add(item = new JObject { ["id"] = id, ["level"] = 1, ["xp"] = 0, ["indexes"] = NoIndexes(user) });
			item["xp"] = (int)item["xp"] + xp;
			return new JObject { ["isNew"] = isNew, ["id"] = id, ["level"] = item["level"], ["xp"] = item["xp"], ["softCurrency"] = 0, ["hardCurrency"] = 0 };
		}

		JObject GiveItem(JObject user, string list, string id, JObject item)
		{
			var items = (JArray)user["fighter"][list];
			bool isNew = !items.Any(x => (string)x["id"] == id);
			int soft = isNew ? 0 : (int)Config["duplicateSoftCurrency"];
			if (isNew) items.Add(item);
			user["softCurrency"] = Soft(user) + soft;
			return new JObject { ["isNew"] = isNew, ["id"] = id, ["softCurrency"] = soft, ["hardCurrency"] = 0 };
		}
	}
}
