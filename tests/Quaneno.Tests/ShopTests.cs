using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Net;
using Pellabex.Signals;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using Zenject;

namespace Quaneno.Tests
{
	// The shop and the crates, from the open menu. The crate model's open animation is art the project doesn't
	// hold: a test sends its event as the clip would.
	[Collection("Game")]
	public class ShopTests
	{
		static void Tap(Component view, string child)
		{
			Assert.True(Player.Tap(view.transform.Find(child).gameObject), child);
			Player.RunSeconds(0.5f);
		}

		static ShopItemView OpenShopAt(string title)
		{
			Assert.True(Player.Tap("shopButton/button"));
			Assert.True(Player.RunUntil(() => Card(title) != null, 5f), "the shop loads");
			return Card(title);
		}

		static ShopItemView Card(string title) => UnityEngine.Object.FindObjectsOfType<ShopItemView>().FirstOrDefault(c => c.Title == title);

		// The crate opens (its animation's event), then each tap reveals a card until the popup closes.
		static List<string> OpenAndReveal()
		{
			var opening = Player.Find<CapsuleOpeningView>();
			Assert.True(Player.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Capsule3DView>().Any(v => v.transform.Find("crateContainer").childCount > 0), 2f));
			var model = UnityEngine.Object.FindObjectsOfType<Capsule3DView>().Select(v => v.transform.Find("crateContainer")).First(t => t.childCount > 0).GetChild(0);
			model.GetComponent<CrateModelAnimationEventReceiver>().Animation_OnCrateOpened();
			var cards = new List<string>();
			for (int i = 0; i < 40 && opening != null; i++)
			{
				Player.RunSeconds(1f);
				cards.AddRange(Player.TextsByObject().Where(t => t.gameObject.name == "cardNameText").Select(t => t.text));
				if (opening != null) Player.Tap(opening.transform.Find("tapArea").gameObject);
			}
			Assert.Null(Player.Find<CapsuleOpeningView>());
			return cards.Distinct().ToList();
		}

		// A crate the server gives, applied as a fight's end applies it (NetworkGameController's FightComplete).
		static JObject Crate(Session s, string rewardId)
		{
			var crate = s.Server.GrantReward(s.Server.Users[Global.User.Id], rewardId);
			Global.User.UpdateRewards(new[] { JsonUtility.FromJson<FighterRewardData>(crate.ToString()) });
			Player.Find<SceneCompositionRoot>().Container.Resolve<RefreshViewSignal.Trigger>().Fire();
			Player.RunSeconds(0.5f);
			return crate;
		}

		static int ServerGems(Session s) => (int)s.Server.Users[Global.User.Id]["hardCurrency"];

		// Whether the shop's section lies inside its scroll window, once the scroll has settled.
		static bool InView(string section)
		{
			Player.RunSeconds(1.5f);
			var window = new Vector3[4];
			var panel = new Vector3[4];
			Player.Find<ShopItemsContainerView>().transform.Find("scrollRect").GetComponent<RectTransform>().GetWorldCorners(window);
			Player.Find(section).GetComponent<RectTransform>().GetWorldCorners(panel);
			return panel[0].x > window[0].x - 1 && panel[2].x < window[2].x + 1;
		}

		[Fact]
		public void ShopSellsTacticsCratesAndGold()
		{
			using var s = new Session();
			s.StartToMenuPastTutorial();
			OpenShopAt("Wooden Crate");
			// The day's tactics: the first card, one copy for its gold price.
			var tactic = UnityEngine.Object.FindObjectsOfType<ShopItemView>().First(c => c.GetShopItemType() == ShopItemType.Tactic);
			string id = ((FighterShopTacticData)tactic.Data).id;
			int xp = Global.User.Fighter.HasTactic(id) ? Global.User.Fighter.GetTactic(id).TotalXp : 0, price = tactic.Price;

			Player.Tap(tactic.gameObject);
			Player.RunSeconds(0.5f);
			Tap(Player.Find<BuyTacticItemPopupView>(), "buyButton");
			Assert.True(Player.RunUntil(() => Global.User.SoftCurrency == 1000 - price, 2f));
			Assert.Equal(xp + 1, Global.User.Fighter.GetTactic(id).TotalXp);
			Assert.Equal(1, tactic.Amount);

			Player.Tap(Card("Wooden Crate").gameObject);
			Player.RunSeconds(0.5f);
			Tap(Player.Find<BuyShopItemPopupView>(), "buyButton");
			Assert.True(Player.RunUntil(() => Global.User.HardCurrency == 20, 2f));
			Assert.NotEmpty(OpenAndReveal());

			// Gems for gold: a gem pack the test has paid for, then the gold pack.
			UnityPurchasing.PayNextPurchaseForTest("com.calreno.quaneno.iap_hard_s");
			Player.Tap(Card("Pouch of Gems").gameObject);
			Assert.True(Player.RunUntil(() => Global.User.HardCurrency == 520, 2f));
			int gold = Global.User.SoftCurrency;
			Player.Tap(Card("Pile of Gold").gameObject);
			Player.RunSeconds(0.5f);
			Tap(Player.Find<BuyShopItemPopupView>(), "buyButton");
			Assert.True(Player.RunUntil(() => (Global.User.SoftCurrency, Global.User.HardCurrency) == (gold + 1000, 460), 2f));
			Assert.Equal(460, ServerGems(s));
		}

		[Fact]
		public void UnaffordableBuyOpensOutOfCurrencyAndUnpaidStoreBuyChangesNothing()
		{
			using var s = new Session();
			s.StartToMenuPastTutorial();
			// The user bar's gems "+" opens the shop scrolled to the gems, its gold "+" scrolls to the gold.
			Assert.True(Player.Tap(Player.Find<UserBarView>().transform.Find("hardCurrencyPanel/addButton").gameObject));
			Assert.True(Player.RunUntil(() => Card("Pile of Gold") != null, 5f), "the shop loads");
			Assert.True(InView("GemsPanel") && !InView("GoldPanel"));
			Assert.True(Player.Tap(Player.Find<UserBarView>().transform.Find("softCurrencyPanel/addButton").gameObject));
			Assert.True(InView("GoldPanel") && !InView("GemsPanel"));
			var gold = Card("Pile of Gold");

			// 60 gems for the gold pack, 50 held: no buy popup, the out-of-gems popup instead, whose GO TO SHOP scrolls to the gems.
			Player.Tap(gold.gameObject);
			Player.RunSeconds(0.5f);
			Assert.Null(Player.Find<BuyShopItemPopupView>());
			Tap(Player.Find<OutOfCurrencyPopupView>(), "shopButton");
			Assert.Null(Player.Find<OutOfCurrencyPopupView>());
			Assert.True(InView("GemsPanel") && !InView("GoldPanel"));

			// The store declines (unpaid): an error, the balances as they were, and the next purchase can start.
			Player.Tap(Card("Pouch of Gems").gameObject);
			Assert.True(Player.RunUntil(() => Player.Find<ErrorPopupView>() != null, 2f));
			Assert.Equal((50, 50), (Global.User.HardCurrency, ServerGems(s)));
			UnityEngine.Object.Destroy(Player.Find<ErrorPopupView>().gameObject);
			UnityPurchasing.PayNextPurchaseForTest("com.calreno.quaneno.iap_hard_s");
			Player.Tap(Card("Pouch of Gems").gameObject);
			Assert.True(Player.RunUntil(() => Global.User.HardCurrency == 550, 2f));

			// A tactic of 20 gold with 10 held: the not-enough-gold popup buys the missing 10 for a gem, then the tactic is bought.
			Global.User.SetSoftCurrency(10);
			s.Server.Users[Global.User.Id]["softCurrency"] = 10;
			var tactic = UnityEngine.Object.FindObjectsOfType<ShopItemView>().First(c => c.GetShopItemType() == ShopItemType.Tactic && c.Price == 20);
			Player.Tap(tactic.gameObject);
			Player.RunSeconds(0.5f);
			Tap(Player.Find<BuyTacticItemPopupView>(), "buyButton");
			Tap(Player.Find<NotEnoughGoldPopupView>(), "buyButton");
			Assert.True(Player.RunUntil(() => (Global.User.SoftCurrency, Global.User.HardCurrency) == (20, 549), 2f));
			Assert.Equal(549, ServerGems(s));
			Tap(Player.Find<BuyTacticItemPopupView>(), "buyButton");
			Assert.True(Player.RunUntil(() => Global.User.SoftCurrency == 0 && tactic.Amount == 1, 2f));
		}

		[Fact]
		public void CratesUnlockAndOpenFreeAndVictoryCratesOpenWhenReady()
		{
			using var s = new Session();
			s.StartToMenuPastTutorial();

			// The free crate of a new account is ready; opening it puts the chain on cooldown.
			int gold = Global.User.SoftCurrency;
			Tap(Player.Find<FreeCrateView>(), "button");
			Assert.NotEmpty(OpenAndReveal());
			Assert.True(Global.User.SoftCurrency > gold);
			Assert.True(Global.User.FreeRewards.All(r => r.IsUnlocking));
			Assert.Contains("Ready in", Player.Texts());

			// A slot crate: unlocking starts its timer; once unlocked a tap opens it.
			var crate = Crate(s, "crate_wood");
			Tap(Player.Find<CapsuleView>(), "button");
			Tap(Player.Find<CapsuleUnlockView>(), "unlockButton");
			Assert.True(Player.RunUntil(() => Global.User.Rewards[0].IsUnlocking, 2f));
			Player.RunSeconds(1f);
			Assert.Contains(Player.TextsByObject(), t => t.gameObject.name == "unlockTimeRemainingText" && t.text.StartsWith("59m"));
			string past = DateTime.UtcNow.AddSeconds(-5).ToString("o");
			crate["unlockEndDate"] = Global.User.Rewards[0].unlockEndDate = past;
			Player.RunSeconds(1.5f);
			Tap(Player.Find<CapsuleView>(), "button");
			Assert.NotEmpty(OpenAndReveal());
			Assert.Empty(Global.User.Rewards);
			Assert.Null(Player.Find<CapsuleView>());

			// Open now with gems: a crate 30 s from unlocked costs 30 gems.
			crate = Crate(s, "crate_wood");
			string soon = DateTime.UtcNow.AddSeconds(30).ToString("o");
			crate["unlocking"] = Global.User.Rewards[0].unlocking = true;
			crate["unlockEndDate"] = Global.User.Rewards[0].unlockEndDate = soon;
			Player.RunSeconds(1.5f);
			Tap(Player.Find<CapsuleView>(), "button");
			Tap(Player.Find<CapsuleUnlockView>(), "openNowButton");
			Assert.NotEmpty(OpenAndReveal());
			Assert.InRange(ServerGems(s), 20, 23);

			// The victory crate, as a third win brings it.
			Crate(s, "reward_victory");
			var victory = UnityEngine.Object.FindObjectsOfType<VictoryCapsuleView>().First(v => v.User != null);
			Tap(victory, "button");
			Assert.NotEmpty(OpenAndReveal());
			Assert.Empty(Global.User.VictoryRewards);
		}

		[Fact]
		public void LockedCrateOpensOnlyForItsGems()
		{
			using var s = new Session();
			s.StartToMenuPastTutorial();
			Crate(s, "crate_wood");
			Tap(Player.Find<CapsuleView>(), "button");
			Tap(Player.Find<CapsuleUnlockView>(), "unlockButton");
			var crate = Crate(s, "crate_wood");
			var sent = new List<ServerCommand>();
			var refused = new List<ClientCommand>();
			NetworkManager.OnGameClientMessage += (command, data) => sent.Add(command);
			NetworkManager.OnGameClientErrorMessage += (error, command) => refused.Add(command);

			// While another crate unlocks, a locked one only opens now, for the whole hour's gems, which 50 don't pay.
			var locked = UnityEngine.Object.FindObjectsOfType<CapsuleView>().First(v => v.Data.Id == (int)crate["id"]);
			Tap(locked, "button");
			Assert.False(Player.Find<CapsuleUnlockView>().transform.Find("unlockButton").gameObject.activeSelf);
			// A tap beside the popup closes it; the crate opens it again.
			Tap(Player.Find<CapsuleUnlockView>(), "background");
			Assert.Null(Player.Find<CapsuleUnlockView>());
			Tap(locked, "button");
			Tap(Player.Find<CapsuleUnlockView>(), "openNowButton");
			Assert.NotNull(Player.Find<OutOfCurrencyPopupView>());
			Assert.Null(Player.Find<CapsuleOpeningView>());

			// Asked anyway, the server refuses and keeps the crate and the gems.
			NetworkManager.SendOpenRewardMessage((int)crate["id"]);
			Assert.True(Player.RunUntil(() => refused.Contains(ClientCommand.OpenReward), 2f));
			Assert.DoesNotContain(ServerCommand.OpenReward, sent);
			Assert.Equal(50, ServerGems(s));
			Assert.Equal(2, Global.User.Rewards.Length);
		}
	}
}
