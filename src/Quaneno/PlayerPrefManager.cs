/*
 * Each value is kept in PlayerPrefs under a fixed key. Every setter and clear writes the change
 * and calls PlayerPrefs.Save straight away, so it reaches storage at once rather than at quit.
 * When a key is missing the getters give fallbacks: 0 for the user id, null for the strings, and
 * -1 for the language and for a slot's reward id.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// The values the game keeps on the device between runs: the account ids, the social platform
	/// account, the crate slot of each reward and the chosen language.
	/// </summary>
	public static class PlayerPrefManager
	{
		private const string USER_ID = "user:id";
		private const string USER_UID = "user:uid";
		private const string PLATFORM_USER_ID = "platform_user:id";
		private const string PLATFORM_USER_NAME = "platform_user:name";
		private const string SLOT_INDEX = "reward_slot:";
		private const string LANGUAGE = "language";

		/// <summary>
		/// A stored user needs both the id key and the uid key, so having only one of them counts
		/// as no user.
		/// </summary>
		public static bool HasUser
		{
			get { return PlayerPrefs.HasKey(USER_ID) && PlayerPrefs.HasKey(USER_UID); }
		}

		public static int UserId
		{
			get { return PlayerPrefs.GetInt(USER_ID, 0); }
			set { SetInt(USER_ID, value); }
		}

		public static string UserUid
		{
			get { return PlayerPrefs.GetString(USER_UID, null); }
			set { SetString(USER_UID, value); }
		}

		public static bool HasSocialUser
		{
			get { return PlayerPrefs.HasKey(PLATFORM_USER_ID); }
		}

		public static string PlatformUserId
		{
			get { return PlayerPrefs.GetString(PLATFORM_USER_ID, null); }
			set { SetString(PLATFORM_USER_ID, value); }
		}

		public static string PlatformUserName
		{
			get { return PlayerPrefs.GetString(PLATFORM_USER_NAME, null); }
			set { SetString(PLATFORM_USER_NAME, value); }
		}

		public static int Language
		{
			get { return PlayerPrefs.GetInt(LANGUAGE, -1); }
			set { SetInt(LANGUAGE, value); }
		}

		public static void ClearUserId() { Delete(USER_ID); }
		public static void ClearUserUid() { Delete(USER_UID); }
		public static void ClearPlatformUserId() { Delete(PLATFORM_USER_ID); }
		public static void ClearPlatformUserName() { Delete(PLATFORM_USER_NAME); }

		/// <summary>
		/// Each of the four crate slots holds the id of the reward shown in it.
		/// </summary>
		public static bool SlotIndexUsed(int slot)
		{
			// A slot key is the prefix with the number appended, so slot 2 is stored under
			// "reward_slot:2". Any int is accepted here, and the four-slot range is not checked.
			return PlayerPrefs.HasKey(SLOT_INDEX + slot);
		}

		public static void SetSlotIndex(int slot, int rewardId) { SetInt(SLOT_INDEX + slot, rewardId); }

		public static int GetSlotIndex(int slot)
		{
			// An empty slot returns -1. That is the same case in which SlotIndexUsed returns
			// false.
			return PlayerPrefs.GetInt(SLOT_INDEX + slot, -1);
		}

		public static void ClearSlotIndex(int slot) { Delete(SLOT_INDEX + slot); }

		/// <summary>
		/// Save runs after every single write, so several setters called in a row each flush on
		/// their own.
		/// </summary>
		private static void SetInt(string key, int value)
		{
			PlayerPrefs.SetInt(key, value);
			PlayerPrefs.Save();
		}

		private static void SetString(string key, string value)
		{
			PlayerPrefs.SetString(key, value);
			PlayerPrefs.Save();
		}

		private static void Delete(string key)
		{
			PlayerPrefs.DeleteKey(key);
			PlayerPrefs.Save();
		}
	}
}
