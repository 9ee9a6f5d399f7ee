/*
 * Turns each analytics call into a one-line text hit and hands it to Send, which writes it to the
 * Unity log. Nothing is logged until Init has run, and hits sent before then are dropped, not
 * queued. Init picks the tracking code for the running platform and then sends its own init hit.
 */
using UnityEngine;

namespace Pellabex.Analytics
{
	/// <summary>
	/// The game's analytics front: events, screens, exceptions, purchases and custom dimensions.
	/// Hits are written to the log (no tracker is reachable here); nothing is sent before Init.
	/// </summary>
	public static class AnalyticManager
	{
		/// <summary>
		/// Index values to pass as the index argument of SetCustomDimension.
		/// </summary>
		public static class CustomDimensions
		{
			public const int CREATION_DATE = 7;
			public const int WORLD_REGION = 8;
			public const int SOCIAL_PLATFORM = 11;
			public const int GROUP = 20;
		}

		/// <summary>
		/// Index values to pass as the index argument of SetUserId.
		/// </summary>
		public static class UniqueIds
		{
			public const int USER_ID = 1;
		}

		private static bool initialised;
		private static string trackingCode;

		public static void Init(string appVersion, string iosTrackingCode, string androidTrackingCode, string otherTrackingCode,
			int dispatchPeriod, int sampleFrequency, bool anonymizeIp, bool uncaughtExceptionReporting, bool sendLaunchEvent, int sessionTimeout)
		{
			// iPhone players get the iOS code and Android players get the Android code; every
			// other platform, the editor included, gets otherTrackingCode.
			trackingCode = Application.platform == RuntimePlatform.IPhonePlayer ? iosTrackingCode
				: Application.platform == RuntimePlatform.Android ? androidTrackingCode : otherTrackingCode;
			// The flag is set before the Send below, so the init hit itself gets logged.
			initialised = true;
			Send(string.Format("init app {0} tracker {1} session timeout {2}", appVersion, trackingCode, sessionTimeout));
		}

		public static void LogEvent(string category, string action)
		{
			Send(string.Format("event {0}/{1}", category, action));
		}

		public static void LogEvent(string category, string action, string label)
		{
			Send(string.Format("event {0}/{1} label {2}", category, action, label));
		}

		public static void LogEvent(string category, string action, int value)
		{
			Send(string.Format("event {0}/{1} value {2}", category, action, value));
		}

		public static void LogEvent(string category, string action, string label, int value)
		{
			Send(string.Format("event {0}/{1} label {2} value {3}", category, action, label, value));
		}

		public static void LogScreen(string screen)
		{
			Send("screen " + screen);
		}

		public static void LogException(string description, bool fatal)
		{
			Send(string.Format("exception {0} fatal {1}", description, fatal));
		}

		public static void LogIAP(string productId, string title, string sku, string category, double price, int quantity, string currency)
		{
			Send(string.Format("purchase {0} ({1}, {2}) {3} x{4} {5}", productId, title, sku, price, quantity, currency));
		}

		public static void SetCustomDimension(int index, string name, string value)
		{
			Send(string.Format("dimension {0} {1} = {2}", index, name, value));
		}

		public static void SetUserId(int index, string id)
		{
			Send(string.Format("user id {0} = {1}", index, id));
		}

		private static void Send(string hit)
		{
			// Before Init, a hit is discarded for good; calling Init later does not replay it.
			if (!initialised)
			{
				return;
			}
			Debug.Log("Analytics: " + hit);
		}
	}
}
