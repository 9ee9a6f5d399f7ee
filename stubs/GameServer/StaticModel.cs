// Stand-in for the game's server: the static model the client also loads, and the server's own constants.
// The static model is the JSON file the game ships ({"SMTactic":[{"id":..,..}],..}), read from the path in
// QUANENO_STATIC_MODEL or the program's second argument. Fields read: SMTactic(rarity, selectable, initial,
// fighterClass), SMTacticRarity(levelXp, upgradeSoftCurrencyCost, upgradeFighterXpIncrement, baseSoftCurrencyCost,
// softCurrencyCostIncrement, guildTacticRequestXp, guildTacticDonationSoftCurrency, guildTacticDonationXp),
// SMEquipment(rarity, levels, rewardable), SMEquipmentRarity(levelXp, upgradeSoftCurrencyCost), SMDye, SMEmote,
// SMLevel(level, xp), SMRank(rank, points, victorySoftCurrency), SMReward(type, unlockTime, openHardCurrencyFactor,
// purchasable, hardCurrencyPrice, rewardSoft/HardCurrencies, min/maxSoft/HardCurrencies, min/maxTactics,
// tacticRarities, maxTacticXp, rankTacticXp, min/maxEquipments, min/maxDyes, min/maxEmotes, override*),
// SMMapNode(index, softCurrencyCost, reward, loots, lootRandomBiases, coolDownTime, fighterClassUnlock),
// SMMapNodeStage(opponents, opponentLootChances), SMMapNodeLoot(tactic, tacticXp, equipment, equipmentXp, dye),
// SMTutorialReward(index, reward). The constants are server.json beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Pellabex.GameServer
{
	public partial class Server
	{
		JObject staticModel = new JObject();
		/// <summary>server.json: the few values the static model does not hold (store packs, shop rates, feed, fight pace).</summary>
		public readonly JObject Config = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "server.json")));
		internal readonly Random Random = new Random();

		public void LoadStaticModel(string path)
		{
			if (string.IsNullOrEmpty(path)) return;
			staticModel = JObject.Parse(File.ReadAllText(path));
			Console.WriteLine("GameServer: static model " + path);
		}

		/// <summary>Every row of an SM type.</summary>
		internal IEnumerable<JObject> Rows(string type)
		{
			return staticModel[type]?.Children<JObject>() ?? Enumerable.Empty<JObject>();
		}

		/// <summary>The row of an SM type with that id, or null.</summary>
		internal JObject Row(string type, string id)
		{
			return id == null ? null : Rows(type).FirstOrDefault(r => (string)r["id"] == id);
		}

		internal static int[] Ints(JToken token)
		{
			return token is JArray a ? a.Select(t => (int)t).ToArray() : new int[0];
		}

		/// <summary>A[i], or the last element past the end, or 0 when empty.</summary>
		internal static int At(JToken array, int i)
		{
			int[] a = Ints(array);
			return a.Length == 0 ? 0 : a[Math.Max(0, Math.Min(i, a.Length - 1))];
		}

		internal static string Now(double addSeconds = 0)
		{
			return DateTime.UtcNow.AddSeconds(addSeconds).ToString("yyyy-MM-ddTHH:mm:ssZ");
		}

		/// <summary>Fighter level for a total xp (SMLevel.xp thresholds).</summary>
		internal int LevelForXp(int xp)
		{
			return Rows("SMLevel").Where(l => (int)l["xp"] <= xp).Select(l => (int)l["level"]).DefaultIfEmpty(1).Max();
		}

		/// <summary>Rank for total rank points: the best (lowest-numbered) rank whose SMRank.points threshold is reached.</summary>
		internal int RankForPoints(int points)
		{
			return Rows("SMRank").Where(r => (int)r["points"] <= points).Select(r => (int)r["rank"]).Min();
		}

		internal static void AddFighterXp(JObject user, Server server, int xp)
		{
			var fighter = (JObject)user["fighter"];
			fighter["xp"] = (int)fighter["xp"] + xp;
			fighter["level"] = server.LevelForXp((int)fighter["xp"]);
		}

		internal static int Soft(JObject user) => (int)user["softCurrency"];
		internal static int Hard(JObject user) => (int)user["hardCurrency"];
		internal static JArray Tactics(JObject user) => (JArray)user["fighter"]["tactics"];
		internal static JObject Tactic(JObject user, string id) => Tactics(user).Children<JObject>().FirstOrDefault(t => (string)t["id"] == id);
		internal static JObject Equipment(JObject user, string id) => ((JArray)user["fighter"]["equipments"]).Children<JObject>().FirstOrDefault(t => (string)t["id"] == id);
	}
}
