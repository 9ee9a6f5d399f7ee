using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Interactables;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace Quaneno.Tests
{
	// Leaderboards, rank progression and rank info: other users put on the server through the client's protocol, the
	// boards opened from the user bar's rank icon and switched by their tabs, as the player taps them.
	[Collection("Game")]
	public class LeaderboardTests
	{
		/// <summary>Another user on the server (first login, then its name), with the rank points it is ordered by.</summary>
		static int AddUser(Session s, string name, int rankPoints, string region = "")
		{
			using var client = new ProtocolClient(s.Server.Port);
			client.Send(ClientCommand.GameFirstInit);
			int id = (int)client.Wait(ServerCommand.GameInit)["user"]["id"];
			client.Send(ClientCommand.SetUserName, new JObject { ["name"] = name });
			client.Wait(ServerCommand.Ack);
			s.Server.Users[id]["fighter"]["rankPoints"] = rankPoints;
			s.Server.Users[id]["worldRegion"] = region;
			return id;
		}

		// Taps and waits for the board's answer (its spinner hides and its tabs take taps again).
		static void Tap(string name)
		{
			Assert.True(Player.Tap(name), name);
			Player.RunSeconds(0.2f);
			Assert.True(Player.RunUntil(() => Player.Find("loadingSpinnerView") == null, 5f));
		}

		static string Text(Component row, string child) => row.transform.Find(child).GetComponent<TMP_Text>().text;

		// The shown rows of a board, top to bottom: (place, name, whether it is highlighted as the user's).
		static List<(string, string, bool)> Rows()
			=> Object.FindObjectsOfType<LeaderboardEntry>().Where(e => e.name == "entry(Clone)" && e.gameObject.activeInHierarchy)
				.OrderByDescending(e => ((RectTransform)e.transform).anchoredPosition.y)
				.Select(e => (Text(e, "positionText"), Text(e, "primaryText"), e.transform.Find("userBackground").gameObject.activeSelf)).ToList();

		static GameObject Pinned => Player.Find<LeaderboardView>().transform.Find("userLeaderboardEntry").gameObject;

		[Fact]
		public void BoardsListServerUsersInOrderProgressionFromStaticModelAndRankInfoOpens()
		{
			using var s = new Session();
			s.StartToMenuPastTutorial();
			AddUser(s, "Ann", 30);
			AddUser(s, "Bob", 5);
			AddUser(s, "Cid", 60);
			Tap("userInfoPanel/rankIcon");
			Assert.True(Player.RunUntil(() => Rows().Count == 4, 5f));
			var league = new[] { ("1", "Cid", false), ("2", "Ann", false), ("3", "Bob", false), ("4", "You", true) };
			Assert.Equal(league, Rows());
			// Another server message while the board is shown leaves its rows.
			s.Server.Command("push Events {\"events\":[{\"eventType\":1,\"sParam0\":\"Ola\",\"sParam1\":\"crate_wood\"}]}");
			Player.RunSeconds(1f);
			Assert.Equal(league, Rows());
			Tap("PlayersTab");
			Assert.Equal(league, Rows());
			Assert.False(Pinned.activeSelf);

			// Rank progression: the ranks of the static model, best last; the list snaps to the user's rank (11).
			Tap("LeagueTab");
			Tap("ProgressionSubTab");
			List<RankProgressionEntry> Ranks() => Object.FindObjectsOfType<RankProgressionEntry>().Where(e => e.name == "entry(Clone)" && e.gameObject.activeInHierarchy)
				.OrderByDescending(e => ((RectTransform)e.transform).anchoredPosition.y).ToList();
			var ranks = Ranks();
			Assert.Equal(new[] { "Rank 10", "Rank 11" }, ranks.Select(e => Text(e, "rankName")));
			Assert.Equal(new[] { "entryBackgroundSprite", "userBackgroundSprite" }, ranks.Select(e => e.transform.Find("entryBackground").GetComponent<UnityEngine.UI.Image>().sprite.name));
			Assert.Contains("Mortar Bot", ranks[0].GetComponentsInChildren<TMP_Text>().Select(t => t.text));
			// The locked card shown for its information shows its energy cost.
			Assert.NotNull(Player.Find("Mortar Bot/tacticCardView/burnTimeIcon"));
			// The league board's next-rank panel opens the progression as well; the close button hides the boards.
			Tap("LeagueSubTab");
			Assert.Empty(Ranks());
			Tap("nextRankPanel");
			Assert.Equal(new[] { "Rank 10", "Rank 11" }, Ranks().Select(e => Text(e, "rankName")));
			// A card's info opens over the boards; once the back key closes it, the boards answer again.
			Assert.True(Player.Tap(Object.FindObjectsOfType<TacticCardInfoDisplay>().First(c => c.name == "Mortar Bot").gameObject));
			Assert.True(Player.RunUntil(() => Player.Find<TacticInfoView>() != null, 2f));
			Input.SetKey(KeyCode.Escape, true);
			Player.RunFrames(1);
			Input.SetKey(KeyCode.Escape, false);
			Tap("LeagueSubTab");
			Assert.Null(Player.Find<TacticInfoView>());
			Tap("LeaderboardPanel(Clone)/closeButton");
			Assert.Null(Player.Find<LeaderboardView>());
			Assert.Equal(ViewType.MainMenu, Zenject.GlobalCompositionRoot.Instance.Container.Resolve<ViewLauncher>().CurrentView);

			// Rank info: the plinth's rank icon hides the menu for the list of ranks; its close button brings the menu back.
			Assert.True(Player.Tap(Player.Find<PlinthRankIcon>().gameObject));
			Assert.DoesNotContain("FIGHT", Player.Texts());
			Assert.Contains(Player.TextsByObject(), t => t.text == "Rank 1" && t.gameObject.GetComponentInParent<RankInfoViewItem>() != null);
			Tap("rankInfoView/closeButton");
			Assert.Contains("FIGHT", Player.Texts());
			Assert.DoesNotContain(Player.TextsByObject(), t => t.text == "Rank 1" && t.gameObject.GetComponentInParent<RankInfoViewItem>() != null);
			Assert.True(!Player.Errors.Any(e => e.Contains("Exception")), string.Join("\n", Player.Errors.Where(e => e.Contains("Exception"))));
		}

		// The own row, when the server's board is too short to hold it, is pinned below the players' boards (region, world)
		// but not below the league's.
		[Fact]
		public void OwnRowOffTheBoardIsPinnedOnPlayerBoardsOnly()
		{
			using var s = new Session();
			s.StartToMenuPastTutorial();
			AddUser(s, "Ann", 30);
			AddUser(s, "Cid", 60);
			s.Server.Config["leaderboardSize"] = 2;
			Tap("userInfoPanel/rankIcon");
			Assert.True(Player.RunUntil(() => Rows().Count == 2, 5f));
			Assert.False(Pinned.activeSelf);
			Tap("PlayersTab");
			Assert.Equal(new[] { ("1", "Cid", false), ("2", "Ann", false) }, Rows());
			Assert.True(Pinned.activeSelf);
			Assert.Equal("You", Text(Pinned.transform, "primaryText"));
			Tap("GlobalSubTab");
			Assert.True(Pinned.activeSelf);
			Tap("LeagueTab");
			Assert.False(Pinned.activeSelf);
		}

		// The players' sub-tabs: the first asks for the user's region, the second for the whole world.
		[Fact]
		public void PlayersSubTabsListRegionThenWorld()
		{
			using var s = new Session();
			s.StartToMenuPastTutorial();
			AddUser(s, "Ann", 30);
			AddUser(s, "Eve", 60, "EU");
			Tap("userInfoPanel/rankIcon");
			Tap("PlayersTab");
			Assert.Equal(new[] { "Ann", "You" }, Rows().Select(r => r.Item2));
			Tap("GlobalSubTab");
			Assert.Equal(new[] { "Eve", "Ann", "You" }, Rows().Select(r => r.Item2));
			Tap("RegionSubTab");
			Assert.Equal(new[] { "Ann", "You" }, Rows().Select(r => r.Item2));
		}
	}
}
