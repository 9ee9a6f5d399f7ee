using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Net;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Quaneno.Tests
{
	[Collection("Game")]
	public class LeaderboardTests
	{
		readonly ITestOutputHelper output;
		public LeaderboardTests(ITestOutputHelper output) { this.output = output; }

		/// <summary>Another user on the server, made through the client's protocol (first login, then the name); returns its id.</summary>
		static int AddUser(Session s, string name, int rankPoints)
		{
			using var tcp = new TcpClient("127.0.0.1", s.Server.Port);
			var stream = tcp.GetStream();
			foreach (var m in new[] { new JObject { ["cmd"] = (int)ClientCommand.GameFirstInit }, new JObject { ["cmd"] = (int)ClientCommand.SetUserName, ["name"] = name } })
			{
				var bytes = Encoding.UTF8.GetBytes(m.ToString(Newtonsoft.Json.Formatting.None) + "\0");
				stream.Write(bytes, 0, bytes.Length);
			}
			int id = 0, b;
			var pending = new System.Collections.Generic.List<byte>();
			while ((b = stream.ReadByte()) >= 0)
			{
				if (b != 0) { pending.Add((byte)b); continue; }
				var reply = JObject.Parse(Encoding.UTF8.GetString(pending.ToArray()));
				pending.Clear();
				if ((int)reply["cmd"] == (int)ServerCommand.GameInit) id = (int)reply["user"]["id"];
				if ((int)reply["cmd"] == (int)ServerCommand.Ack) break;
			}
			s.Server.Users[id]["fighter"]["rankPoints"] = rankPoints;
			return id;
		}

		void Dump(string title, int errs)
		{
			output.WriteLine("== " + title);
			output.WriteLine(string.Join("\n", Player.Errors.Skip(errs)));
			var v = Player.Find<LeaderboardView>();
			output.WriteLine("TEXTS: " + string.Join(" | ", Player.TextsByObject().Where(t => v == null || t.gameObject.transform.IsChildOf(v.transform)).Select(t => t.text)));
		}

		[Fact]
		public void Try()
		{
			using var s = new Session();
			s.StartToLogin();
			Global.mapNodeIndex = Global.TutorialChapterCount;
			Assert.True(Player.RunUntil(() => Player.Find<MainMenuView>() != null, 20f), string.Join("\n", Player.Errors));
			Player.RunSeconds(0.5f);
			AddUser(s, "Ann", 30);
			AddUser(s, "Bob", 5);
			AddUser(s, "Cid", 60);
			int errs = Player.Errors.Count;
			Player.Find<UserBarView>().OnLeaderboardClick();
			Player.RunSeconds(1f);
			Dump("league", errs); errs = Player.Errors.Count;
			void Tree(Transform t, string ind) { output.WriteLine(ind + t.name + " [" + string.Join(",", t.GetComponents<Component>().Select(c => c.GetType().Name)) + "] active=" + t.gameObject.activeSelf); foreach (Transform c in t) Tree(c, ind + "  "); }
			var lg = Player.Find<LeaderboardView>().transform.Find("leaderboardEntryContainer").GetComponent<Pellabex.UI.VerticalPooledLayoutGroup>();
			foreach (var n in new[]{"entryMax","entryDim","poolCount","newLowerVisibleIndex","newUpperVisibleIndex"}) output.WriteLine(n + "=" + typeof(Pellabex.UI.HorizontalOrVerticalPooledLayoutGroup).GetField(n, System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(lg));
			var sr = lg.transform.Find("scrollRect").GetComponent<UnityEngine.UI.ScrollRect>();
			output.WriteLine("vp " + sr.viewport.rect + " content " + sr.content.rect + " pos " + sr.content.localPosition + " norm " + sr.normalizedPosition);
			output.WriteLine("tap players " + Player.Tap("PlayersTab"));
			Player.RunSeconds(1f);
			Dump("players", errs); errs = Player.Errors.Count;
			output.WriteLine("tap global " + Player.Tap("GlobalSubTab"));
			Player.RunSeconds(1f);
			Dump("global", errs); errs = Player.Errors.Count;
			output.WriteLine("tap guilds " + Player.Tap("GuildsTab"));
			Player.RunSeconds(1f);
			Dump("guilds", errs); errs = Player.Errors.Count;
			output.WriteLine("tap league " + Player.Tap("LeagueTab"));
			Player.RunSeconds(1f);
			output.WriteLine("tap progression " + Player.Tap("ProgressionSubTab"));
			Player.RunSeconds(1f);
			Dump("progression", errs); errs = Player.Errors.Count;
		}
	}
}
