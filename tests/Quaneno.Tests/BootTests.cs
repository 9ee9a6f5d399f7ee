extern alias server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Pellabex.Audio;
using Pellabex.Commands;
using Pellabex.DLS;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Net;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenject;
using GameServer = server::Pellabex.GameServer.Server;

namespace Quaneno.Tests
{
	// The boot behind the check, login, pushes and reconnect, and the network command queue.
	[Collection("Game")]
	public class BootTests
	{

		// The socket works in wall-clock time while frames run as fast as they can: each frame gives it a millisecond.
		// Session.StartToLogin up to the bootstrap's Retry behind the check, without waiting for the login.
		static List<ClientCommand> Boot(int port)
		{
			var sent = new List<ClientCommand>();
			new GameObject("App").AddComponent<App>();
			Assert.True(Player.RunUntil(() => Player.Texts().Contains("bootstrap_error_genuinity"), 10f));
			NetworkManager.OnClientSendMessage += (command, data) => sent.Add(command);
			ConfigManager.SetConfig("aite_port", port);
			AudioManager.Init();
			UnityEngine.Object.Destroy(Player.Find<ErrorPopupView>().gameObject);
			BootstrapManager.Retry(BootstrapError.StaticModel);
			return sent;
		}

		static List<ClientCommand> Login(Session s)
		{
			var sent = Boot(s.Server.Port);
			Assert.True(Player.RunUntil(() => Global.User.Id != 0, 20f), string.Join("\n", Player.Errors));
			return sent;
		}

		// The server back on the same port with the users it held.
		static GameServer Restart(Session s, int port)
		{
			var again = new GameServer(IPAddress.Loopback, port);
			again.LoadStaticModel(System.IO.Path.Combine(GameData.Root, "data", "static.quaneno.example", "static_model", "static_model_1.json"));
			foreach (var user in s.Server.Users) again.Users[user.Key] = user.Value;
			again.Start();
			return again;
		}

		[Fact]
		public void RefusedConnectionGivesTheNetworkErrorAndRetryRunsTheChainToLogin()
		{
			using var s = new Session();
			int port = s.Server.Port;
			s.Server.Stop();
			InitType? init = null;
			BootstrapManager.OnComplete += type => init = type;
			var sent = Boot(port);
			Assert.True(Player.RunUntil(() => Player.Texts().Contains("Could not reach the server. Check your connection."), 20f));
			Assert.Null(init);

			var again = Restart(s, port);
			try
			{
				Assert.True(Player.Tap("acceptButtonLabelText"));
				Assert.True(Player.RunUntil(() => Global.User.Id != 0, 20f), string.Join("\n", Player.Errors));
				Assert.Equal(InitType.Default, init);
				Assert.Equal(ClientCommand.GameFirstInit, sent.First());
				Assert.DoesNotContain("Could not reach the server. Check your connection.", Player.Texts());
			}
			finally { again.Stop(); }
		}
		[Fact]
		public void NewDeviceCreatesAnAccountAndASecondStartLogsInAsTheSameUser()
		{
			using var first = new Session();
			Assert.Equal(ClientCommand.GameFirstInit, Login(first).First());
			int id = Global.User.Id;
			string data = Application.persistentDataPath;

			// The second start, on the same device, meets a server that doesn't know the user: the login error's Retry
			// logs in once the server has it.
			using var second = new Session();
			Player.SetPersistentDataPath(data);
			var sent = Boot(second.Server.Port);
			Assert.True(Player.RunUntil(() => Player.Texts().Contains("Could not log in. Try again."), 20f));
			foreach (var user in first.Server.Users) second.Server.Users[user.Key] = user.Value;
			Assert.True(Player.Tap("acceptButtonLabelText"));
			Assert.True(Player.RunUntil(() => Global.User.Id != 0, 20f), string.Join("\n", Player.Errors));
			Assert.Equal(new[] { ClientCommand.GameInit, ClientCommand.GameInit }, sent.Take(2));
			Assert.Equal(id, Global.User.Id);
			Assert.DoesNotContain(ClientCommand.GameFirstInit, sent);
		}

		[Fact]
		public void NewUserEntersANameAndATooShortOneLeavesAcceptDisabled()
		{
			using var s = new Session();
			s.StartToLogin();
			// A user who has played the tutorial's map nodes but not yet chosen a name: the menu's script asks for one.
			Global.mapNodeIndex = Global.TutorialChapterCount;
			Assert.True(Player.RunUntil(() => Player.Find<LoginPanelView>() != null, 10f));
			var accept = Player.Find("acceptButton").GetComponent<Button>();
			Assert.True(Player.Type(Player.Find("userNameInputField"), "Jo"));
			Assert.False(accept.interactable);
			Player.Type(Player.Find("userNameInputField"), "Joe");
			Assert.True(accept.interactable);
			Assert.True(Player.Tap(accept.gameObject));
			Assert.True(Player.RunUntil(() => Player.Find<LoginPanelView>() == null, 10f));
			Assert.Equal("Joe", Global.User.Name);
			Assert.Equal("Joe", (string)s.Server.Users[Global.User.Id]["name"]);
		}

		[Fact]
		public void PushesReachTheirHandlersAndADroppedConnectionLogsInAgain()
		{
			using var s = new Session();
			Login(s);
			int port = s.Server.Port, ping = -1, logins = 0;
			bool called = false, refreshed = false, dropped = false;
			DLSManager.RegisterAction("Boot.Called", () => called = true);
			StaticModelManager.OnRefresh += () => refreshed = true;
			NetworkManager.OnGameClientPing += mean => ping = mean;
			NetworkManager.OnGameClientDisconnect += () => dropped = true;
			NetworkManager.OnGameClientMessage += (command, data) => logins += command == ServerCommand.GameInit ? 1 : 0;

			string script = "{\"actions\":[{\"event\":\"BOOT\",\"calls\":[{\"action\":\"Boot.Called\",\"args\":[]}]}]}";
			s.Server.Command("push DLS " + new Newtonsoft.Json.Linq.JObject { ["data"] = script }.ToString(Newtonsoft.Json.Formatting.None));
			s.Server.Command("push RefreshStaticModel {\"version\":1}");
			s.Server.Command("push ClearUser {\"code\":\"other\"}");
			Assert.True(Player.RunUntil(() => refreshed, 10f));
			DLSManager.DispatchEvent("BOOT", null);
			Assert.True(called);
			Assert.True(PlayerPrefManager.HasUser);

			// Pongs give a mean ping once the history is full.
			Assert.True(Player.RunUntil(() => ping >= 0, 60f));

			logins = 0;
			s.Server.Stop();
			Assert.True(Player.RunUntil(() => dropped, 10f));
			var again = Restart(s, port);
			try
			{
				Assert.True(Player.RunUntil(() => logins == 1, 20f), string.Join("\n", Player.Errors));
				again.Command("push ClearUser {\"code\":\"a83fc890-c818-11e6-9d9d-cec0c932ce01\"}");
				Assert.True(Player.RunUntil(() => !PlayerPrefManager.HasUser, 10f));
			}
			finally { again.Stop(); }
		}

		// Outside a fight, a web view push loads its page and a maintenance push raises the maintenance popup.
		[Fact]
		public void WebViewAndMaintenancePushesInTheMenuShowThePageAndThePopup()
		{
			using var s = new Session();
			s.StartToMenuPastTutorial();
			s.Server.Command("push WebView {\"url\": \"https://www.example.com\"}");
			Assert.True(Player.RunUntil(() => Player.Find<UniWebView>()?.url == "https://www.example.com", 5f));
			s.Server.Command("push Maintenance {}");
			Assert.True(Player.RunUntil(() => Player.Find<MaintenancePopupView>() != null, 5f));
			Assert.Contains(LocalisationManager.GetLocale("maintenance_popup_title"), Player.Texts());
			Assert.Contains(LocalisationManager.GetLocale("maintenance_popup_content"), Player.Texts());
		}

		[Fact]
		public void NetworkCommandsRunOneAtATimeAndFailOnTimeout()
		{
			using var s = new Session();
			var sent = Login(s);
			DiContainer container = Player.Find<SceneCompositionRoot>().Container;
			// The menu's own requests go first.
			Player.RunUntil(() => Player.Find<MainMenuView>() != null, 10f);
			Player.RunSeconds(1f);
			Player.RunUntil(() => !container.Resolve<NetworkCommandQueue>().HasQueuedCommands, 10f);
			sent.Clear();
			var done = new List<string>();
			container.Resolve<GetMessagesNetworkCommand>().Execute(data => done.Add("messages"), error => done.Add("failed"));
			container.Resolve<LoadShopItemsNetworkCommand>().Execute(data => done.Add("shop"), error => done.Add("failed"));
			// The same command again while its first call waits: each call keeps its own callbacks.
			container.Resolve<LoadShopItemsNetworkCommand>().Execute(data => done.Add("shop again"), error => done.Add("failed"));
			Assert.Equal(new[] { ClientCommand.GetMessages }, sent);
			Assert.True(Player.RunUntil(() => done.Count == 3, 10f));
			Assert.Equal(new[] { "messages", "shop", "shop again" }, done);
			Assert.Equal(new[] { ClientCommand.GetMessages, ClientCommand.GetShop, ClientCommand.GetShop }, sent);

			// With the connection gone the request is never answered: it fails after network_timeout.
			bool dropped = false;
			NetworkManager.OnGameClientDisconnect += () => dropped = true;
			s.Server.Stop();
			Assert.True(Player.RunUntil(() => dropped, 10f));
			ConfigManager.SetConfig("network_timeout", 1f);
			ServerError? failed = null;
			container.Resolve<GetMessagesNetworkCommand>().Execute(data => { }, error => failed = error);
			Player.RunSeconds(0.9f);
			Assert.Null(failed);
			Player.RunSeconds(0.2f);
			Assert.Equal(ServerError.Undefined, failed);
			Assert.False(container.Resolve<NetworkCommandQueue>().HasQueuedCommands);
		}
	}
}
