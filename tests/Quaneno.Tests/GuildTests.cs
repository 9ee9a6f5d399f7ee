/*
 * Drives the game's UI through Player against the local server of a Session, while a second user,
 * Other, works on its own protocol connection. Between them they create guilds, search, join,
 * chat, donate tactic XP, kick, transfer and leave. Each test reads the screen through
 * Player.Texts and checks the server's state directly in s.Server.Users. Every test calls
 * StartToMenu before Other connects to s.Server.Port, and Bea's guild is created before the guild
 * screen opens, so its first listing includes it. Run advances one second and Until waits up to 5
 * for all the given texts.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Quaneno.Tests
{
	// Leaderboards, rank and guilds: the game's user against a second user on the same server.
	[Collection("Game")]
	public class GuildTests
	{
		/// <summary>A second user on the server, speaking the client's protocol (JSON objects ended by a NUL byte).</summary>
		sealed class Other : IDisposable
		{
			readonly ProtocolClient client;
			/// <summary>
			/// Id is the server's user id taken from the GameInit reply; the tests use it to index
			/// s.Server.Users.
			/// </summary>
			public readonly int Id;

			public Other(int port, string name)
			{
				client = new ProtocolClient(port);
				// GameFirstInit creates the user and its reply carries user.id. The name is set
				// afterwards and must be acknowledged before the constructor returns.
				Id = (int)Send(ClientCommand.GameFirstInit, new JObject(), ServerCommand.GameInit)["user"]["id"];
				Send(ClientCommand.SetUserName, new JObject { ["name"] = name }, ServerCommand.Ack);
			}

			/// <summary>Sends a command and waits for the next message of the reply command.</summary>
			public JObject Send(ClientCommand command, JObject data, ServerCommand reply)
			{
				int from;
				// The count of received messages is taken before sending. The wait then looks only
				// at messages from that point on, skipping earlier replies of the same command and
				// still catching a reply that arrives before Wait starts.
				lock (client.Received) from = client.Received.Count;
				client.Send(command, data);
				return client.Wait(reply, null, 5, from);
			}

			/// <summary>
			/// Wait gets no start index here, unlike in Send.
			/// </summary>
			public JObject Wait(ServerCommand reply) => client.Wait(reply, null, 5);

			/// <summary>
			/// The description "We fight" is what the UI tests wait for on the guild page. Guilds
			/// are open unless told otherwise, with minimumRank 11.
			/// </summary>
			public JObject CreateGuild(string name, bool open = true) => Send(ClientCommand.CreateGuild, new JObject { ["name"] = name, ["description"] = "We fight",
				["open"] = open, ["minimumRank"] = 11, ["badgeBackground"] = 1, ["badgeForeground"] = 1, ["badgeBackgroundDye0"] = 1, ["badgeBackgroundDye1"] = 0,
				["badgeForegroundDye"] = 1 }, ServerCommand.CreateGuild);

			public void Dispose() => client.Dispose();
		}

		static T Find<T>() where T : UnityEngine.Object => Player.Find<T>();

		static void Run() => Player.RunSeconds(1f);

		/// <summary>
		/// Shows is true only when every text is on screen, and true for an empty list, since All
		/// holds on no items.
		/// </summary>
		static bool Shows(params string[] texts) => texts.All(Player.Texts().Contains);

		/// <summary>
		/// The texts go into the failure message, so a timeout names what never appeared.
		/// </summary>
		static void Until(params string[] texts) => Assert.True(Player.RunUntil(() => Shows(texts), 5f), string.Join(", ", texts));

		/// <summary>
		/// One second is run before the tap and one after, so the menu is ready and the guild
		/// screen has loaded.
		/// </summary>
		static void OpenGuild()
		{
			Run();
			Assert.True(Player.Tap("guildButton/button"));
			Run();
		}

		/// <summary>
		/// Picks the first GuildUserView whose textName equals name. First throws when no member
		/// shows it.
		/// </summary>
		static GuildUserView Member(string name)
			=> UnityEngine.Object.FindObjectsOfType<GuildUserView>().First(u => u.transform.Find("textName").GetComponent<TextMeshProUGUI>().text == name);

		[Fact]
		public void OtherUsersGuildIsSearchedViewedJoinedChattedDonatedToAndLeft()
		{
			using var s = new Session();
			s.StartToMenu();
			using var bea = new Other(s.Server.Port, "Bea");
			bea.CreateGuild("Dragons");
			OpenGuild();

			// A query that matches nothing must show noResultsGroup and no Dragons entry; then
			// "drag" finds it.
			Player.Type(Player.Find("searchInputField"), "zzz");
			Assert.True(Player.Tap("searchButton"));
			Run();
			Assert.True(Player.Find("noResultsGroup") != null && !Shows("Dragons"));
			Player.Type(Player.Find("searchInputField"), "drag");
			Assert.True(Player.Tap("searchButton"));
			Run();
			// The tap goes to the first listed entry, which is Bea's guild.
			Assert.True(Player.Tap("GuildEntry(Clone)/button"));
			Until("Dragons", "We fight", "Bea", "Leader");
			Assert.True(Player.Tap("joinButton"));
			Run();
			// Membership is checked on the server: both users must hold the same _guildId.
			Assert.Equal((int?)s.Server.Users[bea.Id]["_guildId"], (int?)s.Server.Users[Global.User.Id]["_guildId"]);

			// Chat both ways: the own line goes to Bea, hers arrives on the open chat.
			Player.Type(Player.Find("inputField"), "hello Bea");
			Assert.True(Player.Tap("messageButton"));
			// Only the ending of Bea's received message is checked, as the own line arrives with a
			// prefix.
			Assert.EndsWith("~hello Bea", (string)bea.Wait(ServerCommand.GuildChat)["message"]);
			bea.Send(ClientCommand.GuildChat, new JObject { ["message"] = "hi there" }, ServerCommand.GuildChat);
			Until("hello Bea", "hi there");

			// A tactic request from the panel; Bea donates 3 XP, which arrives when the chat opens again.
			Assert.True(Player.Tap("requestTacticButton"));
			Assert.True(Player.Tap(Find<GuildRequestTacticView>().gameObject));
			Run();
			// The server's record of the user's open request gives the tactic the panel chose.
			string tactic = (string)s.Server.Users[Global.User.Id]["_request"]["tacticId"];
			// Bea's XP for that tactic is set to 5 on the server, so she has enough to donate 3.
			s.Server.Users[bea.Id]["fighter"]["tactics"].First(t => (string)t["id"] == tactic)["xp"] = 5;
			bea.Send(ClientCommand.DonateGuildTactic, new JObject { ["userId"] = Global.User.Id, ["tacticId"] = tactic, ["tacticXp"] = 3 }, ServerCommand.DonateGuildTactic);
			// Going to the fight screen and reopening the guild opens the chat anew, which is when
			// the donation shows up.
			Assert.True(Player.Tap("fightButton/button"));
			OpenGuild();
			Assert.Equal(3, Global.User.Fighter.GetTactic(tactic).XpRelativeToLevel);
			Assert.Contains(Player.Texts(), t => t.StartsWith("Received 3") && t.EndsWith("from Bea"));

			// Bea asks for the same tactic; two taps on Donate on her request give her 2 of the user's 3 XP.
			bea.Send(ClientCommand.RequestGuildTactic, new JObject { ["id"] = tactic }, ServerCommand.Ack);
			Assert.True(Player.Tap("fightButton/button"));
			OpenGuild();
			var donate = UnityEngine.Object.FindObjectsOfType<GuildChatTacticRequestView>()
				.First(r => r.transform.Find("textName").GetComponent<TextMeshProUGUI>().text == "Bea").transform.Find("donateButton").gameObject;
			int requested = (int)s.Server.Users[bea.Id]["_request"]["xp"];
			// Each tap donates 1 XP: the user's 3 drop to 1 and Bea's request drops by 2.
			Assert.True(Player.Tap(donate) && Player.Tap(donate));
			Run();
			Assert.Equal(requested - 2, (int)s.Server.Users[bea.Id]["_request"]["xp"]);
			Assert.Equal(1, Global.User.Fighter.GetTactic(tactic).XpRelativeToLevel);

			Assert.True(Player.Tap("guildInfoButton"));
			Run();
			Assert.True(Player.Tap("leaveButton"));
			// The leave must be confirmed in the popup before the server clears _guildId.
			Assert.True(Player.Tap("acceptButtonLabelText"));
			Run();
			Assert.Null(s.Server.Users[Global.User.Id]["_guildId"]);
			Assert.NotNull(Find<GuildExplorerView>());
		}

		[Fact]
		public void OwnerCreatesGuildWithBadgeThenKicksAndTransfers()
		{
			using var s = new Session();
			s.StartToMenu();
			using var bea = new Other(s.Server.Port, "Bea");
			OpenGuild();
			Assert.True(Player.Tap("CreateTab"));
			Assert.True(Player.Tap("editBadgeButton"));
			// One tap on each next button shows "Shield 2" and "Red". On the server this gives
			// badgeBackground 1 and badgeForegroundDye 1, with the other badge fields 0.
			Assert.True(Player.Tap("nextBackgroundButton"));
			Assert.True(Player.Tap("nextForegroundColorButton"));
			Assert.True(Shows("Shield 2", "Red"));
			Assert.True(Player.Tap("doneButton"));
			Player.Type(Player.Find("nameInputField"), "Lions");
			Player.Type(Player.Find("descriptionInputField"), "Only the brave");
			Assert.True(Player.Tap("createButton"));
			Until("Lions");
			int id = (int)s.Server.Users[Global.User.Id]["_guildId"];
			// Guild asks the server through Bea on each call, so every check sees current data.
			JObject Guild() => bea.Send(ClientCommand.GetGuild, new JObject { ["id"] = id }, ServerCommand.GetGuild);
			Assert.Equal(new[] { 1, 0, 0, 0, 1 }, new[] { "badgeBackground", "badgeForeground", "badgeBackgroundDye0", "badgeBackgroundDye1", "badgeForegroundDye" }.Select(k => (int)Guild()["guild"][k]));
			// The user's soft currency must be 0 after the guild is created.
			Assert.Equal(0, Global.User.SoftCurrency);

			// Bea joins over the protocol, and the info panel opened next lists her with a kick
			// button.
			bea.Send(ClientCommand.JoinGuild, new JObject { ["id"] = id }, ServerCommand.JoinGuild);
			Assert.True(Player.Tap("guildInfoButton"));
			Run();
			Assert.True(Player.Tap(Member("Bea").transform.Find("kickButton").gameObject));
			Run();
			Assert.False(Shows("Bea"));
			// After the kick the server's user list holds only the owner.
			Assert.Single(Guild()["users"]);

			bea.Send(ClientCommand.JoinGuild, new JObject { ["id"] = id }, ServerCommand.JoinGuild);
			// The panel is closed and opened again so that Bea, who has joined a second time, is
			// listed.
			Assert.True(Player.Tap("guild/closeButton"));
			Assert.True(Player.Tap("guildInfoButton"));
			Run();
			Assert.True(Player.Tap(Member("Bea").transform.Find("transferButton").gameObject));
			Assert.True(Player.Tap("acceptButtonLabelText"));
			// The role change is checked on the server, with a limit of 10 for the wait.
			Assert.True(Player.RunUntil(() => (string)s.Server.Users[bea.Id]["_guildRole"] == "OWNER", 10f));
			Until("Lions", "Bea", "Leader");
			// The former owner stays in the same guild after the transfer.
			Assert.Equal(id, (int)s.Server.Users[Global.User.Id]["_guildId"]);
			Run();
			// Once in a guild the user sees the Chat tab and no Create tab.
			Assert.True(Player.Find("ChatTab") != null && Player.Find("CreateTab") == null);
		}

		[Fact]
		public void CreateStaysOffUntilNameAndDescriptionHaveThreeLetters()
		{
			using var s = new Session();
			s.StartToMenu();
			OpenGuild();
			Player.Tap("CreateTab");
			var button = Player.Find("createButton").GetComponent<Button>();
			Player.Type(Player.Find("descriptionInputField"), "Only the brave");
			// A description alone leaves Create disabled, and a two-letter name still does; "abc"
			// enables it.
			Assert.False(button.interactable);
			Player.Type(Player.Find("nameInputField"), "ab");
			Assert.False(button.interactable);
			Player.Type(Player.Find("nameInputField"), "abc");
			Assert.True(button.interactable);
			// A guild switched to closed is open again when the Create tab is opened anew.
			Player.Tap("switchOpenButton0");
			Assert.Contains("Closed", Player.Texts());
			Player.Tap("GuildsTab");
			Run();
			Player.Tap("CreateTab");
			Assert.DoesNotContain("Closed", Player.Texts());
		}

		[Fact]
		public void JoinRefusedByTheServerShowsTheErrorAndResyncs()
		{
			using var s = new Session();
			s.StartToMenu();
			using var bea = new Other(s.Server.Port, "Bea");
			bea.CreateGuild("Dragons");
			OpenGuild();
			Assert.True(Player.Tap("GuildEntry(Clone)/button"));
			Until("Dragons", "We fight");
			// Bea leaves before the tap on Join, so the guild is gone when the join reaches the server.
			bea.Send(ClientCommand.LeaveGuild, new JObject(), ServerCommand.Ack);
			Assert.True(Player.Tap("joinButton"));
			// The join fails because the guild no longer exists, which brings up the error popup.
			Assert.True(Player.RunUntil(() => Find<ErrorPopupView>() != null, 5f));
			Assert.True(Player.Tap("acceptButtonLabelText"));
			Run();
			Assert.Null(s.Server.Users[Global.User.Id]["_guildId"]);
			// After the error is accepted the user has no guild and the explorer lists no entries,
			// as the only guild is gone.
			Assert.True(Find<GuildExplorerView>() != null && Player.Find("GuildEntry(Clone)") == null);
		}
	}
}
