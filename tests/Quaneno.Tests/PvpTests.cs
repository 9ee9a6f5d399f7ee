using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Enjin;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using UnityEngine;
using Xunit;

namespace Quaneno.Tests
{
	// PvP and the fight-time pushes: the game's user against a second user, a small protocol client that
	// matchmakes, joins the fight server and sends its deck's tactics through the server's FightUpdate ticks.
	[Collection("Game")]
	public class PvpTests
	{
		/// <summary>The second user: logs in, matchmakes, and once paired fights by sending its deck's tactics in turn.</summary>
		sealed class Rival : IDisposable
		{
			public readonly ProtocolClient Game;
			public ProtocolClient Fight;
			public readonly JObject User;
			Thread fighter;
			volatile bool stop;
			public volatile bool Attacking = true;

			public Rival(int port, string name)
			{
				Game = new ProtocolClient(port);
				Game.Send(ClientCommand.GameFirstInit);
				User = (JObject)Game.Wait(ServerCommand.GameInit)["user"];
				Game.Send(ClientCommand.SetUserName, new JObject { ["name"] = name });
				Game.Send(ClientCommand.StartMatchmaking);
				// The server answers a connection's requests in turn: the Pong says Bea is queued, so she is paired first (left).
				Game.Send(ClientCommand.Ping);
				Game.Wait(ServerCommand.Pong);
			}

			/// <summary>Waits for MatchFound, joins the fight server with its token and readies; then tactics until stopped.</summary>
			public void Join()
			{
				JObject match = Game.Wait(ServerCommand.MatchFound, null, 20);
				Fight = new ProtocolClient((int)match["port"]);
				Fight.Send(ClientCommand.FightInit, new JObject { ["id"] = User["id"], ["uid"] = User["uid"], ["token"] = match["token"] });
				Fight.Wait(ServerCommand.FightReady, null, 20);
				Fight.Send(ClientCommand.FightReady);
				Fight.Wait(ServerCommand.FightStart, null, 30);
				string[] deck = ProtocolClient.Deck(User);
				// A tactic every second tick the server sends.
				fighter = new Thread(() => {
					for (int i = 0; !stop; Thread.Sleep(1)) {
						int ticks = Fight.Count(ServerCommand.FightUpdate);
						if (ticks >= 2 * i && Attacking) Fight.Send(ClientCommand.FightTactic, new JObject { ["id"] = deck[i % deck.Length] });
						if (ticks >= 2 * i) i++;
					}
				}) { IsBackground = true };
				fighter.Start();
			}

			public void Dispose()
			{
				stop = true;
				// The fighter's last tactic goes out before its connection closes.
				fighter?.Join();
				Fight?.Dispose();
				Game.Dispose();
			}
		}

		/// <summary>
		/// The game's user, past the tutorial and with an emote in slot 0, taps FIGHT; Bea is already queued, so the server
		/// pairs them (Bea left, the user right) and both join the fight server. Ticks run 10 times real time. With cancelFirst
		/// the user, alone in the queue, first cancels a search: back at the menu and out of the server's queue.
		/// </summary>
		static Rival Matched(Session s, bool cancelFirst = false)
		{
			s.Server.FightTickInterval = 10;
			s.StartToLogin();
			Global.mapNodeIndex = Global.TutorialChapterCount;
			Assert.True(Player.RunUntil(() => Player.Find<MainMenuView>() != null, 20f), string.Join("\n", Player.Errors));
			Player.RunSeconds(1f);
			Global.User.Fighter.Emotes.Add(new FighterEmote(StaticModelManager.GetStaticModel<SMEmote>()["emote_hello"], 0));
			if (cancelFirst)
			{
				Assert.True(Player.Tap(Player.Find<MainMenuView>().transform.Find("fightButton").gameObject));
				Assert.True(Player.RunUntil(() => Player.Find<MatchmakingView>() != null, 5f));
				Player.RunSeconds(0.5f);
				Assert.True(Player.Tap(Player.Find<MatchmakingView>().transform.Find("cancelButton").gameObject));
				Assert.True(Player.RunUntil(() => Player.Find<MatchmakingView>() == null && Player.Find<MainMenuView>() != null, 10f), Seen("cancelled"));
				Player.RunSeconds(0.5f);
				Assert.Null(Player.Find<ErrorPopupView>());
			}
			var bea = new Rival(s.Server.Port, "Bea");
			new Thread(bea.Join) { IsBackground = true }.Start();
			Assert.True(Player.Tap(Player.Find<MainMenuView>().transform.Find("fightButton").gameObject));
			Assert.True(Player.RunUntil(() => App.fightController != null, 20f), Seen("matched"));
			int left = App.fightController.fight.Teams[0].Fighters[0].User.Id;
			Assert.True(left == (int)bea.User["id"], $"Bea ({bea.User["id"]}) is paired at the left, not user {left}");
			return bea;
		}

		static bool Shows(string text) => Player.Texts().Contains(text);

		// Real seconds: the fight moves on the server's ticks, not on the game's frames.
		static bool Until(Func<bool> condition, double seconds = 30)
		{
			var end = DateTime.Now.AddSeconds(seconds);
			return Player.RunUntil(() => condition() || DateTime.Now > end, 100000f) && condition();
		}

		// What the test saw when a wait ran out: the step, the fight's state and ticks, the screen and the errors.
		static string Seen(string step) => $"{step}: frame {Time.frameCount}, fight {App.fightController?.fight?.State}, tick {App.fightController?.GetTickCount()}\n"
			+ "screen: " + string.Join("|", Player.Texts()) + "\nerrors: " + string.Join("\n", Player.Errors);

		static GameController Game() => (GameController)typeof(FightController).GetField("gameController", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(App.fightController);

		[Fact]
		public void TwoUsersMatchmakeChatEmoteAndFightToTheResultTheServerReports()
		{
			using var s = new Session();
			using var bea = Matched(s, true);
			var game = Game();
			bea.Attacking = false;
			Assert.True(Until(() => App.fightController.fight.State == FightState.Fighting), Seen("fighting"));
			// The known fault: the matchmaking screen stayed on in the main layer under the fight and its result.
			Assert.Null(Player.Find<MatchmakingView>());

			// Chat both ways through the fight server.
			bea.Fight.Send(ClientCommand.FightChat, new JObject { ["message"] = "gl hf" });
			Assert.True(Until(() => Shows("gl hf") && Shows("Bea")), Seen("chat"));
			var chat = Player.Find<ChatView>();
			// A tap on the input opens the device keyboard (the chat's buttons wait for it); what is typed there fills the input.
			var send = chat.transform.Find("chatButton").gameObject;
			Assert.True(Player.Tap(chat.transform.Find("inputText").gameObject));
			Assert.False(send.GetComponent<UnityEngine.UI.Button>().interactable);
			Player.Type(chat.transform.Find("inputText").gameObject, "you too");
			Player.RunFrames(1);
			Assert.True(Player.Tap(send));
			Assert.Equal("you too", (string)bea.Fight.Wait(ServerCommand.FightChat, m => (int)m["userId"] == Global.User.Id)["message"]);
			// Collapse slides the chat away, leaving its expand button, which brings it back.
			var expand = chat.transform.Find("expandButton").gameObject;
			Assert.True(Player.Tap(chat.transform.Find("collapseButton").gameObject));
			Assert.True(expand.activeSelf);
			Assert.True(Player.Tap(expand));
			Assert.False(expand.activeSelf);

			// The user's emote goes out and comes back to its own bubble; Bea's shows over her fighter.
			Assert.True(Player.Tap(Player.Find<EmoteView>().transform.Find("Emote0").gameObject));
			Assert.Equal("emote_hello", (string)bea.Fight.Wait(ServerCommand.FightEmote, m => (int)m["userId"] == Global.User.Id)["emoteId"]);
			bea.Fight.Send(ClientCommand.FightEmote, new JObject { ["id"] = "emote_gg" });
			Assert.True(Until(() => Shows("Hello!") && Shows(LocalisationManager.GetLocale("emote_gg_text"))), Seen("emotes"));
			bea.Attacking = true;

			// Bea fights to the end; the user's report settles the fight, and Bea's own report gets the same rounds.
			Assert.True(Until(() => Player.Find<FightResultView>() != null, 60), Seen("result"));
			Assert.DoesNotContain("Searching for an opponent", Player.Texts());
			var reported = game.Result.Result.RoundResults.Select(r => (int)r.ResultType).ToArray();
			bea.Fight.Send(ClientCommand.FightComplete, new JObject { ["results"] = new JArray() });
			JObject outcome = bea.Fight.Wait(ServerCommand.FightComplete);
			Assert.Equal(reported, outcome["results"].Select(r => (int)r["result"]));
			int winner = game.Result.WinnerIndex;
			Assert.Equal(2, reported.Count(r => r == winner));
			var users = new[] { s.Server.Users[(int)bea.User["id"]], s.Server.Users[Global.User.Id] };
			Assert.Equal(1, (int)users[winner]["fighter"]["victories"]);
			Assert.Equal(1, (int)users[1 - winner]["fighter"]["loses"]);
		}

		static bool RankShows(string rank) => Player.TextsByObject().Any(t => t.gameObject.name == "rankNumber" && t.text == rank);

		// Which of the rank panel's three stars are lit.
		static IEnumerable<bool> StarsLit() => Enumerable.Range(0, 3).Select(i => Player.Find<RankStarPanel>().transform.Find("threeStarContainer/star" + i).GetComponent<RankStarIconView>())
			.Select(v => ((UnityEngine.UI.Image)typeof(RankStarIconView).GetField("starFill", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(v)).color.a == 1);

		/// <summary>Sets the user's rank and points on the client and the server; Bea holds back (the user wins with its tactic buttons) or not.</summary>
		static void Fight(Session s, Rival bea, int rank, int rankPoints, bool userWins)
		{
			Global.User.Fighter.SetRankPoints(rankPoints);
			Global.User.Fighter.SetRank(rank);
			s.Server.Users[Global.User.Id]["fighter"]["rankPoints"] = rankPoints;
			bea.Attacking = !userWins;
			Assert.True(Until(() => {
				var button = userWins ? UnityEngine.Object.FindObjectsOfType<TacticButtonView>().FirstOrDefault(b => b.Tactic != null && b.gameObject.activeInHierarchy) : null;
				if (button != null) Player.Tap(button.gameObject);
				return Player.Find<FightResultView>() != null; }, 90), string.Join("\n", Player.Errors));
		}

		// A won PvP fight's result screen goes on through its stages: the win, the rank stage (rank 11's last star fills and
		// promotes the user to rank 10), the rank's victory gold; its OK then opens the main menu, built anew after the fight,
		// which shows the running tournament's button again.
		[Fact]
		public void TheResultScreenShowsTheRankStarAndGoldThenOKOpensTheMenu()
		{
			using var s = new Session();
			s.Server.Config["tournament"] = new JObject { ["id"] = 6, ["name"] = "Cup", ["description"] = "A cup", ["resolved"] = false,
				["startDate"] = TournamentTests.Date(-1), ["endDate"] = TournamentTests.Date(3), ["rewards"] = new JArray(),
				["fights"] = new JArray(TournamentTests.Fight(1, "FINALS", 0, 0, 0, 0, 0, "UNDEFINED", 2), TournamentTests.Fight(2, "SEMIFINALS", 1, 1, 1, 98, 99, "UNDEFINED", -0.1)) };
			using var bea = Matched(s);
			Fight(s, bea, 11, 2, true);
			Assert.True(Until(() => Shows("You win!") && RankShows("11")), string.Join("\n", Player.Errors));
			Assert.True(Until(() => RankShows("10") && Shows("+10")), string.Join("\n", Player.Errors));
			var ok = Player.Find<FightResultView>().transform.Find("okButton").gameObject;
			Assert.True(Until(() => ok.activeInHierarchy, 10));
			Assert.True(Player.Tap(ok));
			Assert.True(Until(() => Player.Find<MainMenuView>() != null && Player.Find<FightResultView>() == null, 10), string.Join("\n", Player.Errors));
			Assert.True(Until(() => Player.Find<TournamentButtonView>() != null && Shows("Live!") && Shows("Semifinals"), 5), "the tournament shows on the menu again");
			Assert.Equal(10, Global.User.Fighter.Rank);
			Assert.Equal(3, Global.User.Fighter.RankPoints);
		}

		// A loss at rank 10's base demotes to rank 11 on the rank stage, with two of its three stars left, and the screen still
		// comes to its OK.
		[Fact]
		public void ALossAtARanksBaseDemotesOnTheResultScreen()
		{
			using var s = new Session();
			using var bea = Matched(s);
			Fight(s, bea, 10, 3, false);
			Assert.True(Until(() => Shows("You lose") && RankShows("10")), string.Join("\n", Player.Errors));
			Assert.True(Until(() => Player.Find<FightResultView>().transform.Find("okButton").gameObject.activeInHierarchy), string.Join("\n", Player.Errors));
			Assert.True(RankShows("11"));
			Assert.Equal(new[] { true, true, false }, StarsLit());
			Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
		}

		// A loss of four points at rank 9's base demotes twice, through rank 10 to rank 11, and ends with two of its three stars
		// lit: each demotion goes on in the one step chain (a second chain took the stars below the target and back).
		[Fact]
		public void ALossThroughTwoRanksDemotesTwiceToItsTarget()
		{
			using var s = new Session();
			using var bea = Matched(s);
			s.Server.Config["loseRankPoints"] = 4;
			Fight(s, bea, 9, 6, false);
			Assert.True(Until(() => Player.Find<FightResultView>().transform.Find("okButton").gameObject.activeInHierarchy), string.Join("\n", Player.Errors));
			Player.RunSeconds(3f);
			Assert.True(RankShows("11"));
			Assert.Equal(new[] { true, true, false }, StarsLit());
		}

		// The fight connection drops mid-fight: the reconnect lobby rejoins with the fight's token, the server's FightInitSync
		// replays every tick so far, and the fight goes on to the result; the lobby goes with the rejoined fight.
		[Fact]
		public void DroppedFightRejoinsThroughTheReconnectLobby()
		{
			using var s = new Session();
			using var bea = Matched(s);
			FightController first = App.fightController;
			Assert.True(Until(() => first.fight.State == FightState.Fighting));
			var sessions = (System.Collections.IList)s.Server.GetType().GetField("sessions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s.Server);
			dynamic fightSession;
			lock (sessions) fightSession = sessions.Cast<dynamic>().First(x => x.Fight != null && (int)x.User["id"] == Global.User.Id);
			var commands = new List<ServerCommand>();
			NetworkManager.OnFightClientMessage += (command, data) => commands.Add(command);
			fightSession.Close();

			Assert.True(Until(() => Player.Find<ReconnectLobbyView>() != null));
			Assert.True(Until(() => App.fightController != null && App.fightController != first));
			Assert.Contains(ServerCommand.FightInitSync, commands);
			// The known fault: the lobby stayed on under the rejoined fight, still listening, so a game error (here one no
			// screen shows) ran its Cancel and left the fight for the menu.
			Assert.Null(Player.Find<ReconnectLobbyView>());
			s.Server.Command($"push Error {{\"error\":{(int)ServerError.Command},\"command\":{(int)ClientCommand.GetFeed}}}");
			var game = Game();
			// The rejoined fight's chat: a tap on its input opens the keyboard, and the line typed there reaches Bea.
			var chat = Player.Find<ChatView>().transform;
			Assert.True(Player.Tap(chat.Find("inputText").gameObject));
			Player.Type(chat.Find("inputText").gameObject, "back again");
			Player.RunFrames(1);
			Assert.True(Player.Tap(chat.Find("chatButton").gameObject), Seen("chat"));
			Assert.Equal("back again", (string)bea.Fight.Wait(ServerCommand.FightChat, m => (int)m["userId"] == Global.User.Id)["message"]);
			Assert.True(Until(() => Player.Find<FightResultView>() != null, 60), Seen("result"));
			Assert.NotNull(game.Result);
		}

		// The server's Maintenance push on the fight connection ends a network fight for the main menu, without a result.
		[Fact]
		public void MaintenancePushEndsTheFightForTheMenu()
		{
			using var s = new Session();
			using var bea = Matched(s);
			Assert.True(Until(() => App.fightController.fight.State == FightState.Fighting));
			s.Server.Command("push Maintenance {}");
			Assert.True(Until(() => App.fightController == null && Player.Find<MainMenuView>() != null, 10), string.Join("\n", Player.Errors));
			Assert.Null(Player.Find<FightResultView>());
		}
	}
}
