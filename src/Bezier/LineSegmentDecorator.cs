using UnityEngine;

namespace Pellabex.Bezier
{
	/// <summary>
	/// Draws the spline of the same object as a line of evenly spaced samples, in the space the
	/// line renderer is set to.
	/// </summary>
	[RequireComponent(typeof(BezierSpline))]
	public class LineSegmentDecorator : MonoBehaviour
	{
		[SerializeField]
		private int segmentCount = 20;

		[SerializeField]
		private LineRenderer lineRenderer;

		/// <summary>
		/// Samples the spline again; call it after the control points change.
		/// </summary>
		public void Render()
		{
			BezierSpline spline = GetComponent<BezierSpline>();
			if (lineRenderer == null)
			{
				lineRenderer = GetComponent<LineRenderer>();
			}
			lineRenderer.positionCount = segmentCount + 1;
			for (int i = 0; i <= segmentCount; i++)
			{
				lineRenderer.SetPosition(i, spline.GetPoint(i / (float)segmentCount));
			}
		}
	}
}
