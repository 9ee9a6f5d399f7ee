using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Quaneno.Tests
{
	// PvP (J17) and the fight-time pushes (J4): the game's user against a second user, a small protocol client that
	// matchmakes, joins the fight server and sends its deck's tactics through the server's FightUpdate ticks.
	[Collection("Game")]
	public class PvpTests
	{
		readonly ITestOutputHelper output;
		public PvpTests(ITestOutputHelper output) { this.output = output; }

		/// <summary>One connection speaking the client's protocol (JSON objects ended by a NUL byte).</summary>
		sealed class Connection : IDisposable
		{
			readonly TcpClient tcp;
			public readonly List<JObject> Received = new List<JObject>();

			public Connection(int port)
			{
				tcp = new TcpClient("127.0.0.1", port);
				new Thread(() => {
					var pending = new List<byte>();
					var buffer = new byte[4096];
					int n;
					try {
						while ((n = tcp.GetStream().Read(buffer, 0, buffer.Length)) > 0)
							for (int i = 0; i < n; i++)
								if (buffer[i] != 0) pending.Add(buffer[i]);
								else { var m = JObject.Parse(Encoding.UTF8.GetString(pending.ToArray())); pending.Clear(); lock (Received) Received.Add(m); }
					} catch (Exception) { }
				}) { IsBackground = true }.Start();
			}

			public void Send(ClientCommand command, JObject data = null)
			{
				data = data ?? new JObject();
				data["cmd"] = (int)command;
				byte[] bytes = Encoding.UTF8.GetBytes(data.ToString(Newtonsoft.Json.Formatting.None) + "\0");
				lock (tcp) tcp.GetStream().Write(bytes, 0, bytes.Length);
			}

			public JObject Wait(ServerCommand reply, int seconds = 10)
			{
				for (int t = 0; t < seconds * 100; t++, Thread.Sleep(10))
					lock (Received) { var m = Received.FirstOrDefault(x => (int)x["cmd"] == (int)reply); if (m != null) return m; }
				throw new TimeoutException(reply.ToString());
			}

			public void Dispose() => tcp.Close();
		}

		/// <summary>The second user: logs in, matchmakes, and once paired fights by sending its deck's tactics in turn.</summary>
		sealed class Rival : IDisposable
		{
			public readonly Connection Game;
			public Connection Fight;
			public readonly JObject User;
			Thread fighter;
			volatile bool stop;

			public Rival(int port, string name)
			{
				Game = new Connection(port);
				Game.Send(ClientCommand.GameFirstInit);
				User = (JObject)Game.Wait(ServerCommand.GameInit)["user"];
				Game.Send(ClientCommand.SetUserName, new JObject { ["name"] = name });
				Game.Send(ClientCommand.StartMatchmaking);
			}

			/// <summary>Waits for MatchFound, joins the fight server with its token and readies; then tactics until stopped.</summary>
			public void Join()
			{
				JObject match = Game.Wait(ServerCommand.MatchFound, 20);
				Fight = new Connection((int)match["port"]);
				Fight.Send(ClientCommand.FightInit, new JObject { ["id"] = User["id"], ["uid"] = User["uid"], ["token"] = match["token"] });
				Fight.Wait(ServerCommand.FightReady, 20);
				Fight.Send(ClientCommand.FightReady);
				Fight.Wait(ServerCommand.FightStart, 30);
				int c = (int)User["fighter"]["classIndex"];
				string[] deck = User["fighter"]["tactics"].Where(t => (int)t["indexes"][c] >= 0).Select(t => (string)t["id"]).ToArray();
				// A tactic every second tick the server sends.
				fighter = new Thread(() => {
					for (int i = 0; !stop; Thread.Sleep(1)) {
						int ticks;
						lock (Fight.Received) ticks = Fight.Received.Count(m => (int)m["cmd"] == (int)ServerCommand.FightUpdate);
						if (ticks >= 2 * i) Fight.Send(ClientCommand.FightTactic, new JObject { ["id"] = deck[i++ % deck.Length] });
					}
				}) { IsBackground = true };
				fighter.Start();
			}

			public void Dispose()
			{
				stop = true;
				Fight?.Dispose();
				Game.Dispose();
			}
		}

		static void StartToMenuPastTutorial(Session s)
		{
			s.StartToLogin();
			Global.mapNodeIndex = Global.TutorialChapterCount;
			Assert.True(Player.RunUntil(() => Player.Find<MainMenuView>() != null, 20f), string.Join("\n", Player.Errors));
			Player.RunSeconds(1f);
		}

		[Fact]
		public void TwoUsersMatchmakeAndFightToTheResultTheServerReports()
		{
			using var s = new Session();
			StartToMenuPastTutorial(s);
			s.Server.FightTickInterval = 10;
			using var bea = new Rival(s.Server.Port, "Bea");
			Player.Find<MainMenuView>().OnMultiplayerClick();
			var join = new Thread(bea.Join);
			join.Start();
			var start = DateTime.Now;
			Assert.True(Player.RunUntil(() => App.fightController != null, 20f), string.Join("\n", Player.Errors));
			output.WriteLine("fight launched " + (DateTime.Now - start));
			var fight = App.fightController.fight;
			var last = DateTime.Now;
			bool done = Player.RunUntil(() => {
				if ((DateTime.Now - last).TotalSeconds > 1 && App.fightController != null) { last = DateTime.Now; output.WriteLine((DateTime.Now - start) + " " + fight.State + " r" + fight.Round + " t" + fight.CurrentTime + " hp " + fight.Teams[0].Fighters[0].HealthPoints + "/" + fight.Teams[1].Fighters[0].HealthPoints); }
				return Player.Find<FightResultView>() != null || (DateTime.Now - start).TotalSeconds > 75; }, 100000f);
			Assert.True(Player.Find<FightResultView>() != null, string.Join("\n", Player.Errors));
			output.WriteLine("result " + (DateTime.Now - start));
			output.WriteLine(string.Join(" | ", Player.Texts()));
		}
	}
}
