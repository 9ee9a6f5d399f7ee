// Stand-in for the game's server: the shop (daily tactics, crates and offers, gold for gems, gem packs).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno.Net;

namespace Pellabex.GameServer
{
	public partial class Server
	{
		void RegisterShop()
		{
			handlers[ClientCommand.GetShop] = (s, r) => {
				JObject shop = Shop(s.User);
				return Message(ServerCommand.GetShop, new JObject {
					["iAPHardCurrencyItems"] = Config["iAPHardCurrencyItems"], ["iAPSoftCurrencyItems"] = Config["iAPSoftCurrencyItems"],
					["fighterShopTactics"] = shop["tactics"], ["softCurrencyMinPrice"] = Config["softCurrencyMinPrice"],
					["softCurrencyConversionRate"] = Config["softCurrencyConversionRate"], ["shopEquipmentReward"] = shop["equipmentReward"] });
			};
			handlers[ClientCommand.BuyTactic] = (s, r) => {
				var offer = Shop(s.User)["tactics"].Children<JObject>().FirstOrDefault(t => (string)t["id"] == (string)r["id"]);
				JObject rarity = Row("SMTacticRarity", (string)Row("SMTactic", (string)r["id"])?["rarity"]);
				int count = (int?)r["xp"] ?? 0;
				if (offer == null || rarity == null || count < 1 || (int)offer["amount"] + count > (int)rarity["maxDailyPurchases"]) return Error(ClientCommand.BuyTactic, ServerError.Command);
				// The client's ShopController.GetTotalCost: base + increment * (amount + .. + amount+count-1).
				int amount = (int)offer["amount"];
				int cost = (int)rarity["baseSoftCurrencyCost"] + (int)rarity["softCurrencyCostIncrement"] * Enumerable.Range(amount, count).Sum();
				if (cost > Soft(s.User)) return Error(ClientCommand.BuyTactic, ServerError.Command);
				s.User["softCurrency"] = Soft(s.User) - cost;
				offer["amount"] = amount + count;
				JObject tactic = GiveTactic(s.User, (string)r["id"], count);
				return Message(ServerCommand.BuyTactic, new JObject { ["softCurrency"] = Soft(s.User), ["tacticId"] = tactic["id"], ["tacticXp"] = tactic["xp"] });
			};
			handlers[ClientCommand.BuyReward] = (s, r) => {
				JObject model = Row("SMReward", (string)r["id"]);
				JObject shop = Shop(s.User);
				string type = (string)model?["type"];
				bool onSale = type == "default" && (bool?)model["purchasable"] == true
					|| type == "offer" && DateTime.Parse((string)model["purchasableStartDate"]).ToUniversalTime() <= DateTime.UtcNow && DateTime.UtcNow <= DateTime.Parse((string)model["purchasableEndDate"]).ToUniversalTime()
					|| type == "equipment" && (string)shop["equipmentReward"]["id"] == (string)model["id"] && !(bool)shop["equipmentReward"]["purchased"];
				int price = onSale ? At(model["hardCurrencyPrice"], (int)s.User["fighter"]["rank"] - 1) : 0;
				if (!onSale || price > Hard(s.User)) return Error(ClientCommand.BuyReward, ServerError.Command);
				s.User["hardCurrency"] = Hard(s.User) - price;
				if (type == "equipment") {
					shop["equipmentReward"]["purchased"] = true;
					shop["equipmentReward"]["date"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
				}
				return Message(ServerCommand.BuyReward, RollReward(s.User, model));
			};
			handlers[ClientCommand.BuySoftCurrency] = (s, r) => {
				var item = Config["iAPSoftCurrencyItems"].FirstOrDefault(i => (string)i["id"] == (string)r["id"]);
				if (item == null || (int)item["hardCurrencyCost"] > Hard(s.User)) return Error(ClientCommand.BuySoftCurrency, ServerError.Command);
				return Exchange(s.User, ServerCommand.BuySoftCurrency, (int)item["hardCurrencyCost"], (int)item["softCurrency"]);
			};
			handlers[ClientCommand.BuySoftCurrencyAmount] = (s, r) => {
				int amount = (int?)r["amount"] ?? 0;
				// The client's ShopController.GetGoldPrice.
				int cost = (int)Config["softCurrencyMinPrice"] + (int)Math.Floor(amount * (float)Config["softCurrencyConversionRate"]);
				if (amount < 1 || cost > Hard(s.User)) return Error(ClientCommand.BuySoftCurrencyAmount, ServerError.Command);
				return Exchange(s.User, ServerCommand.BuySoftCurrencyAmount, cost, amount);
			};
			// Only reached when a test marks a store purchase paid: credits the pack's gems.
			handlers[ClientCommand.BuyHardCurrency] = (s, r) => {
				var item = Config["iAPHardCurrencyItems"].FirstOrDefault(i => (string)i["id"] == (string)r["id"]);
				if (item == null) return Error(ClientCommand.BuyHardCurrency, ServerError.Command);
				s.User["hardCurrency"] = Hard(s.User) + (int)item["hardCurrency"];
				return Message(ServerCommand.BuyHardCurrency, new JObject { ["transactionId"] = r["transactionId"], ["hardCurrency"] = Hard(s.User) });
			};
		}

		static JObject Exchange(JObject user, ServerCommand reply, int gems, int gold)
		{
			user["hardCurrency"] = Hard(user) - gems;
			user["softCurrency"] = Soft(user) + gold;
			return Message(reply, new JObject { ["softCurrency"] = Soft(user), ["hardCurrency"] = Hard(user) });
		}

		/// <summary>
		/// The user's shop of the day: server.json shopTacticCount selectable tactics with the amount bought today,
		/// and the first SMReward of type "equipment" as the daily equipment crate.
		/// </summary>
		JObject Shop(JObject user)
		{
			string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
			var shop = user["_shop"] as JObject;
			if (shop != null && (string)shop["day"] == today) return shop;
			var random = new Random((int)user["id"] * 1000 + DateTime.UtcNow.DayOfYear);
			var tactics = Rows("SMTactic").Where(t => (bool?)t["selectable"] != false && (string)t["rarity"] != null)
				.OrderBy(t => random.Next()).Take((int)Config["shopTacticCount"]);
			var old = shop?["equipmentReward"];
			var equipment = Rows("SMReward").FirstOrDefault(x => (string)x["type"] == "equipment");
			// The daily crate can be bought again a day after its purchase.
			bool purchased = old != null && (bool)old["purchased"] && DateTimeOffset.FromUnixTimeMilliseconds(long.Parse((string)old["date"])).AddDays(1) > DateTimeOffset.UtcNow;
			user["_shop"] = shop = new JObject { ["day"] = today,
				["tactics"] = new JArray(tactics.Select(t => new JObject { ["id"] = t["id"], ["amount"] = 0 })),
				["equipmentReward"] = purchased ? old : new JObject { ["id"] = equipment?["id"] ?? "", ["date"] = "0", ["purchased"] = false } };
			return shop;
		}
	}
}
