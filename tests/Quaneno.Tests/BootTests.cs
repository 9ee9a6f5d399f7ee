extern alias server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Pellabex.Audio;
using Pellabex.Commands;
using Pellabex.DLS;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Net;
using UnityEngine;
using Xunit;
using Zenject;
using GameServer = server::Pellabex.GameServer.Server;

namespace Quaneno.Tests
{
	// J2 boot behind the check, J3 login, J4 pushes and reconnect, J23 the network command queue.
	[Collection("Game")]
	public class BootTests
	{
		const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		// The socket works in wall-clock time while frames run as fast as they can: each frame gives it a millisecond.
		static bool Wait(Func<bool> condition, float seconds) => Player.RunUntil(() => { Thread.Sleep(1); return condition(); }, seconds);

		// Statics an earlier session leaves behind that a fresh process would not have (Session resets only events).
		static Session NewSession()
		{
			typeof(NetworkManager).GetProperty("Initialised").SetValue(null, false);
			foreach (var name in new[] { "gameObjectMap", "instances", "leasedObjects" })
				((dynamic)typeof(FightEffectPoolManager).GetField(name, Statics).GetValue(null)).Clear();
			((dynamic)typeof(Evtavan.TaskManager).GetField("tasks", Statics).GetValue(null)).Clear();
			return new Session();
		}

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
			Assert.True(Wait(() => Global.User.Id != 0, 20f), string.Join("\n", Player.Errors));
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
			using var s = NewSession();
			int port = s.Server.Port;
			s.Server.Stop();
			InitType? init = null;
			BootstrapManager.OnComplete += type => init = type;
			var sent = Boot(port);
			Assert.True(Wait(() => Player.Texts().Contains("bootstrap_error_network"), 20f));
			Assert.Null(init);

			var again = Restart(s, port);
			try
			{
				Assert.True(Player.Tap("acceptButtonLabelText"));
				Assert.True(Wait(() => Global.User.Id != 0, 20f), string.Join("\n", Player.Errors));
				Assert.Equal(InitType.Default, init);
				Assert.Equal(ClientCommand.GameFirstInit, sent.First());
				Assert.DoesNotContain("bootstrap_error_network", Player.Texts());
			}
			finally { again.Stop(); }
		}
	}
}
