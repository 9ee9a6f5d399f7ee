/*
 * Drives the game's start from a bare App object and checks which bootstrap error popup it stops
 * at. The constructor resets the Player and gives it the repository's resources and a fresh
 * temporary persistent folder. Each test sets QUANENO_WEB_ROOT to a web root before adding the
 * App. Dispose clears that variable and deletes the temporary folder.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Pellabex.Quaneno;
using UnityEngine;
using Xunit;

namespace Quaneno.Tests
{
	// The start through the real classes: App -> BootstrapManager -> ConfigManager -> web stand-in.
	[Collection("Game")]
	public class StartTests : IDisposable
	{
		static readonly string Repo = RepoRoot();
		readonly string temp = Path.Combine(Path.GetTempPath(), "quaneno-start-" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// The caller's source path is this file in tests/Quaneno.Tests, so two levels up gives the
		/// repository root.
		/// </summary>
		static string RepoRoot([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));

		public StartTests()
		{
			Directory.CreateDirectory(temp);
			Player.Reset();
			Player.SetResourcesFolder(Path.Combine(Repo, "src", "Resources"));
			Player.SetPersistentDataPath(Path.Combine(temp, "persistent"));
		}

		public void Dispose()
		{
			Player.Reset();
			Environment.SetEnvironmentVariable("QUANENO_WEB_ROOT", null);
			Directory.Delete(temp, true);
		}

		/// <summary>
		/// True only if a popup appears within five seconds and its texts hold the key, so "config"
		/// checks for "bootstrap_error_config".
		/// </summary>
		static bool StopsAtError(string error)
			=> Player.RunUntil(() => Player.Find<ErrorPopupView>() != null, 5f) && Player.Texts().Contains("bootstrap_error_" + error);

		[Fact]
		public void StartStopsAtGenuinityAndRetryStopsThereAgain()
		{
			Environment.SetEnvironmentVariable("QUANENO_WEB_ROOT", Path.Combine(Repo, "data"));
			new GameObject("App").AddComponent<App>();

			Assert.True(StopsAtError("genuinity"));
			Assert.True(ConfigManager.GetConfig<bool>("check_genuinity"));

			// Retry closes the popup, loads the config again and stops at a new popup.
			ErrorPopupView first = Player.Find<ErrorPopupView>();
			Assert.True(Player.Tap("acceptButtonLabelText"));
			// A destroyed Unity object compares equal to null, so this waits until the first popup
			// is gone and a new one is shown.
			Assert.True(Player.RunUntil(() => first == null && Player.Find<ErrorPopupView>() != null, 5f));
			Assert.Contains("bootstrap_error_genuinity", Player.Texts());
		}

		[Theory]
		[InlineData(null)]
		[InlineData("{\"items\":{\"check_genuinity\":false}}")]
		[InlineData("{\"structure\":{\"check_genuinity\":\"bool\"},\"items\":{\"check_genui")]
		public void MissingOrMalformedConfigGivesConfigError(string config)
		{
			string web = Path.Combine(temp, "web");
			// With null no file is written, so the config is missing; the other cases give a
			// config without its structure and a truncated one.
			if (config != null)
			{
				string file = Path.Combine(web, "s3.amazonaws.com", "aitedev", "config", "config1.dat");
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllText(file, config);
			}
			// Created in every case, so the web root exists even when it holds no config.
			Directory.CreateDirectory(web);
			Environment.SetEnvironmentVariable("QUANENO_WEB_ROOT", web);
			new GameObject("App").AddComponent<App>();

			Assert.True(StopsAtError("config"));
			// Retry loads the config again and stops at a new popup.
			ErrorPopupView first = Player.Find<ErrorPopupView>();
			Assert.True(Player.Tap("acceptButtonLabelText"));
			Assert.True(Player.RunUntil(() => first == null && Player.Find<ErrorPopupView>() != null, 5f));
			Assert.Contains("bootstrap_error_config", Player.Texts());
		}
	}
}
