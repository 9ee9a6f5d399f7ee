// Stand-in for the game's server: the campaign map (enter a node, opponent loot, complete a node) from SMMapNode,
// SMMapNodeStage and SMMapNodeLoot.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno.Net;

namespace Pellabex.GameServer
{
	public partial class Server
	{
		void RegisterMap()
		{
			handlers[ClientCommand.EnterMapNode] = (s, r) => {
				int index = (int?)r["index"] ?? -1;
				JObject node = Rows("SMMapNode").FirstOrDefault(n => (int)n["index"] == index);
				int cost = (int?)node?["softCurrencyCost"] ?? 0;
				var f = s.User["fighter"];
				if (node == null || index > (int)s.User["mapNodeIndex"] || cost > Soft(s.User)
					|| (int)f["rank"] < ((int?)node["requiredRank"] ?? 0) || (int)f["level"] < ((int?)node["requiredLevel"] ?? 0))
					return Error(ClientCommand.EnterMapNode, ServerError.Command);
				s.User["softCurrency"] = Soft(s.User) - cost;
				s.User["_mapNode"] = new JObject { ["index"] = index, ["loots"] = new JArray() };
				return Message(ServerCommand.EnterMapNode, new JObject { ["mapNodeIndex"] = index, ["softCurrency"] = Soft(s.User) });
			};
			handlers[ClientCommand.GetMapNodeLoot] = (s, r) => {
				JObject stage = Row("SMMapNodeStage", (string)r["stageId"]);
				var entered = s.User["_mapNode"] as JObject;
				JObject node = Row("SMMapNode", (string)stage?["mapNode"]);
				int opponent = stage?["opponents"]?.Select(o => (string)o).ToList().IndexOf((string)r["opponentId"]) ?? -1;
				if (entered == null || node == null || opponent < 0 || (int)node["index"] != (int)entered["index"]) return Error(ClientCommand.GetMapNodeLoot, ServerError.Command);
				var reply = new JObject { ["lootId"] = "", ["tacticId"] = "", ["equipmentId"] = "", ["dyeId"] = "" };
				var loots = node["loots"]?.Select(l => (string)l).ToList();
				double chance = stage["opponentLootChances"] is JArray chances && opponent < chances.Count ? (double)chances[opponent] : 0;
				if (loots != null && loots.Count > 0 && Random.NextDouble() < chance) {
					JObject loot = Row("SMMapNodeLoot", loots[Pick(node["lootRandomBiases"], loots.Count)]);
					reply = new JObject { ["lootId"] = loot["id"], ["tacticId"] = loot["tactic"] ?? "", ["equipmentId"] = loot["equipment"] ?? "", ["dyeId"] = loot["dye"] ?? "" };
					((JArray)entered["loots"]).Add(loot["id"]);
				}
				return Message(ServerCommand.GetMapNodeLoot, reply);
			};
			handlers[ClientCommand.CompleteMapNode] = (s, r) => {
				var entered = s.User["_mapNode"] as JObject;
				int index = (int?)r["index"] ?? -1;
				JObject node = Rows("SMMapNode").FirstOrDefault(n => (int)n["index"] == index);
				if (entered == null || node == null || (int)entered["index"] != index) return Error(ClientCommand.CompleteMapNode, ServerError.Command);
				s.User.Remove("_mapNode");
				var reply = new JObject { ["lootTactics"] = new JArray(), ["lootEquipments"] = new JArray(), ["lootDyes"] = new JArray() };
				// The first clear of the furthest node opens the next one and gives the node's reward and class.
				if (index == (int)s.User["mapNodeIndex"]) {
					s.User["mapNodeIndex"] = index + 1;
					s.User["mapNodeDate"] = Now();
					if ((string)node["reward"] != null) reply["reward"] = GrantReward(s.User, (string)node["reward"])?.DeepClone();
					UnlockClass(s.User, (string)node["fighterClassUnlock"]);
				}
				foreach (string lootId in entered["loots"].Select(l => (string)l)) {
					JObject loot = Row("SMMapNodeLoot", lootId);
					if ((string)loot["tactic"] != null) ((JArray)reply["lootTactics"]).Add(GiveTactic(s.User, (string)loot["tactic"], (int?)loot["tacticXp"] ?? 1));
					if ((string)loot["equipment"] != null) ((JArray)reply["lootEquipments"]).Add(GiveEquipment(s.User, (string)loot["equipment"], (int?)loot["equipmentXp"] ?? 0));
					if ((string)loot["dye"] != null) ((JArray)reply["lootDyes"]).Add(GiveItem(s.User, "dyes", (string)loot["dye"], new JObject { ["id"] = loot["dye"] }));
				}
				reply["mapNodeIndex"] = s.User["mapNodeIndex"];
				reply["mapNodeDate"] = s.User["mapNodeDate"];
				reply["softCurrency"] = Soft(s.User);
				reply["user"] = Public(s.User);
				return Message(ServerCommand.CompleteMapNode, reply);
			};
		}

		/// <summary>Adds a fighter class with its SMFighterClass.initialDyes and unlockTactics; its startDeck's tactics are its deck, other tactics and equipment get a -1 index for it.</summary>
		void UnlockClass(JObject user, string classId)
		{
			JObject model = Row("SMFighterClass", classId);
			var f = (JObject)user["fighter"];
			if (model == null || f["classIds"].Any(c => (string)c == classId)) return;
			var dyes = model["initialDyes"]?.Select(d => (string)d).ToList() ?? new System.Collections.Generic.List<string>();
			((JArray)f["classIds"]).Add(classId);
			((JArray)f["dye0Ids"]).Add(dyes.ElementAtOrDefault(0) ?? (string)f["dye0Id"]);
			((JArray)f["dye1Ids"]).Add(dyes.ElementAtOrDefault(1) ?? (string)f["dye1Id"]);
			foreach (var item in f["tactics"].Concat(f["equipments"])) ((JArray)item["indexes"]).Add(-1);
			foreach (var id in model["unlockTactics"]?.Select(t => (string)t) ?? Enumerable.Empty<string>()) GiveTactic(user, id, 0);
			var deck = model["startDeck"]?.Select(t => (string)t).ToList() ?? new System.Collections.Generic.List<string>();
			foreach (var tactic in f["tactics"]) tactic["indexes"].Last.Replace(deck.IndexOf((string)tactic["id"]));
		}
	}
}
