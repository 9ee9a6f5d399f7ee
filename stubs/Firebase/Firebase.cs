// Stand-in for Firebase Analytics: user properties are sent nowhere.

namespace Firebase
{
	internal static class Namespace
	{
	}
}

namespace Firebase.Analytics
{
	public static class FirebaseAnalytics
	{
		public static void SetUserProperty(string name, string property)
		{
		}
	}
}
