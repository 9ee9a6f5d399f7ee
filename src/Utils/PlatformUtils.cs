using System;
using UnityEngine;

namespace Pellabex.Utils
{
	/// <summary>
	/// Platform services: social sign-in (Game Center / Google Play through UnityEngine.Social),
	/// the platform code the servers know, runtime permissions.
	/// </summary>
	public static class PlatformUtils
	{
		private const string AUTH_ATTEMPTS_KEY = "platform_user:attempts";

		/// <summary>
		/// Each attempt is counted (BootstrapManager stops asking after the configured maximum)
		/// until one succeeds.
		/// </summary>
		public static void Authenticate(Action<bool> onComplete)
		{
			PlayerPrefs.SetInt(AUTH_ATTEMPTS_KEY, PlayerPrefs.GetInt(AUTH_ATTEMPTS_KEY, 0) + 1);
			PlayerPrefs.Save();

			Social.localUser.Authenticate(success =>
			{
				if (success)
				{
					PlayerPrefs.DeleteKey(AUTH_ATTEMPTS_KEY);
					PlayerPrefs.Save();
				}
				onComplete(success);
			});
		}

		public static string GetSocialUserId()
		{
			return Social.localUser.authenticated ? Social.localUser.id : null;
		}

		public static string GetSocialUserName()
		{
			return Social.localUser.authenticated ? Social.localUser.userName : null;
		}

		/// <summary>
		/// Code of the build's platform as the servers and bundle paths name it; every platform
		/// other than iOS takes the Android builds.
		/// </summary>
		public static string GetCurrentRuntimePlatformCode()
		{
			return Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android";
		}

		/// <summary>
		/// Only Android asks for permissions at run time; elsewhere they are held.
		/// </summary>
		public static bool CheckPermission(string permission)
		{
			return Application.platform != RuntimePlatform.Android;
		}

		public static void RequestPermissions(string[] permissions, Action<string[], bool[]> onComplete)
		{
			bool[] granted = new bool[permissions.Length];
			for (int i = 0; i < permissions.Length; i++)
			{
				granted[i] = CheckPermission(permissions[i]);
			}
			onComplete(permissions, granted);
		}
	}
}
