// Stand-in for DOTween's namespace DG.Tweening (the game imports it and calls nothing from it).
namespace DG.Tweening
{
	internal static class Namespace
	{
	}
}
