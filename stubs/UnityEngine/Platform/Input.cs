// Stand-in for UnityEngine's Input (touch, mouse and key state set by the host; the loop ages the per-frame flags).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum TouchType { Direct, Indirect, Stylus }
	public enum IMECompositionMode { Auto, On, Off }

	public partial struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
		public TouchType type { get; set; }
		public float pressure { get; set; }
	}

	public static partial class Input
	{
		internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
		internal static readonly bool[] buttons = new bool[3];
		internal static readonly bool[] buttonsDown = new bool[3];
		internal static readonly bool[] buttonsUp = new bool[3];
		internal static readonly List<Touch> touchList = new List<Touch>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; set; }
		public static Vector2 mouseScrollDelta { get; set; }
		public static Vector3 acceleration { get; set; }
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool touchSupported => true;
		public static bool mousePresent => true;
		public static bool anyKey => keys.Count > 0 || buttons[0] || buttons[1] || buttons[2];
		public static bool anyKeyDown => keysDown.Count > 0 || buttonsDown[0] || buttonsDown[1] || buttonsDown[2];
		public static string inputString { get; set; } = "";
		public static int touchCount => touchList.Count;
		public static Touch[] touches => touchList.ToArray();
		public static bool simulateMouseWithTouches { get; set; } = true;
		public static IMECompositionMode imeCompositionMode { get; set; }
		public static string compositionString => "";
		public static DeviceOrientation deviceOrientation => DeviceOrientation.LandscapeLeft;
		public static Compass compass { get; } = new Compass();
		public static Gyroscope gyro { get; } = new Gyroscope();

		public static Touch GetTouch(int index) => touchList[index];
		public static bool GetKey(KeyCode key) => keys.Contains(key);
		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
		public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
		/// <summary>
		/// Name-based key lookups and the GetButton family below always give false here, whereas
		/// Unity maps key names and Input Manager buttons to real input.
		/// </summary>
		public static bool GetKey(string name) => false;
		public static bool GetKeyDown(string name) => false;
		public static bool GetKeyUp(string name) => false;
		public static bool GetMouseButton(int button) => buttons[button];
		public static bool GetMouseButtonDown(int button) => buttonsDown[button];
		public static bool GetMouseButtonUp(int button) => buttonsUp[button];
		public static bool GetButton(string name) => false;
		public static bool GetButtonDown(string name) => false;
		public static bool GetButtonUp(string name) => false;
		/// <summary>
		/// Gives the value last set by SetAxis, or 0; no smoothing is applied, so GetAxisRaw
		/// returns the same number, unlike Unity.
		/// </summary>
		public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0f;
		public static float GetAxisRaw(string name) => GetAxis(name);
		public static void ResetInputAxes() => axes.Clear();

		// Host side: press or release a key or mouse button, set touches; the Down/Up flags last one frame.
		public static void SetKey(KeyCode key, bool pressed)
		{
			// A key already held adds no second Down flag and releasing a key that is not held
			// adds no Up flag, so repeating the same state changes nothing.
			if (pressed && keys.Add(key)) keysDown.Add(key);
			if (!pressed && keys.Remove(key)) keysUp.Add(key);
		}
		public static void SetMouseButton(int button, bool pressed)
		{
			if (pressed && !buttons[button]) buttonsDown[button] = true;
			if (!pressed && buttons[button]) buttonsUp[button] = true;
			buttons[button] = pressed;
		}
		public static void SetTouches(params Touch[] t) { touchList.Clear(); touchList.AddRange(t); }
		public static void SetAxis(string name, float value) => axes[name] = value;

		/// <summary>
		/// EndFrame has to run once per frame for the Down and Up flags to last a single frame as
		/// in Unity; it also clears Collider.tapped.
		/// </summary>
		internal static void EndFrame()
		{
			keysDown.Clear();
			keysUp.Clear();
			for (int i = 0; i < 3; i++) { buttonsDown[i] = false; buttonsUp[i] = false; }
			Collider.tapped = null;
		}

		internal static void Reset()
		{
			EndFrame();
			keys.Clear();
			for (int i = 0; i < 3; i++) buttons[i] = false;
			touchList.Clear();
			axes.Clear();
			mousePosition = Vector3.zero;
		}
	}

	public partial class Compass
	{
		public bool enabled { get; set; }
		public float trueHeading => 0f;
		public float magneticHeading => 0f;
	}

	public partial class Gyroscope
	{
		public bool enabled { get; set; }
		public Quaternion attitude => Quaternion.identity;
		public Vector3 rotationRate => Vector3.zero;
		public Vector3 gravity => new Vector3(0, -1, 0);
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Exclaim = 33,
		DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42,
		Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
		AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}
}
