using System;
using System.IO;
using System.Runtime.CompilerServices;
using Pellabex.Quaneno;
using UnityEngine;
using Xunit;

namespace Quaneno.Tests
{
	/// <summary>Tests that run the game's static state (player loop, managers) one at a time.</summary>
	[CollectionDefinition("Game", DisableParallelization = true)]
	public class GameCollection { }

	/// <summary>Loads the shipped config, static model and fight model through the game's own managers.</summary>
	public static class GameData
	{
		static bool loaded;

		public static string Root { get; } = RepoRoot();

		static string RepoRoot([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));

		public static void Load()
		{
			if (loaded) return;
			Environment.SetEnvironmentVariable("QUANENO_WEB_ROOT", Path.Combine(Root, "data"));
			bool config = false, model = false, tactics = false;
			ConfigManager.OnInit += () => config = true;
			ConfigManager.Init();
			Assert.True(Player.RunUntil(() => config, 10f), "config loaded");
			StaticModelManager.OnInit += () => model = true;
			StaticModelManager.Init(ConfigManager.GetConfig<int>("static_model_version"));
			Assert.True(Player.RunUntil(() => model, 10f), "static model loaded");
			TacticManager.OnInit += () => tactics = true;
			TacticManager.Init();
			Assert.True(Player.RunUntil(() => tactics, 10f), "fight model loaded");
			loaded = true;
		}
	}
}
