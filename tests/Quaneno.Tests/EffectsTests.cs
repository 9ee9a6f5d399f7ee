using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pellabex.Audio;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Enjin;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using Pellabex.Utils;
using TMPro;
using TMPro.Effects;
using TMPro.Writers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Quaneno.Tests
{
	// Text effects and writers, UI animation and layout helpers, dev tools, on the stand-in player.
	[Collection("Game")]
	public class EffectsTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so Reset runs before every test and again in
		/// Dispose after it.
		/// </summary>
		public EffectsTests() => Player.Reset();

		public void Dispose() => Player.Reset();

		/// <summary>
		/// GetField on the runtime type does not see private fields declared on a base class, so a
		/// caller can pass the declaring type; an unknown name makes GetField return null and the
		/// call throw.
		/// </summary>
		static T Field<T>(object o, string name, Type type = null)
			=> (T)(type ?? o.GetType()).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

		static void SetField(object o, string name, object value, Type type = null)
			=> (type ?? o.GetType()).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);

		/// <summary>
		/// The black colour gives a red channel of 0, so the flash assertions below can tell text
		/// inside the flash band (255) from text outside it (0).
		/// </summary>
		static TextMeshProUGUI Text<T>(string text) where T : Component
		{
			var t = new GameObject("text").AddComponent<TextMeshProUGUI>();
			t.text = text;
			t.color = Color.black;
			t.gameObject.AddComponent<T>();
			return t;
		}

		/// <summary>
		/// Keeps the object it was populated with, so the test can read which item each pooled
		/// instance currently shows.
		/// </summary>
		class Entry : PooledLayoutEntry
		{
			public object data;
			public override void Populate(object data) => this.data = data;
		}

		/// <summary>
		/// Tween reaches these properties by their string names.
		/// </summary>
		class Holder { public float Value { get; set; } public Vector3 Position { get; set; } }

		[Fact]
		public void WritersRevealAndEffectsAnimateCharacters()
		{
			var character = Text<TMP_Writer_Character>("Hi there you");
			var word = Text<TMP_Writer_Word>("Hi there you");
			var limit = Text<TMP_Writer_Limit>("Hi there you");
			var cycler = Text<TMP_Effect_ColorCycler>("Wow");
			var scale = Text<TMP_Effect_Scale>("Scale");
			var flash = Text<GumTimer>("Flashing text");
			flash.gameObject.AddComponent<TMP_Effect_Flash>();
			// Starts with empty text, so the test can check that a flash begun on nothing picks up
			// text assigned later.
			var late = Text<GumTimer>("");
			late.gameObject.AddComponent<TMP_Effect_Flash>();
			var roll = Text<TMP_Effect_ScaleRoll>("Scale");

			Player.RunSeconds(0.1f);
			// The rolling band starts on the first letter at the top of the range: "S" grows about its middle.
			Vector3 rolled = roll.textInfo.meshInfo[0].vertices[1];
			Assert.True(rolled.x < -0.1f && rolled.y > 28.9f, rolled.ToString());
			// A flash that began on empty text flashes the text given later (its mesh rebuilt as the canvas would).
			late.text = "Flashing text";
			late.ForceMeshUpdate();
			// The cycler has rewritten the vertex colours away from the component's own colour.
			Assert.NotEqual(cycler.color, (Color)cycler.textInfo.meshInfo[0].colors32[0]);
			// The flash band has reached the middle of the text, the copy shows its alpha there.
			Color32[] flashColors = flash.textInfo.meshInfo[0].colors32;
			// Each character has four vertices, so character n starts at colors32[n * 4];
			// character 6 is inside the band and character 12 is not yet.
			Assert.Equal(255, flashColors[6 * 4].r);
			Assert.Equal(0, flashColors[12 * 4].r);
			Assert.Equal(255, flash.transform.GetChild(0).GetComponent<TextMeshProUGUI>().textInfo.meshInfo[0].colors32[6 * 4].a);
			Player.RunSeconds(0.1f);
			Assert.Equal(255, late.textInfo.meshInfo[0].colors32[9 * 4].r);
			// At 0.2 s the per-character writer shows a few letters, with a range that allows for
			// frame timing, while the word writer shows exactly "Hi".
			Assert.InRange(character.maxVisibleCharacters, 2, 4);
			Assert.Equal(2, word.maxVisibleCharacters);

			Player.RunSeconds(0.8f);
			// "Hi there you" has 12 characters, so after 1 s both writers have revealed all of it,
			// while the limit writer stays at 2.
			Assert.Equal(12, character.maxVisibleCharacters);
			Assert.Equal(12, word.maxVisibleCharacters);
			Assert.Equal(2, limit.maxVisibleCharacters);
			// Scaled about the letter's middle, above 1 at this time: the top-left corner of "S" moves out from (0, 28.8).
			Vector3 corner = scale.textInfo.meshInfo[0].vertices[1];
			Assert.True(corner.x < -0.1f && corner.y > 28.9f, corner.ToString());
			// A restarted flash replaces its copy.
			flash.GetComponent<TMP_Effect_Flash>().StartFlashProcess();
			Player.RunSeconds(0.1f);
			// One child after the restart means the old copy was removed rather than joined by a
			// second.
			Assert.Equal(1, flash.transform.childCount);
			Assert.Empty(Player.Errors);
		}

		[Fact]
		public void GumTweensLayoutsBubblesAndTimersMoveOverFrames()
		{
			var panel = new GameObject("panel", typeof(RectTransform));
			panel.AddComponent<GumPanel>();
			var pulse = new GameObject("pulse", typeof(RectTransform), typeof(GumTimer));
			pulse.AddComponent<GumPulse>();
			var holder = new Holder();
			var tween = new Tween(holder, "Value", 10f, 5, TweenFunction.Linear);
			tween.Link(new Tween(holder, "Position", new Vector3(5, 0, 0), 2, TweenFunction.Linear));
			TweenSystem.AddTween(tween);

			// The panel starts at scale 0.8 and reaches 1 by 0.7 s.
			Assert.Equal(0.8f, panel.transform.localScale.x, 3);
			Player.RunSeconds(0.35f);
			Assert.True(pulse.transform.localScale.x > 1.05f && pulse.transform.localPosition.y > 1f);
			Player.RunSeconds(0.35f);
			Assert.Equal(1f, panel.transform.localScale.x, 3);
			// Six manual updates bring Value to its target; Position at 2.5, only half of 5, shows
			// that the linked tween did not run alongside the first.
			for (int i = 0; i < 6; i++) TweenSystem.UpdateAll();
			Assert.Equal(10f, holder.Value);
			Assert.Equal(2.5f, holder.Position.x);

			// A timer ring: fill and colour follow the tactic's energy, it pulses while burning, a disabled one turns grey.
			var tactic = new Tactic("t", "t", 5, true, false, 0) { Burning = true, Energy = 150 };
			var timer = UnityEngine.Object.Instantiate(Resources.Load<ColorTimer>("Prefabs/Fight/ColorTimer"));
			// Energy 150 against a maximum of 300 gives the 0.5 fill asserted below.
			timer.SetMaxTime(300);
			timer.Initialise(tactic, 0);
			timer.UpdateAll(false);
			var fill = Field<Image>(timer, "fillGraphic");
			Assert.Equal(0.5f, fill.fillAmount);
			// Comparing as Color32 avoids float rounding between the list colour and the image
			// colour.
			Assert.Equal((Color32)Field<List<Color>>(timer, "colorChangeTargetColors")[3], (Color32)fill.color);
			Player.RunSeconds(0.3f);
			Assert.True(timer.transform.localScale.x > 1.05f);
			timer.SetDisabledStatus(true);
			timer.UpdateAll(false);
			Assert.Equal(Color.gray, fill.color);

			// A tutorial bubble follows its target and closes after its time.
			new GameObject("cam").AddComponent<Camera>().tag = "MainCamera";
			new GameObject("TutorialLayer", typeof(RectTransform)).AddComponent<Canvas>();
			var head = new GameObject("head");
			var bubble = GameObjectUtils.InstantiatePrefab<TrackedMessageBubbleView>("App/UI/TrackedMessageBubbleView", "TrackedMessageBubbleView", GameObject.Find("TutorialLayer").transform);
			bubble.Init("Hello fighter", 1f, head.transform, "FightDefault");
			// The bubble's rect sits two private fields deep.
			RectTransform bubbleRect = Field<RectTransform>(Field<BubbleView>(bubble, "bubbleView"), "bubble");
			Player.RunFrames(1);
			float x = bubbleRect.anchoredPosition.x;
			// Moving the head to x = 1 at depth 5 should push its on-screen position to the right,
			// so the bubble's x must grow.
			head.transform.position = new Vector3(1, 0, 5);
			Player.RunFrames(1);
			Assert.True(bubbleRect.anchoredPosition.x > x);
			Player.RunSeconds(1f);
			// Unity's overloaded == is true for a destroyed object, so this checks that the bubble
			// closed after its 1 s lifetime.
			Assert.True(bubble == null);
			Assert.Empty(Player.Errors);
		}

		[Fact]
		public void PooledLayoutShowsOnlyTheEntriesInViewAndReusesThemOnScroll()
		{
			var scroll = new GameObject("scroll", typeof(RectTransform)).AddComponent<ScrollRect>();
			scroll.viewport = (RectTransform)new GameObject("viewport", typeof(RectTransform)).transform;
			scroll.viewport.SetParent(scroll.transform, false);
			// A 400-high viewport with 100-high entries shows entries at y 0 to -400: five of
			// them, the last on the bottom edge.
			scroll.viewport.sizeDelta = new Vector2(300, 400);
			scroll.content = (RectTransform)new GameObject("content", typeof(RectTransform)).transform;
			scroll.content.SetParent(scroll.viewport, false);
			// The top-left pivot makes each entry's offset grow downward as negative y.
			scroll.content.anchorMin = scroll.content.pivot = new Vector2(0, 1);
			scroll.content.anchorMax = Vector2.one;
			scroll.content.anchoredPosition = Vector2.zero;
			var prefab = new GameObject("entry", typeof(RectTransform));
			var prefabRect = (RectTransform)prefab.transform;
			prefabRect.anchorMin = prefabRect.anchorMax = prefabRect.pivot = new Vector2(0.5f, 1);
			prefab.AddComponent<LayoutElement>().preferredHeight = 100;
			prefab.SetActive(false);
			var layout = scroll.content.gameObject.AddComponent<VerticalPooledLayoutGroup>();
			// Both fields are private on the base layout class, so the declaring type is passed
			// explicitly.
			SetField(layout, "scrollRect", scroll, typeof(HorizontalOrVerticalPooledLayoutGroup));
			SetField(layout, "entryPrefab", prefab.AddComponent<Entry>(), typeof(HorizontalOrVerticalPooledLayoutGroup));

			layout.SetEntryData(Enumerable.Range(0, 50).Cast<object>().ToList());
			Func<string> shown = () => string.Join(",", scroll.content.GetComponentsInChildren<Entry>()
				.OrderBy(e => (int)e.data).Select(e => e.data + "@" + ((RectTransform)e.transform).anchoredPosition.y));
			Assert.Equal("0@0,1@-100,2@-200,3@-300,4@-400", shown());
			// Dragging up 1000 scrolls by ten entries, so the window now starts at item 10.
			Assert.True(Player.Drag(scroll.gameObject, new Vector2(0, 1000)));
			Assert.Equal("10@-1000,11@-1100,12@-1200,13@-1300,14@-1400", shown());
			// Still five children: the pool reused its instances instead of adding new ones.
			Assert.Equal(5, scroll.content.childCount);
		}

		[Fact]
		public void MovePreviewBootsBehindTheCheckAndStepsAMove()
		{
			using var session = new Session();
			var tool = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("MovePreview"));
			tool.GetComponent<DebugManager>();
			var preview = tool.GetComponent<MovePreviewController>();
			BootstrapError? stop = null;
			// Records the error the bootstrap reports, so the test can see where start-up stopped.
			BootstrapManager.OnError += e => stop = e;
			// The tool's start stops at the genuineness check; the test goes on behind it as the config step would.
			Assert.True(Player.RunUntil(() => stop != null, 10f));
			Assert.Equal(BootstrapError.Genuinity, stop);
			// Points the config at the session's server and sets up audio before retrying the
			// bootstrap from the static-model step.
			ConfigManager.SetConfig("aite_port", session.Server.Port);
			AudioManager.Init();
			BootstrapManager.Retry(BootstrapError.StaticModel);
			// Sleeps a millisecond per check so work on other threads gets time; on timeout the
			// message lists the player's errors.
			Assert.True(Player.RunUntil(() => { System.Threading.Thread.Sleep(1); return Field<bool>(preview, "initialized"); }, 20f), string.Join("\n", Player.Errors));

			// The move picked in the tool's panel: a key a frame on the timeline, then stepping it frame by frame.
			MovePreviewConfig.Move = TacticManager.GetMove("punch");
			Player.RunFrames(1);
			// Punch spans 30 frames: one timeline key each, with the indicator starting at frame
			// 1.
			Assert.Equal(30, preview.timelineKeyContainer.transform.childCount);
			Assert.Equal("1/30", preview.frameIndicator.text);
			Transform frames = GameObject.Find("DebugContainer").transform;
			Assert.Equal(1, frames.childCount);
			for (int i = 0; i < 10; i++) Assert.True(Player.Tap("stepButton"));
			// The punch's impact (frame 8) gets a debug frame beside the fighter's.
			Assert.Equal("10/30", preview.frameIndicator.text);
			Assert.Equal(2, frames.childCount);
			// Rewind puts the fighter back at the start; a class's button shows that class's view alone (and rewinds).
			Assert.True(Player.Tap("rewindButton"));
			Assert.True(Player.Tap("gladiatorButton"));
			Assert.Same(preview.gladiator, preview.fighterView);
			Assert.False(preview.fisherman.gameObject.activeSelf);
			// Errors that mention IVfxPooledObject are left out of the check.
			Assert.Empty(Player.Errors.Where(e => !e.Contains("IVfxPooledObject")));
		}

		[Fact]
		public void GuiToolsActOnTheirButtons()
		{
			using var session = new Session();
			var character = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("CharacterTest")).GetComponent<Pellabex.Quaneno.Test.CharacterTest>();
			Player.RunFrames(1);
			// The same Death press must switch both fighters' animators to the Death state.
			Player.PressGUI("Death");
			foreach (var view in new[] { character.fighterView1, character.fighterView2 })
				Assert.True(view.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Death"));

			var vfx = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("VfxTest")).GetComponent<VfxTestController>();
			Player.RunFrames(1);
			// The value is set away from 0 so that the Play button's reset to 0 shows.
			vfx.Threshold = 0.7f;
			Player.PressGUI("Play");
			Assert.Equal(0f, vfx.Threshold);
			Player.RunSeconds(0.6f);
			Assert.True(Field<Animator>(vfx, "animator").GetCurrentAnimatorStateInfo(0).IsName("death"));
		}

		[Fact]
		public void CutscenePreviewStartsOneBootstrap()
		{
			using var session = new Session();
			// Only the preview controller is created; exactly one error after 1 s means exactly
			// one bootstrap ran.
			new GameObject("CutscenePreview").AddComponent<CutscenePreviewController>();
			int errors = 0;
			BootstrapManager.OnError += e => errors++;
			Player.RunSeconds(1f);
			Assert.Equal(1, errors);
		}
	}
}
