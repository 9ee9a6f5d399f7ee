// Stand-in for Dark Tonic's MasterAudio namespace (the game imports it and calls nothing from it).
namespace DarkTonic.MasterAudio
{
	internal static class Namespace
	{
	}
}
