using UnityEngine;

namespace Pellabex.Bezier
{
	/// <summary>
	/// A chain of cubic bezier curves: control points 0..3 make the first curve, 3..6 the next,
	/// and so on.
	/// </summary>
	public class BezierSpline : MonoBehaviour
	{
		[SerializeField]
		private Vector3[] points = new Vector3[] { new Vector3(1f, 0f, 0f), new Vector3(2f, 0f, 0f), new Vector3(3f, 0f, 0f), new Vector3(4f, 0f, 0f) };

		public int ControlPointCount
		{
			get { return points.Length; }
		}

		public int CurveCount
		{
			get { return (points.Length - 1) / 3; }
		}

		public Vector3 GetControlPoint(int index)
		{
			return points[index];
		}

		public void SetControlPoint(int index, Vector3 point)
		{
			points[index] = point;
		}

		public void SetPoints(Vector3[] points)
		{
			this.points = (Vector3[])points.Clone();
		}

		/// <summary>
		/// The point at t (0..1 over the whole spline), in the spline's own space.
		/// </summary>
		public Vector3 GetPoint(float t)
		{
			int i;
			if (t >= 1f)
			{
				t = 1f;
				i = points.Length - 4;
			}
			else
			{
				t = Mathf.Clamp01(t) * CurveCount;
				i = (int)t;
				t -= i;
				i *= 3;
			}
			float u = 1f - t;
			Vector3 p = u * u * u * points[i] + 3f * u * u * t * points[i + 1] + 3f * u * t * t * points[i + 2] + t * t * t * points[i + 3];
			return p;
		}
	}
}
