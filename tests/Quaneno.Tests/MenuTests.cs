using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Controller;
using Pellabex.Quaneno.Enjin;
using Pellabex.Quaneno.Net;
using Pellabex.Signals;
using Pellabex.UI;
using UnityEngine;
using Xunit;
using Zenject;

namespace Quaneno.Tests
{
	// The menu shell and the user bar with its profile card, badges and ticker, from the start to the open
	// menu. Buttons the prefabs wire (src/Resources/Blank) are tapped.
	[Collection("Game")]
	public class MenuTests
	{
		static DiContainer Container => GlobalCompositionRoot.Instance.Container;

		static void Back()
		{
			Input.SetKey(KeyCode.Escape, true);
			Player.RunFrames(1);
			Input.SetKey(KeyCode.Escape, false);
			Player.RunSeconds(0.2f);
		}

		[Fact]
		public void SidebarChangesPanelsMainMenuAsksServerAndBackKeyAsksToLeave()
		{
			using var s = new Session();
			var replies = new List<ServerCommand>();
			NetworkManager.OnGameClientMessage += (command, data) => replies.Add(command);
			s.StartToMenuPastTutorial();
			var launcher = Container.Resolve<ViewLauncher>();
			var mainMenu = Player.Find<MainMenuView>();
			Assert.Equal(ViewType.MainMenu, launcher.CurrentView);
			// Entering the menu is a full entry, which asks for the inbox and the tournament.
			Assert.True(Player.RunUntil(() => replies.Contains(ServerCommand.GetMessages) && replies.Contains(ServerCommand.GetTournament), 5f));

			// Each sidebar button, tapped, changes the panel; the one before is hidden.
			var panels = new[] { ("shopButton", ViewType.ShopPanel), ("guildButton", ViewType.Guild), ("customiseButton", ViewType.Customise),
				("movesButton", ViewType.DojoPanel), ("fightButton", ViewType.MainMenu), ("mapButton", ViewType.MapView),
				("closeButton", ViewType.MainMenu), ("mapButton", ViewType.MapView), ("closeButton", ViewType.MainMenu) };
			foreach (var (button, type) in panels)
			{
				// The map's own close button goes back to the menu, from where the sidebar opens the map again.
				Assert.True(Player.Tap(button == "closeButton" ? Player.Find<MapUIView>().transform.Find(button).gameObject : Player.Find(button + "/button")), button);
				Player.RunSeconds(0.5f);
				Assert.Equal(type, launcher.CurrentView);
				Assert.Equal(type == ViewType.MainMenu, mainMenu.gameObject.activeInHierarchy);
			}

			// The back key on the hub asks to leave; the popup's own handler (higher priority) then closes it alone.
			Back();
			Assert.Contains("Leave the game?", Player.Texts());
			Back();
			Assert.DoesNotContain("Leave the game?", Player.Texts());
			Assert.Null(Player.Find<ErrorPopupView>());
		}

		[Fact]
		public void UserBarShowsGameInitFollowsChangesAndOpensLevelUp()
		{
			using var s = new Session();
			s.StartToMenuPastTutorial();
			var bar = Player.Find<UserBarView>();
			string[] BarTexts() => bar.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).ToArray();
			Assert.Equal(new[] { "You", "11", "1", "0/100", "1,000", "50" }, BarTexts().Where(t => t != "").ToArray());

			// The shop's reply to a gold purchase: 1,250 gold for 40 gems.
			Container.Resolve<UpdateSoftCurrencyDisplaySignal.Trigger>().Fire(1250, 1000, 40, Vector3.zero);
			Assert.True(Player.RunUntil(() => BarTexts().Contains("1,250") && BarTexts().Contains("40"), 5f));
			Assert.Equal(1250, Global.User.SoftCurrency);

			// An upgrade's reply: 150 XP passes level 1's 100 and the level-up screen opens alone; its OK goes back to the
			// menu, whose bar shows level 2.
			Container.Resolve<UpdateXPDisplaySignal.Trigger>().Fire(150, 0, Vector3.zero);
			Assert.True(Player.RunUntil(() => Player.Find<UserLevelUpView>() != null, 10f), string.Join("\n", Player.Errors));
			var launcher = Container.Resolve<ViewLauncher>();
			Assert.Equal(ViewType.UserLevelUpView, launcher.CurrentView);
			Assert.Equal(2, Global.User.Fighter.Level);
			Assert.False(bar.gameObject.activeInHierarchy);
			Assert.True(Player.RunUntil(() => Player.Tap("okButton") && launcher.CurrentView == ViewType.MainMenu, 20f));
			Player.RunSeconds(0.2f);
			Assert.Null(Player.Find<UserLevelUpView>());
			Assert.Contains("2", BarTexts());
		}

		// The known fault: a NewRooster injects itself through the global container, where the refresh trigger must
		// resolve, or its Remove throws. A new item's badge lives in PlayerPrefs; seeing the item clears it and the
		// sidebar's badge.
		[Fact]
		public void SeenNewItemClearsItsSavedBadgeAndTheSidebarBadge()
		{
			using var s = new Session();
			s.StartToMenuPastTutorial();
			var badge = Player.Find("movesButton/redRooster/roosterImage").GetComponent<UnityEngine.UI.Image>();
			RoosterManager.AddNewRooster(RoosterMenuType.MovesMenu, "tactic_fireball");
			Container.Resolve<RefreshRoostersSignal.Trigger>().Fire();
			Assert.True(badge.enabled);
			Assert.Equal(1, PlayerPrefs.GetInt("MovesMenu"));

			var rooster = Player.Find<NewRooster>();
			rooster.Init(RoosterMenuType.MovesMenu, "tactic_fireball");
			rooster.Remove();
			Assert.Equal(0, PlayerPrefs.GetInt("MovesMenu"));
			Assert.Equal(0, PlayerPrefs.GetInt("tactic_fireball"));
			Assert.False(badge.enabled);
			Assert.DoesNotContain(Player.Errors, e => e.Contains("NewRooster"));
		}

		// A new item saved on the device shows its sidebar badge at the next start (the badge's authored menu types).
		[Fact]
		public void SavedNewItemShowsItsSidebarBadgeAfterARestart()
		{
			using var first = new Session();
			first.StartToMenuPastTutorial();
			RoosterManager.AddNewRooster(RoosterMenuType.MovesMenu, "tactic_fireball");
			string data = Application.persistentDataPath;

			using var second = new Session();
			Player.SetPersistentDataPath(data);
			foreach (var user in first.Server.Users) second.Server.Users[user.Key] = user.Value;
			second.StartToMenuPastTutorial();
			Assert.True(Player.Find("movesButton/redRooster/roosterImage").GetComponent<UnityEngine.UI.Image>().enabled);
		}

		// The fight button's countdown: hidden inside a session window, else the time to the next window's start.
		[Fact]
		public void MatchmakingCountdownHiddenInSessionElseCountsToNextStart()
		{
			using var s = new Session();
			s.StartToMenuPastTutorial();
			var view = Player.Find<MainMenuView>();
			var now = DateTime.UtcNow.TimeOfDay;
			ConfigManager.SetConfig("matchmaking_start_times", "00:00");
			ConfigManager.SetConfig("matchmaking_end_times", "23:59:59");
			view.ProcessMatchmakingSessionTime();
			Assert.False(Player.Find("fightButtonDisabled") != null);

			var start = now.Add(TimeSpan.FromMinutes(121));
			ConfigManager.SetConfig("matchmaking_start_times", $"{start.Hours % 24:00}:{start.Minutes:00}");
			ConfigManager.SetConfig("matchmaking_end_times", $"{start.Hours % 24:00}:{start.Minutes:00}");
			Player.RunSeconds(1.1f);
			Assert.NotNull(Player.Find("fightButtonDisabled"));
			Assert.StartsWith("2h ", Player.Find("fightButtonDisabled/fightButtonDisabledText").GetComponent<TMPro.TMP_Text>().text);
		}

		// The profile card, tapped open from the user bar, shows the user and their deck (its authored card slots); the
		// ticker shows the server's pushed events (its authored icons): a fight result scrolls, a tactic, a crate and a rank change are featured.
		[Fact]
		public void ProfileCardShowsUserAndDeckAndTickerShowsPushedEvents()
		{
			using var s = new Session();
			s.StartToMenuPastTutorial();
			Assert.True(Player.Tap(Player.Find<UserBarView>().transform.Find("userInfoPanel").gameObject));
			var card = Player.Find<UserInfoCardView>();
			var texts = card.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).ToList();
			Assert.Contains("PLAYER PROFILE", texts);
			Assert.Contains("You", texts);
			Assert.Contains("1000", texts);
			Assert.Equal(new[] { "Punch", "Low Kick", "Double Punch", "Fireball", "Auto Block" }, card.GetComponentsInChildren<TacticCardInfoDisplay>()
				.SelectMany(c => c.GetComponentsInChildren<TMPro.TMP_Text>()).Where(t => t.name == "tacticNameText" && t.text != "").Select(t => t.text));
			Assert.True(Player.Tap(card.transform.Find("closeButton").gameObject));
			Player.RunFrames(1);
			Assert.Null(Player.Find<UserInfoCardView>());
			// The level bar and the gold bar tell of themselves in an info popup, which a tap closes.
			foreach (var bar in new[] { "fighterLevelBar", "softCurrencyPanel" })
			{
				Assert.True(Player.Tap(Player.Find<UserBarView>().transform.Find(bar).gameObject));
				// The popup opens below the bar, its caret pointing up at it.
				Assert.True(Player.Find("upCarat") != null && Player.Find("downCarat") == null);
				Assert.True(Player.Tap(Player.Find<InfoTextPopup>().gameObject));
				Player.RunFrames(1);
				Assert.Null(Player.Find<InfoTextPopup>());
			}

			// A raised tactic and an opened crate are featured one after the other, by their names.
			List<string> Ticker() => Player.Find<EventPanel>().GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text).Where(t => t != "").ToList();
			var seen = new HashSet<string>();
			s.Server.Command("push Events {\"events\":[{\"eventType\":2,\"iParam0\":4,\"sParam0\":\"Ivo\",\"sParam1\":\"low_kick\"},{\"eventType\":1,\"sParam0\":\"Ola\",\"sParam1\":\"crate_wood\"}]}");
			Assert.True(Player.RunUntil(() => { seen.UnionWith(Ticker()); return seen.Count == 2; }, 10f), string.Join("\n", seen.Concat(Player.Errors)));
			Assert.Equal(new[] { "IVO raised LOW KICK to level 4", "OLA opened WOODEN CRATE" }, seen.OrderBy(t => t));

			s.Server.Command("push Events {\"events\":[{\"eventType\":7,\"iParam0\":1,\"sParam0\":\"Bob\",\"sParam1\":\"Ann\"},{\"eventType\":3,\"iParam0\":5,\"sParam0\":\"Bob\"}]}");
			Assert.True(Player.RunUntil(() => Ticker().Contains("ANN beat BOB") && Ticker().Contains("BOB reached rank 5"), 5f), string.Join("\n", Player.Errors));
			// The featured rank change's action opens the leaderboards.
			var rank = UnityEngine.Object.FindObjectsOfType<FeaturedEvent>().First(f => f.data.eventType == Pellabex.Quaneno.EventType.RankChange);
			Assert.True(Player.Tap(rank.transform.Find("actionButton").gameObject));
			Player.RunSeconds(0.5f);
			Assert.Equal(ViewType.LeaderboardPanel, Container.Resolve<ViewLauncher>().CurrentView);
		}

		// The known fault: a screen the main layer showed over the menu (the news feed) stayed on screen when its close
		// changed back to the main menu.
		[Fact]
		public void ClosedNewsFeedLeavesTheScreenToTheMenu()
		{
			using var s = new Session();
			s.StartToMenuPastTutorial();
			var mainMenu = Player.Find<MainMenuView>();
			Assert.True(Player.Tap("newsFeedButton"));
			Player.RunSeconds(0.5f);
			var news = Player.Find<NewsFeedView>();
			Assert.False(mainMenu.gameObject.activeInHierarchy);

			Assert.True(Player.Tap(news.transform.Find("closeButton").gameObject));
			Player.RunSeconds(0.5f);
			Assert.Equal(ViewType.MainMenu, Container.Resolve<ViewLauncher>().CurrentView);
			Assert.False(news.gameObject.activeInHierarchy);
			Assert.True(mainMenu.gameObject.activeInHierarchy);
		}

		// The known fault: the main menu's back handler outlived its menu, so after a fight (the menu built again) the
		// back key asked twice to leave.
		[Fact]
		public void AfterAFightTheBackKeyAsksToLeaveOnce()
		{
			using var s = new Session();
			s.StartToMenuPastTutorial();
			Player.RunSeconds(0.5f);
			var container = Player.Find<SceneCompositionRoot>().Container;
			typeof(DojoController).GetMethod("OnTrainingSelected", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(container.Instantiate<DojoController>(), new object[] { null });
			Assert.True(Player.RunUntil(() => App.fightController != null && App.fightController.fight.State == FightState.Fighting, 30f), string.Join("\n", Player.Errors));
			Assert.True(Player.Tap(Player.Find<FightUIView>().exitButton.gameObject));
			Assert.True(Player.RunUntil(() => Container.Resolve<ViewLauncher>().CurrentView == ViewType.DojoPanel, 10f));

			Back();
			Assert.Single(UnityEngine.Object.FindObjectsOfType<ErrorPopupView>());
		}
	}
}
