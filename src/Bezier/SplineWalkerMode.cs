/*
 * How a spline walker repeats: once, looping, or back and forth.
 */
namespace Pellabex.Bezier
{
	public enum SplineWalkerMode
	{
		Once,
		Loop,
		PingPong
	}
}
