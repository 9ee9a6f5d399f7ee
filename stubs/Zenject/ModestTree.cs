// Stand-in for Zenject's ModestTree utility namespace (the game imports it and uses nothing from it).
namespace ModestTree
{
	internal static class Namespace
	{
	}
}
