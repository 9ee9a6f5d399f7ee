using System;
using UnityEngine;

// The Unity player's part: create what the first scene held (the App object) and run frames.
// Usage: dotnet run --project example [seconds] [name of an object to tap]...
//   (QUANENO_WEB_ROOT=data maps the game's downloads to data/); after each run it prints the screen,
//   then taps the next named object (as a finger would) and runs again.
public static class Program
{
	public static void Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0]) : 10f;
		new GameObject("App").AddComponent<Pellabex.Quaneno.App>();
		for (int i = 1; ; i++)
		{
			Player.RunSeconds(seconds);
			Console.WriteLine("--- screen ---");
			foreach (string text in Player.Texts()) Console.WriteLine(text);
			if (i >= args.Length) break;
			Console.WriteLine("--- tap " + args[i] + ": " + Player.Tap(args[i]) + " ---");
		}
	}
}
