// Stand-in for UnityEngine's Debug (writes to stdout; errors and exceptions are also kept for the host).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Debug
	{
		internal static readonly List<string> errors = new List<string>();

		/// <summary>
		/// Always true here; Unity gives true only in the Editor and in development builds.
		/// </summary>
		public static bool isDebugBuild => true;
		public static bool developerConsoleVisible { get; set; }

		static void Write(string kind, object message)
		{
			Console.WriteLine(kind == null ? $"{message}" : $"[{kind}] {message}");
		}

		public static void Log(object message) => Write(null, message);
		/// <summary>
		/// The context object is dropped here and in the other context overloads; in the Unity
		/// Editor it is highlighted when the message is clicked.
		/// </summary>
		public static void Log(object message, Object context) => Write(null, message);
		public static void LogFormat(string format, params object[] args) => Write(null, string.Format(format, args));
		public static void LogFormat(Object context, string format, params object[] args) => Write(null, string.Format(format, args));
		public static void LogWarning(object message) => Write("Warning", message);
		public static void LogWarning(object message, Object context) => Write("Warning", message);
		public static void LogWarningFormat(string format, params object[] args) => Write("Warning", string.Format(format, args));
		public static void LogWarningFormat(Object context, string format, params object[] args) => Write("Warning", string.Format(format, args));
		public static void LogError(object message) { errors.Add($"{message}"); Write("Error", message); }
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
		public static void LogErrorFormat(Object context, string format, params object[] args) => LogError(string.Format(format, args));
		public static void LogException(Exception exception) { errors.Add(exception.ToString()); Write("Exception", exception); }
		public static void LogException(Exception exception, Object context) => LogException(exception);
		public static void LogAssertion(object message) => LogError(message);

		public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) LogError(message); }
		public static void Assert(bool condition, string message) { if (!condition) LogError(message); }
		public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) LogError(string.Format(format, args)); }

		/// <summary>
		/// The drawing calls here do nothing; Unity draws the lines in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		public static void Break() { }
		public static void ClearDeveloperConsole() { }
	}
}
