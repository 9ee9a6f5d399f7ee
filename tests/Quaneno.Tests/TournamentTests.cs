using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Model;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using UnityEngine;
using Xunit;

namespace Quaneno.Tests
{
	// The tournament (J15): the main menu's tournament button, the tournament screen with its bracket and prize, the
	// replay of a finished fight and the join of a live one, against a tournament set in the server's config.
	[Collection("Game")]
	public class TournamentTests
	{
		static string Date(double hours) => DateTime.UtcNow.AddHours(hours).ToString("yyyy-MM-ddTHH:mm:ssZ");

		static JObject Fight(int id, string stage, int level, int index, int parentId, int f0, int f1, string resolution, double startHours)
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
			Player.RunSeconds(1f);

			// The menu's button shows the finals, finished; it opens the screen with the bracket and the winner's prize.
			Assert.Contains("tournament_finished", Player.Texts());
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
			Player.RunSeconds(1f);
			Assert.Contains("tournament_live", Player.Texts());
			Assert.Contains("tournament_semis", Player.Texts());

			Assert.True(Player.Tap(Player.Find<TournamentButtonView>().transform.Find("button").gameObject));
			Assert.True(Player.RunUntil(() => FightView(2) != null, 5f), string.Join("\n", Player.Errors));
			Assert.True(FightView(2).transform.Find("fightButton").gameObject.activeInHierarchy);
			Assert.False(FightView(2).transform.Find("watchButton").gameObject.activeInHierarchy);
			Assert.DoesNotContain((JArray)s.Server.Users[me]["_rewards"], r => (int)r["tournamentId"] == 6);

			NetworkManager.SendGetTournamentFightMessage(2);
			Assert.True(Player.RunUntil(() => errors.Contains(ClientCommand.GetTournamentFight), 5f));
			Assert.Null(App.fightController);
		}
	}
}
