using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Enjin;
using Pellabex.Quaneno.Model;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using UnityEngine;
using Xunit;

namespace Quaneno.Tests
{
	// The tournament: the main menu's tournament button, the tournament screen with its bracket and prize, the
	// replay of a finished fight and the join of a live one, against a tournament set in the server's config.
	[Collection("Game")]
	public class TournamentTests
	{
		internal static string Date(double hours) => DateTime.UtcNow.AddHours(hours).ToString("yyyy-MM-ddTHH:mm:ssZ");

		internal static JObject Fight(int id, string stage, int level, int index, int parentId, int f0, int f1, string resolution, double startHours)
			=> new JObject { ["id"] = id, ["stage"] = stage, ["level"] = level, ["index"] = index, ["parentId"] = parentId, ["fighter0Id"] = f0,
				["fighter1Id"] = f1, ["resolution"] = resolution, ["startDate"] = Date(startHours), ["matchEndDate"] = Date(startHours + 0.5),
				["endDate"] = Date(startHours + 1), ["token"] = "t" + id, ["observerToken"] = "o" + id };

		/// <summary>Logs in past the tutorial, with a rival (a copy of the player's fighter) on the server.</summary>
		static int Login(Session s, int rival)
		{
			s.StartToLogin();
			Global.mapNodeIndex = Global.TutorialChapterCount;
			int me = Global.User.Fighter.Id;
			var other = (JObject)s.Server.Users[me].DeepClone();
			other["id"] = other["fighter"]["id"] = rival;
			other["name"] = "Rival";
			s.Server.Users[rival] = other;
			return me;
		}

		/// <summary>
		/// A fighter of a live tournament fight as a protocol client on the fight server: joins it with TournamentFightInit,
		/// readies on FightReady and then sends its deck's tactics every second tick.
		/// </summary>
		sealed class Rival : IDisposable
		{
			readonly ProtocolClient client;
			volatile bool stop;

			public Rival(Session s, int id, int fightId)
			{
				JObject user = s.Server.Users[id];
				client = new ProtocolClient(s.Server.Port);
				client.Send(ClientCommand.TournamentFightInit, new JObject { ["id"] = id, ["uid"] = user["uid"], ["fightId"] = fightId });
				string[] deck = ProtocolClient.Deck(user);
				new Thread(() => {
					while (!stop && client.Count(ServerCommand.FightReady) == 0) Thread.Sleep(1);
					client.Send(ClientCommand.FightReady);
					for (int i = 0; !stop; Thread.Sleep(1))
						if (client.Count(ServerCommand.FightUpdate) >= 2 * i) client.Send(ClientCommand.FightTactic, new JObject { ["id"] = deck[i++ % deck.Length] });
				}) { IsBackground = true }.Start();
			}

			public void Send(ClientCommand command, JObject data = null) => client.Send(command, data);

			public void Dispose()
			{
				stop = true;
				client.Dispose();
			}
		}

		static TournamentFightView FightView(int id) => UnityEngine.Object.FindObjectsOfType<TournamentFightView>().FirstOrDefault(v => v.FightData?.id == id);

		[Fact]
		public void FinishedTournamentButtonOpensBracketAndPrizeAndAFinalReplaysToItsResult()
		{
			using var s = new Session();
			int me = Login(s, 99);
			// A finished cup: the player beat the rival in the final, recorded as the player pressing its attacks every tick.
			var final = Fight(1, "FINALS", 0, 0, 0, me, 99, "DEFAULT", -2);
			final["seed"] = 7;
			final["result"] = "WINS0";
			final["tactics"] = new JArray(new JArray(Enumerable.Range(1, 6000).Select(i => new JObject { ["frame"] = i, ["tacticId"] = new[] { "fireball", "punch", "low_kick", "double_punch" }[i % 4] })), new JArray());
			s.Server.Config["tournament"] = new JObject { ["id"] = 5, ["name"] = "Cup", ["description"] = "A cup", ["resolved"] = true, ["winnerFighterId"] = me,
				["startDate"] = Date(-4), ["endDate"] = Date(-1), ["rewards"] = new JArray("crate_tournament"),
				["fights"] = new JArray(final, Fight(2, "SEMIFINALS", 1, 1, 1, me, 98, "DEFAULT", -3)) };
			Assert.True(Player.RunUntil(() => Player.Find<MainMenuView>() != null, 20f), string.Join("\n", Player.Errors));
			Assert.True(Player.RunUntil(() => Player.Find<TournamentButtonView>() != null, 5f), "the tournament shows on the menu");

			// The menu's button shows the finals, finished; it opens the screen with the bracket and the winner's prize.
			Assert.Contains("Finished", Player.Texts());
			Assert.True(Player.Tap(Player.Find<TournamentButtonView>().transform.Find("button").gameObject));
			Assert.True(Player.RunUntil(() => FightView(1) != null, 5f), string.Join("\n", Player.Errors));
			Assert.Contains("Rival", Player.Texts());
			Assert.Contains("Tournament Crate", Player.Texts());
			// The prize is granted once, however often the tournament is asked for.
			Assert.Single((JArray)s.Server.Users[me]["_rewards"], r => (int)r["tournamentId"] == 5);

			// Watch replays the final through the playback controller to the recorded result.
			Assert.True(Player.Tap(FightView(1).transform.Find("watchButton").gameObject));
			Assert.True(Player.RunUntil(() => App.fightController != null, 10f), string.Join("\n", Player.Errors));
			var game = (GameController)typeof(FightController).GetField("gameController", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(App.fightController);
			Assert.IsType<PlaybackGameController>(game);
			Assert.True(Player.RunUntil(() => game.Result != null, 400f), string.Join("\n", Player.Errors));
			Assert.Equal(0, game.Result.WinnerIndex);
			Assert.Equal(ResultScreenType.TournamentReplay, game.Result.resultScreenType);
		}

		// The prize of a finished cup the player won is opened by the tournament screen: its reward popup shows the crate's
		// model, opens it on the server (OpenReward) and reveals its cards tap by tap.
		[Fact]
		public void TheTournamentScreenOpensThePendingPrizeAndShowsItsCards()
		{
			using var s = new Session();
			int me = Login(s, 99);
			s.Server.Config["tournament"] = new JObject { ["id"] = 5, ["name"] = "Cup", ["description"] = "A cup", ["resolved"] = true, ["winnerFighterId"] = me,
				["startDate"] = Date(-4), ["endDate"] = Date(-1), ["rewards"] = new JArray("crate_tournament"),
				["fights"] = new JArray(Fight(1, "FINALS", 0, 0, 0, me, 99, "DEFAULT", -2), Fight(2, "SEMIFINALS", 1, 1, 1, me, 98, "DEFAULT", -3)) };
			Assert.True(Player.RunUntil(() => Player.Find<MainMenuView>() != null, 20f), string.Join("\n", Player.Errors));
			Assert.True(Player.RunUntil(() => Player.Find<TournamentButtonView>() != null, 5f), "the tournament shows on the menu");
			Assert.True(Player.Tap(Player.Find<TournamentButtonView>().transform.Find("button").gameObject));
			Assert.True(Player.RunUntil(() => Player.Find<CapsuleOpeningView>() != null, 5f), string.Join("\n", Player.Errors));
			var opening = Player.Find<CapsuleOpeningView>();
			Transform crate = null;
			Assert.True(Player.RunUntil(() => (crate = UnityEngine.Object.FindObjectsOfType<Capsule3DView>().Select(v => v.transform.Find("crateContainer")).FirstOrDefault(t => t.childCount > 0)) != null, 2f));
			crate.GetChild(0).GetComponent<CrateModelAnimationEventReceiver>().Animation_OnCrateOpened();
			var cards = new List<string>();
			for (int i = 0; i < 20 && opening != null; i++)
			{
				Player.RunSeconds(1f);
				cards.AddRange(Player.TextsByObject().Where(t => t.gameObject.name == "cardNameText" || t.gameObject.name == "currentStatusText").Select(t => t.text));
				if (opening != null) Player.Tap(opening.transform.Find("tapArea").gameObject);
			}
			Assert.Null(Player.Find<CapsuleOpeningView>());
			Assert.DoesNotContain((JArray)s.Server.Users[me]["_rewards"], r => (int)r["tournamentId"] == 5);
			Assert.Contains("Gold", cards);
			Assert.DoesNotContain("Not enough Gold", cards);
			Assert.Contains(cards, c => c.EndsWith(" unlocked"));
		}

		// A running tournament: the button counts the semis live; the player's own semi, under way, offers Fight and not
		// Watch; a fight not yet resolved has no recording, so the server refuses its replay.
		[Fact]
		public void RunningSemisShowLiveOfferTheFightAndRefuseAReplay()
		{
			using var s = new Session();
			int me = Login(s, 99);
			s.Server.Config["tournament"] = new JObject { ["id"] = 6, ["name"] = "Cup", ["description"] = "A cup", ["resolved"] = false,
				["startDate"] = Date(-1), ["endDate"] = Date(3), ["rewards"] = new JArray("crate_tournament"),
				["fights"] = new JArray(Fight(1, "FINALS", 0, 0, 0, 0, 0, "UNDEFINED", 2), Fight(2, "SEMIFINALS", 1, 1, 1, me, 99, "UNDEFINED", -0.1)) };
			var errors = new System.Collections.Generic.List<ClientCommand>();
			NetworkManager.OnGameClientErrorMessage += (error, command) => errors.Add(command);
			Assert.True(Player.RunUntil(() => Player.Find<MainMenuView>() != null, 20f), string.Join("\n", Player.Errors));
			Assert.True(Player.RunUntil(() => Player.Find<TournamentButtonView>() != null, 5f), "the tournament shows on the menu");
			Assert.Contains("Live!", Player.Texts());
			Assert.Contains("Semifinals", Player.Texts());

			Assert.True(Player.Tap(Player.Find<TournamentButtonView>().transform.Find("button").gameObject));
			Assert.True(Player.RunUntil(() => FightView(2) != null, 5f), string.Join("\n", Player.Errors));
			Assert.True(FightView(2).transform.Find("fightButton").gameObject.activeInHierarchy);
			Assert.False(FightView(2).transform.Find("watchButton").gameObject.activeInHierarchy);
			Assert.DoesNotContain((JArray)s.Server.Users[me]["_rewards"], r => (int)r["tournamentId"] == 6);
			// Fight enters the lobby; its cancel goes back to the tournament screen.
			Assert.True(Player.Tap(FightView(2).transform.Find("fightButton").gameObject));
			Assert.True(Player.RunUntil(() => Player.Find<TournamentLobbyView>() != null, 10f), string.Join("\n", Player.Errors));
			Assert.True(Player.Tap(Player.Find<TournamentLobbyView>().transform.Find("cancelButton").gameObject));
			Assert.True(Player.RunUntil(() => Player.Find<TournamentLobbyView>() == null && FightView(2) != null, 10f), string.Join("\n", Player.Errors));
			Assert.Equal(ViewType.TournamentView, Zenject.GlobalCompositionRoot.Instance.Container.Resolve<ViewLauncher>().CurrentView);

			NetworkManager.SendGetTournamentFightMessage(2);
			Assert.True(Player.RunUntil(() => errors.Contains(ClientCommand.GetTournamentFight), 5f));
			Assert.Null(App.fightController);
		}

		// The player's own semi, not yet fought and listed after another semi of its level, gets its last-call notification
		// once the tournament screen opens.
		[Fact]
		public void ThePlayersUnfoughtSemiAfterAnotherGetsItsLastCall()
		{
			using var s = new Session();
			int me = Login(s, 99);
			s.Server.Config["tournament"] = new JObject { ["id"] = 6, ["name"] = "Cup", ["description"] = "A cup", ["resolved"] = false,
				["startDate"] = Date(-1), ["endDate"] = Date(3), ["rewards"] = new JArray(), ["fights"] = new JArray(Fight(1, "FINALS", 0, 0, 0, 0, 0, "UNDEFINED", 2),
				Fight(4, "SEMIFINALS", 1, 2, 1, 98, 97, "UNDEFINED", 1), Fight(5, "SEMIFINALS", 1, 1, 1, me, 99, "UNDEFINED", 1)) };
			Assert.True(Player.RunUntil(() => Player.Find<MainMenuView>() != null, 20f), string.Join("\n", Player.Errors));
			Assert.True(Player.RunUntil(() => Player.Find<TournamentButtonView>() != null, 5f), "the tournament shows on the menu");
			Assert.True(Player.Tap(Player.Find<TournamentButtonView>().transform.Find("button").gameObject));
			Assert.True(Player.RunUntil(() => FightView(5) != null, 5f), string.Join("\n", Player.Errors));
			var scheduled = (Dictionary<string, DateTime>)typeof(Pellabex.Quaneno.Notifications.NotificationManager).GetField("scheduled", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Assert.Contains("local:notification:tournament_fight:5", scheduled.Keys);
		}

		// Running semis: the player's own semi (started, the match not yet over) is joined from its Fight button through the
		// tournament lobby, which shows the rival once they are in; the fight runs on the server's ticks to the player's
		// result, and the server resolves the tournament fight with its recording for the replay.
		[Fact]
		public void ThePlayersLiveSemiIsJoinedThroughTheLobbyAndFoughtToItsResult()
		{
			using var s = new Session();
			s.Server.FightTickInterval = 10;
			int me = Login(s, 99);
			var semi = Fight(2, "SEMIFINALS", 1, 1, 1, me, 99, "UNDEFINED", -0.1);
			s.Server.Config["tournament"] = new JObject { ["id"] = 6, ["name"] = "Cup", ["description"] = "A cup", ["resolved"] = false,
				["startDate"] = Date(-1), ["endDate"] = Date(3), ["rewards"] = new JArray(), ["fights"] = new JArray(Fight(1, "FINALS", 0, 0, 0, 0, 0, "UNDEFINED", 2), semi) };
			Assert.True(Player.RunUntil(() => Player.Find<MainMenuView>() != null, 20f), string.Join("\n", Player.Errors));
			Assert.True(Player.RunUntil(() => Player.Find<TournamentButtonView>() != null, 5f), "the tournament shows on the menu");
			Assert.True(Player.Tap(Player.Find<TournamentButtonView>().transform.Find("button").gameObject));
			Assert.True(Player.RunUntil(() => FightView(2) != null, 5f), string.Join("\n", Player.Errors));
			Assert.True(Player.Tap(FightView(2).transform.Find("fightButton").gameObject));
			Assert.True(Player.RunUntil(() => Player.Find<TournamentLobbyView>() != null && Player.Texts().Contains("You"), 10f), string.Join("\n", Player.Errors));

			using var rival = new Rival(s, 99, 2);
			Assert.True(Player.RunUntil(() => App.fightController != null, 20f), string.Join("\n", Player.Errors));
			var game = (GameController)typeof(FightController).GetField("gameController", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(App.fightController);
			Assert.IsType<NetworkGameController>(game);
			Assert.True(App.fightController.IsTournamentFight && !App.fightController.IsObserver);
			var end = DateTime.Now.AddSeconds(60);
			Assert.True(Player.RunUntil(() => Player.Find<FightResultView>() != null || DateTime.Now > end, 100000f) && game.Result != null, string.Join("\n", Player.Errors));
			Assert.Equal(ResultScreenType.TournamentVS, game.Result.resultScreenType);
			Assert.Equal(0, game.Result.PlayerIndex);
			int winner = game.Result.WinnerIndex;
			Assert.Equal("DEFAULT", (string)semi["resolution"]);
			Assert.Equal(winner < 0 ? "DRAW" : "WINS" + winner, (string)semi["result"]);
			Assert.NotEmpty(semi["tactics"][1]);

			// The result screen comes to its OK, which opens the tournament screen again: the bracket is built anew.
			var ok = Player.Find<FightResultView>().transform.Find("okButton").gameObject;
			Assert.True(Player.RunUntil(() => ok.activeInHierarchy, 20f));
			Assert.True(Player.Tap(ok));
			Player.RunSeconds(2f);
			Assert.Equal(ViewType.TournamentView, Zenject.GlobalCompositionRoot.Instance.Container.Resolve<ViewLauncher>().CurrentView);
			Assert.NotNull(FightView(2));
			// Its close returns to the menu built anew after the fight, which asks for the tournament again.
			Assert.True(Player.Tap(Player.Find<TournamentView>().transform.Find("closeButton").gameObject));
			Assert.True(Player.RunUntil(() => Player.Find<TournamentButtonView>() != null, 5f), "the tournament shows on the menu again");
			// Nothing logs an error on the way (the lobby's fighters, shown a frame late, were gone once the fight started).
			Assert.Empty(Player.Errors.Where(e => !e.Contains("IVfxPooledObject") && !e.Contains("'gumPulse' is inactive")));
		}
	
		// The final between two others (the player lost their semi), watched live from its Live Watch button: the lobby joins as an observer, the fight runs
		// on the fighters' ticks without the observer's input, and the observer is shown the result the fighters report.
		[Fact]
		public void ALiveFinalOfOthersIsWatchedToTheResultTheFightersReport()
		{
			using var s = new Session();
			s.Server.FightTickInterval = 10;
			int me = Login(s, 99);
			var bea = (JObject)s.Server.Users[99].DeepClone();
			bea["id"] = bea["fighter"]["id"] = 98;
			bea["name"] = "Bea";
			s.Server.Users[98] = bea;
			s.Server.Config["tournament"] = new JObject { ["id"] = 6, ["name"] = "Cup", ["description"] = "A cup", ["resolved"] = false, ["startDate"] = Date(-1),
				["endDate"] = Date(3), ["rewards"] = new JArray(), ["fights"] = new JArray(Fight(1, "FINALS", 0, 0, 0, 98, 99, "UNDEFINED", -0.1), Fight(2, "SEMIFINALS", 1, 1, 1, me, 99, "DEFAULT", -2),
				Fight(3, "SEMIFINALS", 1, 2, 1, 98, 97, "DEFAULT", -2)) };
			Assert.True(Player.RunUntil(() => Player.Find<MainMenuView>() != null, 20f), string.Join("\n", Player.Errors));
			Assert.True(Player.RunUntil(() => Player.Find<TournamentButtonView>() != null, 5f), "the tournament shows on the menu");
			Assert.True(Player.Tap(Player.Find<TournamentButtonView>().transform.Find("button").gameObject));
			Assert.True(Player.RunUntil(() => FightView(1) != null, 5f), string.Join("\n", Player.Errors));
			Assert.False(FightView(1).transform.Find("fightButton").gameObject.activeInHierarchy);
			Assert.True(Player.Tap(FightView(1).transform.Find("liveWatchButton").gameObject));
			Assert.True(Player.RunUntil(() => Player.Find<TournamentLobbyView>() != null, 10f), string.Join("\n", Player.Errors));
			Player.RunSeconds(1f);

			using var first = new Rival(s, 98, 1);
			using var second = new Rival(s, 99, 1);
			Assert.True(Player.RunUntil(() => App.fightController != null, 20f), string.Join("\n", Player.Errors));
			Assert.True(App.fightController.IsObserver);
			var fight = App.fightController.fight;
			var end = DateTime.Now.AddSeconds(60);
			Assert.True(Player.RunUntil(() => fight.State == FightState.Finished || DateTime.Now > end, 100000f), string.Join("\n", Player.Errors));
			first.Send(ClientCommand.FightComplete, new JObject { ["results"] = new JArray(new JObject { ["result"] = 1 }, new JObject { ["result"] = 1 }) });
			Assert.True(Player.RunUntil(() => Player.Find<FightResultView>() != null, 20f), string.Join("\n", Player.Errors));
			Player.RunSeconds(3f);
			Assert.Contains(LocalisationManager.GetFormattedLocale("fighter_wins", "Rival"), Player.Texts());
			Assert.Equal(1000, Global.User.Fighter.Elo);
		}
	
		// Qualifying: no tournament yet, a news item names its start; the button opens the qualifiers, which list the players
		// of the player's region.
		[Fact]
		public void QualifyingListsTheRegionsPlayers()
		{
			using var s = new Session();
			Login(s, 99);
			var eve = (JObject)s.Server.Users[99].DeepClone();
			eve["id"] = eve["fighter"]["id"] = 98;
			eve["name"] = "Eve";
			eve["worldRegion"] = "elsewhere";
			s.Server.Users[98] = eve;
			var item = (JObject)s.Server.Config["feed"][0].DeepClone();
			item["id"] = "cup";
			item["tournamentStartDate"] = Date(24);
			item["qualifiersTitle"] = "Cup qualifiers";
			((JArray)s.Server.Config["feed"]).Add(item);
			Assert.True(Player.RunUntil(() => Player.Find<MainMenuView>() != null, 20f), string.Join("\n", Player.Errors));
			Assert.True(Player.RunUntil(() => Player.Find<TournamentButtonView>() != null, 5f), "the tournament shows on the menu");
			Assert.True(Player.Tap(Player.Find<TournamentButtonView>().transform.Find("button").gameObject));
			Assert.True(Player.RunUntil(() => Player.Texts().Contains("Rival"), 5f), string.Join("\n", Player.Errors));
			Assert.Contains("Cup qualifiers", Player.Texts());
			Assert.DoesNotContain("Eve", Player.Texts());
		}

		// The known fault: the menu's tournament button outlives its tournament; once the server has none, the screen it
		// opens (with no news item of qualifiers) threw on the empty answer instead of showing an empty bracket. Its close
		// button leaves it.
		[Fact]
		public void TheButtonOfAnEndedTournamentOpensAnEmptyScreen()
		{
			using var s = new Session();
			int me = Login(s, 99);
			s.Server.Config["tournament"] = new JObject { ["id"] = 6, ["name"] = "Cup", ["description"] = "A cup", ["resolved"] = false, ["startDate"] = Date(-1),
				["endDate"] = Date(3), ["rewards"] = new JArray(), ["fights"] = new JArray(Fight(1, "FINALS", 0, 0, 0, 0, 0, "UNDEFINED", 2), Fight(2, "SEMIFINALS", 1, 1, 1, me, 99, "UNDEFINED", 1)) };
			Assert.True(Player.RunUntil(() => Player.Find<MainMenuView>() != null, 20f), string.Join("\n", Player.Errors));
			Assert.True(Player.RunUntil(() => Player.Find<TournamentButtonView>() != null, 5f), "the tournament shows on the menu");
			s.Server.Config.Remove("tournament");
			Assert.True(Player.Tap(Player.Find<TournamentButtonView>().transform.Find("button").gameObject));
			Player.RunSeconds(2f);
			Assert.Equal(ViewType.TournamentView, Zenject.GlobalCompositionRoot.Instance.Container.Resolve<ViewLauncher>().CurrentView);
			Assert.DoesNotContain(Player.Errors, e => e.Contains("NullReferenceException"));
			// The screen's close button goes back to the menu.
			Assert.True(Player.Tap(Player.Find<TournamentView>().transform.Find("closeButton").gameObject));
			Player.RunSeconds(0.5f);
			Assert.Equal(ViewType.MainMenu, Zenject.GlobalCompositionRoot.Instance.Container.Resolve<ViewLauncher>().CurrentView);
			Assert.Null(Player.Find<TournamentView>());
			Assert.NotNull(Player.Find<MainMenuView>());
		}
	}
}
