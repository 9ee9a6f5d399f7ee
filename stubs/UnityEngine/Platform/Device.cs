// Stand-in for UnityEngine's Screen, SystemInfo, Handheld, TouchScreenKeyboard and Cursor (plain values; the deviceUniqueIdentifier is kept per persistentDataPath).
using System;
using System.IO;

namespace UnityEngine
{
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
	public enum DeviceType { Unknown, Handheld, Console, Desktop }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress, Social = 9, Search = 10 }

	public partial struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public static partial class Screen
	{
		/// <summary>
		/// Unlike Unity, where width and height are read-only and report the real window, here they
		/// are settable and start at 1920 by 1080; SetResolution below only writes them.
		/// </summary>
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
		public static float dpi { get; set; } = 326f;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; } = -2;
		public static bool fullScreen { get; set; } = true;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static Rect safeArea => new Rect(0, 0, width, height);
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		public static Resolution[] resolutions => new[] { currentResolution };
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
		public static void SetResolution(int w, int h, bool fullscreen, int preferredRefreshRate) => SetResolution(w, h, fullscreen);
	}

	public static partial class SystemInfo
	{
		static string deviceId;

		public const string unsupportedIdentifier = "n/a";

		/// <summary>
		/// Unity derives this from the device, but here it is a random GUID kept in a device_id
		/// file under persistentDataPath, so it lasts across runs that share that folder and
		/// changes when the file is removed or the folder differs; Reset only drops the cached
		/// value, so the next read takes the file again.
		/// </summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (deviceId != null) return deviceId;
				var file = Path.Combine(Application.persistentDataPath, "device_id");
				if (File.Exists(file)) deviceId = File.ReadAllText(file).Trim();
				if (string.IsNullOrEmpty(deviceId))
				{
					deviceId = Guid.NewGuid().ToString("N");
					File.WriteAllText(file, deviceId);
				}
				return deviceId;
			}
		}

		internal static void Reset() => deviceId = null;

		/// <summary>
		/// Fixed values stand in for the hardware Unity queries, except the device name, OS string
		/// and processor count, which come from the host.
		/// </summary>
		public static string deviceModel => "Stand-in Device";
		public static string deviceName => Environment.MachineName;
		public static DeviceType deviceType => DeviceType.Desktop;
		public static string operatingSystem => Environment.OSVersion.ToString();
		public static OperatingSystemFamily operatingSystemFamily => OperatingSystemFamily.Linux;
		public static int processorCount => Environment.ProcessorCount;
		public static int processorFrequency => 2000;
		public static string processorType => "x86_64";
		public static int systemMemorySize => 8192;
		public static int graphicsMemorySize => 1024;
		public static string graphicsDeviceName => "Null Device";
		public static string graphicsDeviceVendor => "None";
		public static int graphicsDeviceID => 0;
		public static int graphicsDeviceVendorID => 0;
		public static string graphicsDeviceVersion => "NULL 1.0";
		public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
		public static bool graphicsMultiThreaded => false;
		public static int graphicsShaderLevel => 50;
		public static int maxTextureSize => 8192;
		public static int supportedRenderTargetCount => 8;
		public static bool supportsImageEffects => true;
		public static bool supportsInstancing => true;
		public static bool supportsRenderTextures => true;
		public static int supportsStencil => 1;
		public static bool supportsVibration => false;
		public static bool supportsAccelerometer => false;
		public static bool supportsGyroscope => false;
		public static bool supportsLocationService => false;
		public static float batteryLevel => 1f;
		public static Rendering.CopyTextureSupport copyTextureSupport => Rendering.CopyTextureSupport.Basic;
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
		public static bool SupportsTextureFormat(TextureFormat format) => true;
	}

	public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }

	public static partial class Handheld
	{
		public static void Vibrate() { }
		public static void PlayFullScreenMovie(string path) { }
		public static void SetActivityIndicatorStyle(int style) { }
		public static void StartActivityIndicator() { }
		public static void StopActivityIndicator() { }
		public static bool use32BitDisplayBuffer { get; set; } = true;
	}

	public partial class TouchScreenKeyboard
	{
		public static bool isSupported => false;
		public static bool visible => false;
		public static bool hideInput { get; set; }
		public static Rect area => new Rect(0, 0, 0, 0);
		public string text { get; set; }
		public bool active { get; set; }
		public bool done { get; internal set; }
		public bool wasCanceled { get; internal set; }

		public static TouchScreenKeyboard Open(string text) => Open(text, TouchScreenKeyboardType.Default);
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType) => Open(text, keyboardType, true, false, false, false, "");
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection) => Open(text, keyboardType, autocorrection, false, false, false, "");
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline) => Open(text, keyboardType, autocorrection, multiline, false, false, "");
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure) => Open(text, keyboardType, autocorrection, multiline, secure, false, "");
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert) => Open(text, keyboardType, autocorrection, multiline, secure, alert, "");
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			var k = new TouchScreenKeyboard { text = text, active = true };
			last = k;
			return k;
		}

		internal static TouchScreenKeyboard last;
	}

	public static partial class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
	}

	public enum CursorLockMode { None, Locked, Confined }
}
