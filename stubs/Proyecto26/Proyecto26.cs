// Stand-in for Proyecto26's RestClient namespace (the game imports it and calls nothing from it).
namespace Proyecto26
{
	internal static class Namespace
	{
	}
}
