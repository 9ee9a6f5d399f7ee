/*
 * Control point constraint modes for Bezier curves: free, aligned or mirrored.
 */
namespace Pellabex.Bezier
{
	public enum BezierControlPointMode
	{
		Free,
		Aligned,
		Mirrored
	}
}
