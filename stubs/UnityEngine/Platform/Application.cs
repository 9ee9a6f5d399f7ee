// Stand-in for UnityEngine's Application (version from QUANENO_VERSION; data under QUANENO_DATA_PATH; never genuine).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
	}
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
	}
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static partial class Application
	{
		static string persistentPath;

		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		public static event Action quitting;

		/// <summary>
		/// The version comes from QUANENO_VERSION, or is 1.0.0 when that is unset, unlike Unity,
		/// which reports the version set in the build.
		/// </summary>
		public static string version => Environment.GetEnvironmentVariable("QUANENO_VERSION") ?? "1.0.0";
		public static string productName => "Quaneno";
		public static string companyName => "Pellabex";
		public static string identifier => "com.calreno.quaneno";
		public static string bundleIdentifier => identifier;
		public static string unityVersion => "5.6.0f3";
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static bool isEditor => false;
		public static bool isMobilePlatform => false;
		public static bool isConsolePlatform => false;
		public static bool isPlaying => true;
		public static bool isFocused => true;
		public static bool genuineCheckAvailable => true;
		/// <summary>
		/// Always false in this stub, while Unity gives true for a build that has not been altered.
		/// </summary>
		public static bool genuine => false;
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
		public static string dataPath => AppContext.BaseDirectory;
		public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static string temporaryCachePath => Path.Combine(persistentDataPath, "cache");
		public static bool isQuitting { get; private set; }

		public static string persistentDataPath
		{
			get
			{
				if (persistentPath == null)
				{
					persistentPath = Environment.GetEnvironmentVariable("QUANENO_DATA_PATH");
					if (string.IsNullOrEmpty(persistentPath)) persistentPath = Path.Combine(Path.GetTempPath(), "quaneno", "persistent");
					Directory.CreateDirectory(persistentPath);
				}
				return persistentPath;
			}
		}

		internal static void SetPersistentDataPath(string path)
		{
			persistentPath = path;
			if (path != null) Directory.CreateDirectory(path);
		}

		internal static void Log(string text, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(text, stackTrace, type);
			logMessageReceivedThreaded?.Invoke(text, stackTrace, type);
		}

		/// <summary>
		/// Only logs the URL; Unity opens it in the system's browser.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log($"Application.OpenURL: {url}");
		/// <summary>
		/// Unlike Unity, which ends the player, this only sets isQuitting, raises quitting and
		/// sends OnApplicationQuit, so the process keeps running; the Quit(int) overload below also
		/// drops its exit code.
		/// </summary>
		public static void Quit()
		{
			isQuitting = true;
			Debug.Log("Application.Quit");
			quitting?.Invoke();
			foreach (var mb in Object.FindObjectsOfType<MonoBehaviour>()) Messages.Send(mb, "OnApplicationQuit", null);
		}
		public static void Quit(int exitCode) => Quit();
		public static bool CanStreamedLevelBeLoaded(string levelName) => true;
		public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
		{
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}
		public static bool HasUserAuthorization(UserAuthorization mode) => false;
	}

	public enum UserAuthorization { WebCam = 1, Microphone = 2 }
}
