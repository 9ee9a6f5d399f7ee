using System;
using System.Linq;
using Pellabex.Quaneno;
using Pellabex.UI;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Zenject;

namespace Quaneno.Tests
{
	[Collection("Game")]
	public class FightTests
	{
		readonly ITestOutputHelper output;
		public FightTests(ITestOutputHelper output) { this.output = output; }

		[Fact]
		public void Try()
		{
			var log = new System.IO.StringWriter();
			Console.SetOut(log);
			using var s = new Session();
			try { s.StartToMenu(); } catch (Exception e) { output.WriteLine("LOGIN FAILED " + e.Message.Length); var sw = System.Diagnostics.Stopwatch.StartNew(); while (App.Instance.activeView != ViewType.MainMenu && sw.ElapsedMilliseconds < 5000) { Player.RunFrames(1); System.Threading.Thread.Sleep(1); } output.WriteLine("user after " + sw.ElapsedMilliseconds + " " + Global.User.Id); }
			var container = Player.Find<SceneCompositionRoot>().Container;

			Player.RunSeconds(1);
			var dojo = container.Instantiate<Pellabex.Quaneno.Controller.DojoController>();
			typeof(Pellabex.Quaneno.Controller.DojoController).GetMethod("OnTrainingSelected", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(dojo, new object[] { null });
			bool done = Player.RunUntil(() => App.fightController != null, 20f);
			output.WriteLine("done=" + done + " fc=" + (App.fightController != null));
			foreach (var e in Player.Errors.Take(20)) output.WriteLine("ERR " + e);
			for (int i = 0; i < 40; i++) { Player.RunSeconds(10); output.WriteLine(i + ": " + App.fightController?.fight.State + " r" + App.fightController?.fight.Round + " view=" + App.Instance.activeView + " :: " + string.Join(" | ", Player.Texts())); }
			foreach (var e in Player.Errors.Take(20)) output.WriteLine("ERR " + e);
			System.IO.File.WriteAllText("/tmp/fight/log.txt", log.ToString());
		}
	}
}
