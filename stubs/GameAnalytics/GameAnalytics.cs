// Stand-in for the GameAnalytics SDK namespace (the game imports it and calls nothing from it).
namespace GameAnalyticsSDK
{
	internal static class Namespace
	{
	}
}
