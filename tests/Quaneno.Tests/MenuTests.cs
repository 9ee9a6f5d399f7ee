using System;
using System.Linq;
using Pellabex.Quaneno;
using Pellabex.UI;
using UnityEngine;
using Xunit;

namespace Quaneno.Tests
{
	[Collection("Game")]
	public class MenuTests
	{
		[Fact]
		public void Try()
		{
			using var s = new Session();
			s.StartToMenu();
			Player.RunSeconds(2f);
			Console.WriteLine("=== TEXTS");
			foreach (var t in Player.TextsByObject()) Console.WriteLine($"{t.gameObject.name}: {t.text}");
			Console.WriteLine("=== ERRORS");
			foreach (var e in Player.Errors) Console.WriteLine(e.Split('\n')[0]);
		}
	}
}
