/*
 * Exercises DLS rules, written as JSON and run through DLSManager, and reflection actions that
 * set, get or call members named in strings. Each test gets a fresh Session and a reset DLSManager
 * with a "Test.Record" action that appends "a/b/c" to calls, so rule firings can be read back in
 * order. Dispose clears the flags the tests use, unregisters the action, resets again, restores
 * Global.AILevel and disposes the session. Clearing the flags through DLSManager matters because
 * "seen" is persistent and would otherwise carry into later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pellabex.Assets;
using Pellabex.DLS;
using Pellabex.Quaneno;
using Pellabex.Reflection;
using Pellabex.UI;
using UnityEngine;
using Xunit;

namespace Quaneno.Tests
{
	// DLS scripts through DLSManager, ReflectionComponent actions.
	[Collection("Game")]
	public class ScriptingTests : IDisposable
	{
		// A fresh game (engine, statics, temp data); its server stays unused, so the boot meets no server.
		readonly Session session = new Session();
		/// <summary>
		/// AILevel is captured when the test is built, before any action changes it. Dispose
		/// restores it and one test compares against it to show that nothing changed.
		/// </summary>
		readonly int aiLevel = Global.AILevel;
		readonly List<string> calls = new List<string>();

		public ScriptingTests()
		{
			DLSManager.Reset();
			// Missing arguments show up as defaults, for example args ['b'] records "b/0/", since
			// a null string joins as empty.
			DLSManager.RegisterAction<string, int, string>("Test.Record", (a, b, c) => calls.Add(a + "/" + b + "/" + c));
		}

		public void Dispose()
		{
			foreach (string flag in new[] { "Victories", "seen", "plain" }) DLSManager.ClearFlag(flag);
			DLSManager.Unregister("Test.Record");
			DLSManager.Reset();
			Global.AILevel = aiLevel;
			session.Dispose();
		}

		/// <summary>
		/// Wraps the rules in an actions array and turns single quotes into double ones so the JSON
		/// can be written inline; for example "{'event':'E'}" becomes {"actions":[{"event":"E"}]}.
		/// </summary>
		static string Rules(string rules) => "{\"actions\":[" + rules.Replace('\'', '"') + "]}";

		[Fact]
		public void BootInitialisesDlsAndAScriptRunsTutorialMessagesAndTheLoginPanel()
		{
			// Behind the genuineness check (audio started, then the code's Retry): the boot passes the DLS step and stops at the network.
			new GameObject("App").AddComponent<App>();
			Assert.True(Player.RunUntil(() => Player.Texts().Contains("bootstrap_error_genuinity"), 5f));
			Pellabex.Audio.AudioManager.Init();
			UnityEngine.Object.Destroy(Player.Find<ErrorPopupView>().gameObject);
			BootstrapManager.Retry(BootstrapError.StaticModel);
			Assert.True(Player.RunUntil(() => Player.Texts().Contains("Could not reach the server. Check your connection."), 10f));
			// After boot the DLS model is the same object as Global.User.
			Assert.Same(Global.User, DLSManager.Model);

			DLSManager.SetFlag("Victories", 0);
			// The first rule fires on menu entry at most once and only while Victories is below 1.
			// The second fires on a panel close whose id is intro.
			DLSManager.ProcessDLSData(Rules(
				"{'event':'ON_MAIN_MENU_ENTER','conditions':[{'type':'flag','var':'Victories','op':'lt','value':1}],'times':1," +
				"'calls':[{'action':'ViewUtils.ShowMessage','args':['intro','tutorial_intro',false,1]}]}," +
				"{'event':'MESSAGE_PANEL_CLOSE','conditions':[{'type':'event','var':'id','op':'eq','value':'intro'}]," +
				"'calls':[{'action':'ViewUtils.ShowMessage','args':['next','tutorial_next']}]}"));
			DLSManager.DispatchEvent("ON_MAIN_MENU_ENTER");
			Player.RunFrames(2);
			Assert.Contains("tutorial_intro", Player.Texts());
			// The first message closes after its second and its close event opens the next one.
			Player.RunSeconds(3);
			Assert.Contains("tutorial_next", Player.Texts());
			Assert.DoesNotContain("tutorial_intro", Player.Texts());

			// The game's own menu script: a player without a name gets the login panel, once.
			DLSManager.ProcessDLSData(AssetManager.GetUnityAsset<TextAsset>("tutorial_main_menu").text);
			DLSManager.DispatchEvent("ON_USERNAME_NOT_SELECTED");
			DLSManager.DispatchEvent("ON_USERNAME_NOT_SELECTED");
			// Two dispatches must still leave exactly one LoginPanel under PopupLayer.
			Assert.Single(GameObject.Find("PopupLayer").transform.Cast<Transform>(), t => t.name == "LoginPanel(Clone)");
		}

		[Fact]
		public void ConditionsBlockUntilTheyHoldAndFlagsChangeAfterTheRuleRan()
		{
			DLSManager.SetFlag("Victories", 0);
			DLSManager.SetFlag("plain", 1);
			DLSManager.ProcessDLSData(Rules(
				"{'event':'E','conditions':[{'type':'flag','var':'Victories','op':'lt','value':1}," +
				"{'or':[{'type':'model','var':'Name','op':'eq','value':'You'},{'type':'event','var':'id','op':'eq','value':'intro'}]}]," +
				"'set':[{'flag':'seen','value':1,'persistent':true}],'clear':['Victories'],'calls':[{'action':'Test.Record','args':['a',2],'eventArg':'id'}]}," +
				"{'event':'E','conditions':[{'type':'flag','var':'seen','op':'nnull'}],'calls':[{'action':'Test.Record','args':['b']}]}"));

			// Neither dispatch fires anything. The or-group fails for id "other" and for no id,
			// and "seen" is still unset, so the second rule fails too.
			DLSManager.DispatchEvent("E", new Dictionary<string, object> { { "id", "other" } });
			DLSManager.DispatchEvent("E");
			Assert.Empty(calls);
			// The flag set by the first rule is seen by the second only on the next dispatch.
			DLSManager.DispatchEvent("E", new Dictionary<string, object> { { "id", "intro" } });
			// eventArg passes the event's id as the third argument, giving "a/2/intro".
			Assert.Equal(new[] { "a/2/intro" }, calls);
			Assert.Null(DLSManager.GetFlag("Victories"));
			DLSManager.DispatchEvent("E", new Dictionary<string, object> { { "id", "intro" } });
			// Victories is now cleared, so the first rule fails its lt condition and only the
			// second records "b/0/".
			Assert.Equal(new[] { "a/2/intro", "b/0/" }, calls);

			// Reset drops the rules and plain flags; the persistent flag is kept in PlayerPrefs.
			DLSManager.Reset();
			DLSManager.DispatchEvent("E");
			Assert.Equal(2, calls.Count);
			Assert.Null(DLSManager.GetFlag("plain"));
			Assert.Equal(1L, DLSManager.GetFlag("seen"));
			// Persistent flags are written as JSON under the PlayerPrefs key "dls:flags".
			Assert.Contains("\"seen\":1", PlayerPrefs.GetString("dls:flags"));
		}

		[Fact]
		public void TimesDelayUnknownActionsAndBadDataAreHandled()
		{
			DLSManager.ProcessDLSData(Rules(
				"{'event':'E','times':1,'delay':0.5,'calls':[{'action':'Nope'},{'action':'Test.Record','args':['late',3]}]}"));
			DLSManager.DispatchEvent("E");
			// With times 1 the second dispatch schedules nothing, so one "late/3/" appears after
			// the 0.5 delay.
			DLSManager.DispatchEvent("E");
			Assert.Empty(calls);
			Player.RunSeconds(1);
			Assert.Equal(new[] { "late/3/" }, calls);

			// A news item's call runs at once; an empty one and data without rules are reported.
			DLSManager.ProcessDLSCall("{\"action\":\"Test.Record\",\"args\":[\"news\"]}");
			Assert.Equal("news/0/", calls.Last());
			DLSManager.ProcessDLSCall("");
			DLSManager.ProcessDLSData("{}");
			// Two errors are expected: one for the empty call and one for data without rules.
			Assert.Equal(2, Player.Errors.Count(e => e.StartsWith("DLSManager.ProcessDLS")));
		}

		[Fact]
		public void ReflectionComponentSetsAndCallsMembersOnStartAndAfterItsDelay()
		{
			LocalisedText title = new GameObject("Title").AddComponent<LocalisedText>();
			new GameObject("Label").AddComponent<LocalisedText>().tag = "Label";
			ReflectionComponent component = new GameObject("Script").AddComponent<ReflectionComponent>();
			// The static member is reached by full class name and the text "7" becomes the int 7.
			component.actions.Add(new ReflectionAction { type = ReflectionActionType.SetStaticClassMember, className = "Pellabex.Quaneno.Global", memberName = "AILevel", memberValue = "7" });
			component.actions.Add(new ReflectionAction { type = ReflectionActionType.CallGameObjectMonoBehaviourMemberWithName, gameObjectNameOrTag = "Title", className = "LocalisedText", memberName = "SetText", args = new List<string> { "hello" } });
			component.actions.Add(new ReflectionAction { type = ReflectionActionType.CallGameObjectMonoBehaviourMemberWithTag, gameObjectNameOrTag = "Label", className = "LocalisedText", memberName = "SetText", args = new List<string> { "later" }, delay = 0.5f });

			Player.RunFrames(1);
			Assert.Equal(7, Global.AILevel);
			Assert.Equal("hello", title.text);
			// The delayed action has not run after one frame, but it has after a second.
			Assert.DoesNotContain("later", Player.Texts());
			Player.RunSeconds(1);
			Assert.Contains("later", Player.Texts());
		}

		[Fact]
		public void ReflectionActionsKeepTheirPrefConditionsTagsAndStoredTypes()
		{
			// The stored level of 3 is what each condition compares with its own value "3".
			PlayerPrefs.SetInt("level", 3);
			LocalisedText named = new GameObject("Label").AddComponent<LocalisedText>();
			LocalisedText tagged = new GameObject("Other").AddComponent<LocalisedText>();
			tagged.tag = "Label";
			Func<ReflectionActionConditionType, string, string, ReflectionAction> setAi = (condition, key, value) => new ReflectionAction {
				type = ReflectionActionType.SetStaticClassMember, className = "Global", memberName = "AILevel", memberValue = value,
				conditionType = condition, conditionPlayerPrefKey = key, conditionPlayerPrefValue = "3" };

			// 3 against 3 fails LowerThan, a missing key fails Equal, and an action without
			// memberName changes nothing, so AILevel keeps its old value.
			setAi(ReflectionActionConditionType.LowerThan, "level", "11").Do();
			setAi(ReflectionActionConditionType.Equal, "missing", "12").Do();
			new ReflectionAction { type = ReflectionActionType.SetStaticClassMember, className = "Global", memberValue = "13" }.Do();
			Assert.Equal(aiLevel, Global.AILevel);
			// GreaterThanOrEqual holds for 3 against 3, so AILevel becomes 14.
			setAi(ReflectionActionConditionType.GreaterThanOrEqual, "level", "14").Do();
			Assert.Equal(14, Global.AILevel);

			// Set by tag reaches the tagged object, not the one named like the tag.
			new ReflectionAction { type = ReflectionActionType.SetGameObjectMonoBehaviourMemberWithTag, gameObjectNameOrTag = "Label", className = "LocalisedText", memberName = "textCase", memberValue = "Upper" }.Do();
			Assert.Equal(LocalisedText.TextCase.Upper, tagged.textCase);
			Assert.Equal(LocalisedText.TextCase.None, named.textCase);

			// Results are stored under their own PlayerPrefs type; an unknown member stores nothing.
			new ReflectionAction { type = ReflectionActionType.GetStaticClassMember, className = "Global", memberName = "AILevel", storeOnPlayerPrefs = true, storeOnPlayerPrefKey = "ai" }.Do();
			named.locKey = "title_key";
			new ReflectionAction { type = ReflectionActionType.GetGameObjectMonoBehaviourMemberWithName, gameObjectNameOrTag = "Label", className = "LocalisedText", memberName = "locKey", storeOnPlayerPrefs = true, storeOnPlayerPrefKey = "key" }.Do();
			new ReflectionAction { type = ReflectionActionType.CallStaticClassMethod, className = "Global", memberName = "NoSuch", storeOnPlayerPrefs = true, storeOnPlayerPrefKey = "none" }.Do();
			Assert.Equal(14, PlayerPrefs.GetInt("ai", -1));
			Assert.Equal("title_key", PlayerPrefs.GetString("key"));
			Assert.False(PlayerPrefs.HasKey("none"));
		}
	}
}
