using System.Linq;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno;
using UnityEngine;
using Xunit;

namespace Quaneno.Tests
{
	// Inbox and news feed, campaign map.
	[Collection("Game")]
	public class MetaTests
	{
		/// <summary>
		/// The first TMP text named nodeTitle under the map's info box; First throws if there is
		/// none.
		/// </summary>
		static string InfoTitle => Player.Find<MapUIView>().info.GetComponentsInChildren<TMPro.TMP_Text>().First(t => t.name == "nodeTitle").text;

		[Fact]
		public void InboxShowsAndClearsMessagesAndNewsItemRunsItsCall()
		{
			using var s = new Session();
			s.StartToLogin();
			// A user past the tutorial (all four chapter nodes done): the menu then asks for messages, news and tournament.
			var user = s.Server.Users[Global.User.Id];
			user["mapNodeIndex"] = Global.mapNodeIndex = 4;
			((JArray)user["_messages"]).Add(new JObject { ["titleLocale"] = "msg_title", ["contentLocale"] = "msg_content", ["actionLocale"] = "msg_ok", ["dlsCall"] = "ON_MSG" });
			var feed = (JArray)s.Server.Config["feed"];
			// DeepClone leaves the shipped first item unchanged, and the copy gets its own id,
			// order and content so that it can be tapped by id below.
			var second = (JObject)feed[0].DeepClone();
			second["id"] = "second";
			second["order"] = 1;
			second["content"] = "Second news";
			feed.Add(second);
			Assert.True(Player.RunUntil(() => Player.Find<UserInboxPopupView>() != null, 20f));
			Assert.Contains("msg_content", Player.Texts());
			// Showing the message empties the server's stored list.
			Assert.Empty(user["_messages"]);
			Assert.True(Player.Tap(Player.Find<UserInboxPopupView>().transform.Find("button").gameObject));
			// Two frames let the tapped popup close before its absence is checked.
			Player.RunFrames(2);
			Assert.Null(Player.Find<UserInboxPopupView>());

			Assert.True(Player.Tap("newsFeedButton"));
			Player.RunSeconds(1);
			Assert.Contains("Welcome to the arena.", Player.Texts());
			// A small entry tapped shows its item large.
			Assert.True(Player.Tap(UnityEngine.Object.FindObjectsOfType<NewsItemViewSmall>().First(v => v.NewsItem.Id == "second").gameObject));
			Assert.Contains("Second news", Player.Texts());
			// The shipped item's action does what it says: it closes the feed back to the menu, and logs no error.
			Assert.True(Player.Tap(UnityEngine.Object.FindObjectsOfType<NewsItemViewSmall>().First(v => v.NewsItem.Id == "welcome").gameObject));
			var large = Player.Find<NewsItemViewLarge>();
			Assert.Equal("welcome", large.NewsItem.Id);
			Assert.Contains("Close", large.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text));
			Assert.True(Player.Tap(large.transform.Find("actionButton").gameObject));
			Player.RunSeconds(1);
			Assert.Equal(Pellabex.UI.ViewType.MainMenu, Zenject.GlobalCompositionRoot.Instance.Container.Resolve<Pellabex.UI.ViewLauncher>().CurrentView);
			Assert.Null(Player.Find<NewsFeedView>());
			Assert.NotNull(Player.Find<MainMenuView>());
			Assert.Empty(Player.Errors);
		}

		[Fact]
		public void MapShowsNodesByStatusAndEntersTheCurrentNode()
		{
			using var s = new Session();
			s.StartToMenuPastTutorial();
			Player.RunSeconds(1);
			Assert.True(Player.Tap("mapButton/button"));
			Player.RunSeconds(1);
			// With mapNodeIndex 4, node 4 is the current node and node 5 is still closed.
			Assert.Equal("selectedSprite", Player.Find("MapNode4").GetComponent<MapNodeView>().icon.sprite.name);
			Assert.Equal("closedSprite", Player.Find("MapNode5").GetComponent<MapNodeView>().icon.sprite.name);
			Assert.Contains("10", Player.Texts());
			// The current node's info box opens by itself; its play button enters the node and launches the fight.
			Assert.Equal("The Docks", InfoTitle);
			Assert.True(Player.Tap("info/playButton"));
			Assert.True(Player.RunUntil(() => Global.tryingNode, 5f));
			Assert.Equal(4, Global.mapLastNodeIndex);
			// Entering a node is recorded on the server under _mapNode with that node's index.
			Assert.Equal(4, (int)s.Server.Users[Global.User.Id]["_mapNode"]["index"]);
			// Global is static and shared by the collection's tests, so the flag is cleared for
			// the tests that follow.
			Global.tryingNode = false;
		}

		[Fact]
		public void LockedNodeCannotBeEntered()
		{
			using var s = new Session();
			s.StartToMenuPastTutorial();
			Player.RunSeconds(1);
			Assert.True(Player.Tap("mapButton/button"));
			Player.RunSeconds(1);
			// The taps on locked nodes 5 and 6 are not asserted. What counts is that the info box
			// keeps the current node and the server stores no _mapNode.
			Player.Tap("MapNode5/mapNodeClicker");
			Player.Tap("MapNode6/mapNodeClicker");
			Player.RunSeconds(1);
			Assert.Equal("The Docks", InfoTitle);
			Assert.Null(s.Server.Users[Global.User.Id]["_mapNode"]);
		}
	}
}
