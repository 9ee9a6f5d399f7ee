// Stand-in for UnityEngine's Social API (the sign-in stand-in: plain; authentication always answers false, the user stays unauthenticated).
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		bool isFriend { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		void Authenticate(Action<bool, string> callback);
		bool authenticated { get; }
		bool underage { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}

	internal sealed class LocalUser : ILocalUser
	{
		public string userName => "";
		public string id => "";
		public bool isFriend => false;
		public bool authenticated => false;
		public bool underage => false;
		public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
		public void Authenticate(Action<bool, string> callback) => callback?.Invoke(false, "Authentication is not available");
	}

	internal sealed class Platform : ISocialPlatform
	{
		public ILocalUser localUser { get; } = new LocalUser();
		public void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
		/// <summary>
		/// Both calls do nothing, whereas Unity hands them to the active platform, which opens its
		/// achievements or leaderboard view.
		/// </summary>
		public void ShowAchievementsUI() { }
		public void ShowLeaderboardUI() { }
	}
}

namespace UnityEngine
{
	public static partial class Social
	{
		public static SocialPlatforms.ISocialPlatform Active { get; set; } = new SocialPlatforms.Platform();
		public static SocialPlatforms.ILocalUser localUser => Active.localUser;
		public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);
		public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
		public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
	}
}
