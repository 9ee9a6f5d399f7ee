using System;
using UnityEngine;

// The Unity player's part: create what the first scene held (the App object) and run frames.
// Usage: dotnet run --project example [seconds]   (QUANENO_WEB_ROOT=data maps the game's downloads to data/)
public static class Program
{
	public static void Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0]) : 10f;
		new GameObject("App").AddComponent<Pellabex.Quaneno.App>();
		Player.RunSeconds(seconds);
		Console.WriteLine("--- screen ---");
		foreach (string text in Player.Texts()) Console.WriteLine(text);
	}
}
