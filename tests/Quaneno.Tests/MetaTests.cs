using System.Linq;
using Newtonsoft.Json.Linq;
using Pellabex.DLS;
using Pellabex.Quaneno;
using UnityEngine;
using Xunit;

namespace Quaneno.Tests
{
	// J14 inbox and news feed, J16 campaign map.
	[Collection("Game")]
	public class MetaTests
	{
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
			feed[0]["dLSCall"] = "{\"action\":\"Test.News\"}";
			var second = (JObject)feed[0].DeepClone();
			second["id"] = "second";
			second["order"] = 1;
			second["content"] = "Second news";
			feed.Add(second);
			Assert.True(Player.RunUntil(() => Player.Find<UserInboxPopupView>() != null, 20f));
			Assert.Contains("msg_content", Player.Texts());
			Assert.Empty(user["_messages"]);
			Assert.True(Player.Tap(Player.Find<UserInboxPopupView>().transform.Find("button").gameObject));
			Player.RunFrames(2);
			Assert.Null(Player.Find<UserInboxPopupView>());

			string called = null;
			DLSManager.RegisterAction("Test.News", () => called = "news");
			Assert.True(Player.Tap("newsFeedButton"));
			Player.RunSeconds(1);
			Assert.Contains("Welcome to the arena.", Player.Texts());
			Assert.True(Player.Tap(Player.Find<NewsItemViewLarge>().transform.Find("actionButton").gameObject));
			Assert.Equal("news", called);
			DLSManager.Unregister("Test.News");
			// A small entry tapped shows its item large.
			Assert.True(Player.Tap(UnityEngine.Object.FindObjectsOfType<NewsItemViewSmall>().First(v => v.NewsItem.Id == "second").gameObject));
			Assert.Contains("Second news", Player.Texts());
		}

		[Fact]
		public void MapShowsNodesByStatusAndEntersTheCurrentNode()
		{
			using var s = new Session();
			s.StartToMenuPastTutorial();
			Player.RunSeconds(1);
			Assert.True(Player.Tap("mapButton/button"));
			Player.RunSeconds(1);
			Assert.Equal("selectedSprite", Player.Find("MapNode4").GetComponent<MapNodeView>().icon.sprite.name);
			Assert.Equal("closedSprite", Player.Find("MapNode5").GetComponent<MapNodeView>().icon.sprite.name);
			Assert.Contains("10", Player.Texts());
			// The current node's info box opens by itself; its play button enters the node and launches the fight.
			Assert.Equal("The Docks", InfoTitle);
			Assert.True(Player.Tap("info/playButton"));
			Assert.True(Player.RunUntil(() => Global.tryingNode, 5f));
			Assert.Equal(4, Global.mapLastNodeIndex);
			Assert.Equal(4, (int)s.Server.Users[Global.User.Id]["_mapNode"]["index"]);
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
			Player.Tap("MapNode5/mapNodeClicker");
			Player.Tap("MapNode6/mapNodeClicker");
			Player.RunSeconds(1);
			Assert.Equal("The Docks", InfoTitle);
			Assert.Null(s.Server.Users[Global.User.Id]["_mapNode"]);
		}
	}
}
