// Stand-in for the game's server: dojo and customise (class and deck, tactic and equipment upgrades, dyes, emotes,
// equipment selection) and the tutorial steps.
using System.Linq;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno.Net;

namespace Pellabex.GameServer
{
	public partial class Server
	{
		void RegisterDojo()
		{
			handlers[ClientCommand.SelectClassTactics] = (s, r) => {
				var fighter = (JObject)s.User["fighter"];
				if (r["classIndex"] != null) {
					int i = (int)r["classIndex"];
					if (i < 0 || i >= ClassCount(s.User)) return Error(ClientCommand.SelectClassTactics, ServerError.Command);
					fighter["classIndex"] = i;
					fighter["classId"] = fighter["classIds"][i];
					fighter["dye0Id"] = fighter["dye0Ids"][i];
					fighter["dye1Id"] = fighter["dye1Ids"][i];
				}
				// Each entry lists every tactic placed in that class's deck: the others leave it.
				foreach (JObject change in r["tactics"] ?? new JArray()) {
					int slot = (int)change["index"];
					var ids = change["ids"].Select(t => (string)t).ToList();
					if (slot < 0 || slot >= ClassCount(s.User) || ids.Any(id => Tactic(s.User, id) == null)) return Error(ClientCommand.SelectClassTactics, ServerError.Command);
					foreach (JObject tactic in Tactics(s.User)) tactic["indexes"][slot] = -1;
					for (int i = 0; i < ids.Count; i++) Tactic(s.User, ids[i])["indexes"][slot] = change["indexes"][i];
				}
				return Ack(ClientCommand.SelectClassTactics);
			};
			handlers[ClientCommand.SelectCustomisation] = (s, r) => {
				var fighter = (JObject)s.User["fighter"];
				int classIndex = (int)fighter["classIndex"];
				var owned = (JArray)fighter["equipments"];
				if (r["equipmentIds"] is JArray equipmentIds) {
					if (equipmentIds.Any(id => Equipment(s.User, (string)id) == null)) return Error(ClientCommand.SelectCustomisation, ServerError.Command);
					foreach (JObject item in owned)
						item["indexes"][classIndex] = equipmentIds.Any(id => (string)id == (string)item["id"]) ? (int?)Row("SMEquipment", (string)item["id"])?["type"] ?? 0 : -1;
				}
				if (r["dye0Id"] != null) {
					var dyes = fighter["dyes"].Select(d => (string)d["id"]).ToList();
					if (!dyes.Contains((string)r["dye0Id"]) || !dyes.Contains((string)r["dye1Id"])) return Error(ClientCommand.SelectCustomisation, ServerError.Command);
					fighter["dye0Id"] = fighter["dye0Ids"][classIndex] = (string)r["dye0Id"];
					fighter["dye1Id"] = fighter["dye1Ids"][classIndex] = (string)r["dye1Id"];
				}
				if (r["emoteIds"] is JArray emoteIds) {
					foreach (JObject emote in fighter["emotes"]) {
						int at = emoteIds.Select(e => (string)e).ToList().IndexOf((string)emote["id"]);
						emote["index"] = at < 0 ? -1 : r["emoteIndexes"][at];
					}
				}
				return Ack(ClientCommand.SelectCustomisation);
			};
			handlers[ClientCommand.UpgradeTactic] = (s, r) => {
				JObject tactic = Tactic(s.User, (string)r["id"]);
				JObject rarity = Row("SMTacticRarity", (string)Row("SMTactic", (string)r["id"])?["rarity"]);
				if (tactic == null || rarity == null) return Error(ClientCommand.UpgradeTactic, ServerError.Command);
				int level = (int)tactic["level"], index = level > 1 ? level - 1 : 0;
				int[] levelXp = Ints(rarity["levelXp"]);
				int cost = At(rarity["upgradeSoftCurrencyCost"], index);
				// FighterTactic.CanUpgrade: not at max level and total xp reached the next level's.
				if (level >= levelXp.Length || (int)tactic["xp"] < levelXp[level] || cost > Soft(s.User)) return Error(ClientCommand.UpgradeTactic, ServerError.Command);
				s.User["softCurrency"] = Soft(s.User) - cost;
				tactic["level"] = level + 1;
				AddFighterXp(s.User, this, At(rarity["upgradeFighterXpIncrement"], index));
				return Message(ServerCommand.UpgradeTactic, new JObject { ["softCurrency"] = Soft(s.User), ["fighterXp"] = s.User["fighter"]["xp"],
					["fighterLevel"] = s.User["fighter"]["level"], ["tacticLevel"] = tactic["level"] });
			};
			handlers[ClientCommand.UpgradeEquipment] = (s, r) => {
				JObject item = Equipment(s.User, (string)r["id"]);
				JObject model = Row("SMEquipment", (string)r["id"]);
				JObject rarity = Row("SMEquipmentRarity", (string)model?["rarity"]);
				if (item == null || rarity == null) return Error(ClientCommand.UpgradeEquipment, ServerError.Command);
				int level = (int)item["level"], index = level > 1 ? level - 1 : 0;
				int cost = At(rarity["upgradeSoftCurrencyCost"], index);
				if (level >= ((JArray)model["levels"]).Count || (int)item["xp"] < At(rarity["levelXp"], level) || cost > Soft(s.User)) return Error(ClientCommand.UpgradeEquipment, ServerError.Command);
				s.User["softCurrency"] = Soft(s.User) - cost;
				item["level"] = level + 1;
				return Message(ServerCommand.UpgradeEquipment, new JObject { ["softCurrency"] = Soft(s.User), ["fighterXp"] = s.User["fighter"]["xp"],
					["fighterLevel"] = s.User["fighter"]["level"], ["equipmentLevel"] = item["level"] });
			};
			handlers[ClientCommand.CompleteTutorialStep] = (s, r) => {
				int step = (int)s.User["tutorialStep"];
				s.User["tutorialStep"] = step + 1;
				if ((bool?)r["skip"] == true || step + 1 >= (int)Config["tutorialSteps"]) s.User["tutorialComplete"] = true;
				var reply = new JObject { ["tutorialStep"] = s.User["tutorialStep"], ["tutorialComplete"] = s.User["tutorialComplete"] };
				string rewardId = (string)Rows("SMTutorialReward").FirstOrDefault(t => (int)t["index"] == step)?["reward"];
				if (rewardId != null && (bool?)r["skip"] != true) reply["reward"] = GrantReward(s.User, rewardId)?.DeepClone();
				return Message(ServerCommand.CompleteTutorialStep, reply);
			};
		}
	}
}
