// The player's host part (stand-in for what the Unity player does around the game): runs frames, finds, taps, drags, types, reads the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public static class Player
	{
		// Errors and exceptions logged since the last Reset (Debug.LogError/LogException, exceptions in messages and coroutines).
		public static IReadOnlyList<string> Errors => Debug.errors;

		public static float FrameTime { get => Time.captureDeltaTime; set => Time.captureDeltaTime = value; }

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++) Frame();
		}

		// A frame takes at least a millisecond of real time, so replies from sockets arrive between frames.
		static void Frame()
		{
			Engine.Frame();
			System.Threading.Thread.Sleep(1);
		}

		public static void RunSeconds(float seconds)
		{
			float end = Time.unscaledTime + seconds - FrameTime * 0.5f;
			while (Time.unscaledTime < end) Frame();
		}

		// Runs frames until the condition holds (checked before each frame) or the time is up; says whether it held.
		public static bool RunUntil(Func<bool> condition, float maxSeconds)
		{
			float end = Time.unscaledTime + maxSeconds;
			while (!condition())
			{
				if (Time.unscaledTime >= end) return false;
				Frame();
			}
			return true;
		}

		// An active object by name, or by path "Parent/Child" (ending there).
		public static GameObject Find(string nameOrPath) => GameObject.Find(nameOrPath);

		public static GameObject[] FindAll(string name)
			=> Engine.gameObjects.Where(g => !g.destroyed && g.activeInHierarchy && g.name == name).ToArray();

		public static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

		// Taps the object as a finger would: pointer down/up, then click on the nearest click handler (Button, Toggle, IPointerClickHandler) up its parents;
		// with none, on a world object's collider: the mouse is pressed over it and a raycast hits it, for the next frame.
		public static bool Tap(GameObject target)
		{
			if (target == null || !target.activeInHierarchy) return false;
			var data = Pointer(target);
			ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
			ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerUpHandler);
			if (ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerClickHandler) != null) return true;
			Collider.tapped = target.GetComponents<Collider>().FirstOrDefault();
			if (Collider.tapped == null) return false;
			Input.mousePosition = data.position;
			Input.SetMouseButton(0, true);
			Input.SetMouseButton(0, false);
			return true;
		}

		public static bool Tap(string nameOrPath) => Tap(Find(nameOrPath));

		// A hold: puts a finger down on the object (pointer down) and, later, lifts it (pointer up); no click.
		public static bool Press(GameObject target)
			=> target != null && target.activeInHierarchy && ExecuteEvents.ExecuteHierarchy(target, Pointer(target), ExecuteEvents.pointerDownHandler) != null;

		public static bool Release(GameObject target)
			=> target != null && ExecuteEvents.ExecuteHierarchy(target, Pointer(target), ExecuteEvents.pointerUpHandler) != null;

		// Presses the immediate-mode GUI button with this label for one frame.
		public static void PressGUI(string label)
		{
			GUI.pressed = label;
			RunFrames(1);
			GUI.pressed = null;
		}

		// Drags over the object by delta (screen pixels) in the given number of steps, one frame a step.
		public static bool Drag(GameObject target, Vector2 delta, int steps = 5)
		{
			if (target == null || !target.activeInHierarchy) return false;
			steps = Math.Max(1, steps);
			var data = Pointer(target);
			data.dragging = true;
			ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
			var handler = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.beginDragHandler) ?? target;
			data.pointerDrag = handler;
			for (int i = 0; i < steps; i++)
			{
				data.delta = delta / steps;
				data.position += data.delta;
				ExecuteEvents.ExecuteHierarchy(handler, data, ExecuteEvents.dragHandler);
				Engine.Frame();
			}
			ExecuteEvents.ExecuteHierarchy(handler, data, ExecuteEvents.endDragHandler);
			data.dragging = false;
			ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerUpHandler);
			return true;
		}

		public static bool Swipe(GameObject target, Vector2 delta) => Drag(target, delta, 3);

		// Types into an InputField or TMP_InputField on (or under) the object and confirms it (onValueChanged, onEndEdit);
		// while the game holds the device keyboard open (TouchScreenKeyboard.Open), on that keyboard, which closes (done).
		public static bool Type(GameObject target, string text)
		{
			var keyboard = TouchScreenKeyboard.last;
			if (keyboard != null && keyboard.active) { keyboard.text = text; keyboard.active = false; keyboard.done = true; return true; }
			if (target == null) return false;
			var tmp = target.GetComponentInChildren<TMPro.TMP_InputField>();
			if (tmp != null) { tmp.Type(text); return true; }
			var field = target.GetComponentInChildren<InputField>();
			if (field != null) { field.Type(text); return true; }
			return false;
		}

		// "Look at the screen": the texts of active Text and TMP_Text components, in hierarchy order.
		public static List<string> Texts() => TextsByObject().Select(t => t.text).ToList();

		public static List<(GameObject gameObject, string text)> TextsByObject()
		{
			var list = new List<(GameObject, string)>();
			foreach (var go in Engine.gameObjects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy || go.transform.parent != null) continue;
				foreach (var g in go.GetComponentsInChildren<Graphic>())
				{
					if (!g.enabled) continue;
					if (g is Text t && !string.IsNullOrEmpty(t.text)) list.Add((g.gameObject, t.text));
					else if (g is TMPro.TMP_Text tmp && !string.IsNullOrEmpty(tmp.text)) list.Add((g.gameObject, tmp.GetParsedText()));
				}
			}
			return list;
		}

		public static void SetPersistentDataPath(string path)
		{
			Application.SetPersistentDataPath(path);
			PlayerPrefs.Reset();
			SystemInfo.Reset();
		}

		public static void SetResourcesFolder(string path)
		{
			Resources.Root = path;
			Resources.Reset();
		}

		// Destroys every live object and resets time, input, logged errors, loaded resources and unsaved PlayerPrefs (for tests).
		public static void Reset()
		{
			Engine.Reset();
			Time.Reset();
			Input.Reset();
			Resources.Reset();
			PlayerPrefs.Reset();
			TouchScreenKeyboard.last = null;
			Debug.errors.Clear();
		}

		// A finger on the object, at its screen point: an overlay canvas's object where it lies, another where the main camera sees it.
		static PointerEventData Pointer(GameObject target)
		{
			var cam = target.GetComponentsInParent<Canvas>().LastOrDefault()?.renderMode == RenderMode.ScreenSpaceOverlay ? null : Camera.main;
			var position = cam != null ? (Vector2)cam.WorldToScreenPoint(target.transform.position) : (Vector2)target.transform.position;
			return new PointerEventData(EventSystem.current)
			{
				button = PointerEventData.InputButton.Left, position = position, pressPosition = position,
				pointerPress = target, rawPointerPress = target, pointerEnter = target, clickCount = 1, eligibleForClick = true,
				clickTime = Time.unscaledTime
			};
		}
	}
}
