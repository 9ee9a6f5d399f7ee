using System.Linq;
using Newtonsoft.Json.Linq;
using Pellabex.Audio;
using Pellabex.DLS;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Net;
using UnityEngine;
using Xunit;
using Zenject;

namespace Quaneno.Tests
{
	// Dojo, decks, tactics, customise and fighter unlock, settings and language, from the open menu.
	[Collection("Game")]
	public class DojoTests
	{
		static JObject Fighter(Session s) => (JObject)s.Server.Users[Global.User.Id]["fighter"];

		static JObject Item(Session s, string list, string id) => (JObject)Fighter(s)[list].FirstOrDefault(t => (string)t["id"] == id);

		static T Resolve<T>() => Player.Find<SceneCompositionRoot>().Container.Resolve<T>();

		// The user gets a tactic's cards on the server and in the client, as a purchase gives them.
		static void GiveTactic(Session s, string id, int level, int xp)
		{
			JObject tactic = Item(s, "tactics", id);
			if (tactic == null) ((JArray)Fighter(s)["tactics"]).Add(tactic = new JObject { ["id"] = id, ["indexes"] = new JArray(-1, -1, -1) });
			tactic["level"] = level;
			tactic["xp"] = xp;
			var client = new FighterTactic();
			client.Init(JsonUtility.FromJson<FighterTacticData>(tactic.ToString()));
			Global.User.Fighter.tactics.RemoveAll(t => t.Id == id);
			Global.User.Fighter.tactics.Add(client);
			Resolve<ClassTacticsWorkingModel>().SyncDataToUser(true);
		}

		static void SetGold(Session s, int gold)
		{
			s.Server.Users[Global.User.Id]["softCurrency"] = gold;
			Global.User.SetSoftCurrency(gold);
		}

		static GameObject Text(string text, string under = "")
			=> Player.TextsByObject().Where(t => t.text == text && Path(t.gameObject.transform).Contains(under)).Select(t => t.gameObject).FirstOrDefault();

		static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

		static Session ToMenu()
		{
			var s = new Session();
			s.StartToMenuPastTutorial();
			return s;
		}

		static void OpenDojo()
		{
			Assert.True(Player.Tap("movesButton/button"));
			Player.RunSeconds(0.5f);
		}

		static void Leave()
		{
			Assert.True(Player.Tap("fightButton/button"));
			Player.RunSeconds(0.5f);
		}

		[Fact]
		public void DojoSwapIsSavedOnLeavingInfoShowsStatsAndUpgradeRaisesTheLevel()
		{
			using var s = ToMenu();
			GiveTactic(s, "mortar_bot", 1, 0);
			GiveTactic(s, "punch", 1, 10);
			OpenDojo();
			Assert.Subset(Player.Texts().ToHashSet(), new[] { "Sackman", "Fisherman", "Rogue", "Punch", "Low Kick", "Mortar Bot" }.ToHashSet());

			// Use the found card in place of Low Kick: saved when the player leaves the dojo.
			Assert.True(Player.Tap("tactic_mortar_bot"));
			Assert.True(Player.Tap("useButton"));
			Assert.True(Player.Tap("tactic_low_kick"));
			Assert.NotNull(Text("Mortar Bot", "TacticSlot1"));
			Assert.Equal(-1, (int)Item(s, "tactics", "mortar_bot")["indexes"][0]);
			Leave();
			Assert.Equal(1, (int)Item(s, "tactics", "mortar_bot")["indexes"][0]);
			Assert.Equal(-1, (int)Item(s, "tactics", "low_kick")["indexes"][0]);

			// Info shows the static model's parameters.
			OpenDojo();
			Assert.True(Player.Tap("tactic_punch"));
			Assert.True(Player.Tap("infoButton"));
			Player.RunSeconds(0.5f);
			int energy = TacticManager.GetTacticParameters("punch", 1).EnergyCost;
			Assert.NotNull(Text(energy + LocalisationManager.GetLocale("short_seconds"), "TacticInfoView"));
			Assert.True(Player.Tap("TacticInfoView(Clone)/closeButton"));

			// Ten cards fill level 1: the upgrade goes to the server and the view counts to level 2; its OK returns to the dojo.
			Assert.True(Player.Tap("tactic_punch"));
			Assert.True(Player.Tap("upgradeButton"));
			Assert.True(Player.RunUntil(() => Text("2", "MoveUpgradeView") != null, 10f));
			Assert.Equal(2, (int)Item(s, "tactics", "punch")["level"]);
			Assert.True(Player.RunUntil(() => Player.Tap("MoveUpgradeView(Clone)/okButton"), 10f));
			Assert.True(Player.RunUntil(() => Player.Find<MoveUpgradeView>() == null && Player.Find<DojoView>() != null, 10f));
		}

		[Fact]
		public void LockedClassOnlyShowsWhereToUnlockIt()
		{
			using var s = ToMenu();
			OpenDojo();
			Assert.DoesNotContain("Gladiator", Player.Texts());
			// Its button shows the locked portrait at that sprite's own size, as an open class's button shows its portraits.
			var portraits = Player.Find("DeckSelectionButton_fisherman").GetComponentsInChildren<UnityEngine.UI.Image>(true).Where(i => i.sprite != null)
				.Append(Player.Find("EmptyDeckSelectionButton_3/portrait").GetComponent<UnityEngine.UI.Image>()).ToList();
			Assert.Equal(3, portraits.Count);
			Assert.All(portraits, i => Assert.Equal(new Vector2(i.preferredWidth, i.preferredHeight), i.rectTransform.sizeDelta));
			Assert.True(Player.Tap("EmptyDeckSelectionButton_3"));
			Player.RunSeconds(0.5f);
			Assert.Contains("Fighter locked", Player.Texts());
			// The docks (node index 4) unlock the gladiator: map level 5.
			Assert.Contains("Reach level 5 to unlock this fighter.", Player.Texts());
			Assert.True(Player.Tap("cancelButtonLabelText"));
			Leave();
			Assert.Equal(0, (int)Fighter(s)["classIndex"]);

			// An open class's button switches the deck to it, saved on leaving (after a tactic's info was opened and closed).
			OpenDojo();
			Assert.True(Player.Tap("tactic_punch"));
			Assert.True(Player.Tap("infoButton"));
			Player.RunSeconds(0.2f);
			Assert.True(Player.Tap("TacticInfoView(Clone)/closeButton"));
			Player.RunSeconds(0.2f);
			Assert.True(Player.Tap("DeckSelectionButton_fisherman"));
			Leave();
			Assert.Equal(1, (int)Fighter(s)["classIndex"]);
		}

		[Fact]
		public void UpgradeNeedsTheCardsAndTheGold()
		{
			using var s = ToMenu();
			GiveTactic(s, "punch", 2, 29);
			OpenDojo();
			Assert.True(Player.Tap("tactic_punch"));
			Assert.Null(Player.Find("upgradeButton"));

			// Cards enough, gold short of the 20 the next level costs: the out-of-gold popup, nothing sent.
			GiveTactic(s, "punch", 2, 30);
			SetGold(s, 19);
			Leave();
			OpenDojo();
			Assert.True(Player.Tap("tactic_punch"));
			Assert.True(Player.Tap("upgradeButton"));
			Player.RunSeconds(1f);
			Assert.NotNull(Player.Find<OutOfCurrencyPopupView>());
			Assert.Null(Player.Find<MoveUpgradeView>());
			Assert.Equal(2, (int)Item(s, "tactics", "punch")["level"]);
		}

		[Fact]
		public void CustomiseChangesDyeEmoteAndEquipmentAndSavesThemOnLeaving()
		{
			using var s = ToMenu();
			Item(s, "equipments", "equipment_helmet")["xp"] = 15;
			Global.User.Fighter.GetEquipment("equipment_helmet").SetXp(15);
			((JArray)Fighter(s)["emotes"]).Add(new JObject { ["id"] = "emote_hello", ["index"] = -1 });
			Global.User.Fighter.Emotes.Add(new FighterEmote(StaticModelManager.GetStaticModelObject<SMEmote>("emote_hello"), -1));
			Resolve<CustomiseWorkingModel>().SyncEmotes(true);
			Assert.True(Player.Tap("customiseButton/button"));
			Player.RunSeconds(0.5f);

			Assert.True(Player.Tap("DyeTab"));
			Assert.True(Player.Tap("dyeButtonA"));
			Assert.True(Player.Tap(Text("Blue", "dyesPanel")));
			Assert.NotNull(Text("Blue", "dyeButtonA"));

			// The first emote goes into an empty slot of the fight set.
			Assert.True(Player.Tap("EmoteTab"));
			Assert.True(Player.Tap(Text("Hello", "availableEmotesContainer")));
			Assert.True(Player.Tap("EmoteSlot1"));
			Assert.NotNull(Text("Hello", "EmoteSlot1"));

			Assert.True(Player.Tap("EquipTab"));
			Assert.True(Player.Tap(Text("Helmet", "equipmentItemContainer")));

			// The helmet's info, its upgrade (the info closes under it) and the upgrade's OK: back on customise, the
			// changes above are still saved on leaving.
			Assert.True(Player.Tap(Text("Helmet", "equipmentItemContainer").transform.parent.Find("infoButton").gameObject));
			Player.RunSeconds(0.5f);
			Assert.True(Player.Tap("EquipmentInfoView(Clone)/upgradeButton"));
			Assert.True(Player.RunUntil(() => { Player.Tap("EquipmentUpgradeView(Clone)/okButton"); return Player.Find<EquipmentUpgradeView>() == null; }, 10f));
			Assert.Null(Player.Find<EquipmentInfoView>());
			Assert.Equal(2, (int)Item(s, "equipments", "equipment_helmet")["level"]);

			Leave();
			Assert.Equal("dye_blue", (string)Fighter(s)["dye0Id"]);
			Assert.Equal(1, (int)Item(s, "emotes", "emote_hello")["index"]);
			Assert.Equal(0, (int)Item(s, "equipments", "equipment_helmet")["indexes"][0]);
			Assert.Equal(-1, (int)Item(s, "equipments", "equipment_cap")["indexes"][0]);
		}

		[Fact]
		public void EquipmentUpgradeAndPrestigeGoToTheServer()
		{
			using var s = ToMenu();
			Item(s, "equipments", "equipment_helmet")["xp"] = 15;
			Global.User.Fighter.GetEquipment("equipment_helmet").SetXp(15);
			Assert.True(Player.Tap("customiseButton/button"));
			Player.RunSeconds(0.5f);
			GameObject Helmet(string button) => Text("Helmet", "equipmentItemContainer").transform.parent.Find(button).gameObject;

			Assert.True(Player.Tap(Helmet("upgradeButton")));
			Assert.True(Player.RunUntil(() => Text("2", "EquipmentUpgradeView") != null, 10f));
			Assert.Equal(2, (int)Item(s, "equipments", "equipment_helmet")["level"]);
			// Its OK goes back to the list, which the XP that follows fills again.
			Assert.True(Player.RunUntil(() => { Player.Tap("EquipmentUpgradeView(Clone)/okButton"); return Player.Find<EquipmentUpgradeView>() == null; }, 10f));
			Player.RunSeconds(2f);

			// Level 3 is the first prestige level: it asks first.
			Assert.True(Player.Tap(Helmet("prestigeButton")));
			Player.RunSeconds(0.5f);
			Assert.Contains(LocalisationManager.GetFormattedLocale("prestige_popup_title", "Helmet"), Player.Texts());
			Assert.True(Player.Tap("acceptButtonLabelText"));
			Assert.True(Player.RunUntil(() => (int)Item(s, "equipments", "equipment_helmet")["level"] == 3, 10f));
			Assert.Equal(1000 - 50, (int)s.Server.Users[Global.User.Id]["softCurrency"]);
		}

		[Fact]
		public void EquipmentUpgradeWithTooLittleGoldIsRefused()
		{
			using var s = ToMenu();
			// Level 2 to 3 (the first prestige level) costs 50 gold; the player has the cards and 49 gold.
			Item(s, "equipments", "equipment_helmet")["level"] = 2;
			Item(s, "equipments", "equipment_helmet")["xp"] = 15;
			Global.User.Fighter.GetEquipment("equipment_helmet").IncLevel();
			Global.User.Fighter.GetEquipment("equipment_helmet").SetXp(15);
			SetGold(s, 49);
			Assert.True(Player.Tap("customiseButton/button"));
			Player.RunSeconds(0.5f);
			Assert.True(Player.Tap(Text("Helmet", "equipmentItemContainer").transform.parent.Find("prestigeButton").gameObject));
			Player.RunSeconds(1f);
			Assert.NotNull(Player.Find<OutOfCurrencyPopupView>());
			Assert.Null(Player.Find<EquipmentUpgradeView>());
			Assert.Equal(2, (int)Item(s, "equipments", "equipment_helmet")["level"]);
		}

		[Fact]
		public void UnlockedFighterIsRevealedWithItsTactics()
		{
			using var s = ToMenu();
			// The gladiator joins the user's classes, as completing its map node does.
			JObject f = Fighter(s);
			((JArray)f["classIds"]).Add("gladiator");
			((JArray)f["dye0Ids"]).Add("dye_red");
			((JArray)f["dye1Ids"]).Add("dye_blue");
			foreach (var item in f["tactics"].Concat(f["equipments"])) ((JArray)item["indexes"]).Add(-1);
			Global.User.Fighter.Init(JsonUtility.FromJson<FighterData>(f.ToString()), Global.User.Name);

			DLSManager.CallAction("MenuButtons.ShowFighterUnlockView", new object[] { "gladiator" }, null);
			Assert.True(Player.RunUntil(() => Player.Texts().Contains("Gladiator"), 10f));
			Assert.Contains("Mortar Bot", Player.Texts());
		}

		[Fact]
		public void SettingsKeepVolumesOpenLinksAndSwitchingLanguageRelabelsTexts()
		{
			using var s = ToMenu();
			static void Tap(string path) { Assert.True(Player.Tap(path), path); Player.RunSeconds(0.5f); }
			static void Back() { Input.SetKey(KeyCode.Escape, true); Player.RunFrames(1); Input.SetKey(KeyCode.Escape, false); Player.RunSeconds(0.5f); }
			Tap("settingsButton");
			// A drag from the music slider's middle a quarter of its 100-wide fill area to the left, a tap on the sound slider's middle.
			Assert.True(Player.Drag(Player.Find("musicSlider"), new Vector2(-25, 0)));
			Player.Tap(Player.Find("sfxSlider"));
			AudioManager.Init();
			Assert.Equal(0.25f, AudioManager.GetAudioChannelVolume(AudioChannelType.Background1));
			Assert.Equal(0.5f, AudioManager.GetAudioChannelVolume(AudioChannelType.Effects));

			// The stand-in's OpenURL prints the address.
			var printed = new System.IO.StringWriter();
			var console = System.Console.Out;
			System.Console.SetOut(printed);
			try
			{
				Tap("communityButton");
				Tap("discordButton");
				Tap("feedbackButton");
			}
			finally { System.Console.SetOut(console); }
			Assert.Contains("Application.OpenURL: " + LocalisationManager.GetLocale("community_url"), printed.ToString());
			Assert.Contains("Application.OpenURL: " + LocalisationManager.GetLocale("discord_url"), printed.ToString());
			Assert.Contains("Application.OpenURL: mailto:" + LocalisationManager.GetLocale("feedback_email_address"), printed.ToString());

			Tap("switchLanguageButton");
			Tap("esButton");
			Assert.Contains("LUCHAR", Player.Texts());
			Assert.DoesNotContain("FIGHT", Player.Texts());
			Assert.Equal(1, PlayerPrefManager.Language);

			// Settings close after the picker: by their close button, and (the picker left by the back key) by the back key.
			Tap("SettingsView(Clone)/closeButton");
			Assert.Null(Player.Find<SettingsView>());
			Tap("settingsButton");
			Tap("switchLanguageButton");
			Back();
			Assert.Null(Player.Find<SwitchLanguageView>());
			Assert.NotNull(Player.Find<SettingsView>());
			Back();
			Assert.Null(Player.Find<SettingsView>());
		}
	}
}
