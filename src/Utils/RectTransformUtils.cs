/*
 * Extension helpers for UI rectangles: one turns a RectTransform's world corners into a
 * screen-space Rect, one finds a RectTransform's axis-aligned bounds in a root transform's local
 * space, and one tests whether one bounds lies inside another on x and y. Unity returns world
 * corners as bottom-left, top-left, top-right, bottom-right, so index 0 serves as the minimum and
 * index 2 as the maximum.
 */
using UnityEngine;

namespace Pellabex.Utils
{
    public static class RectTransformUtils
    {
        public static Rect GetScreenSpaceRect(this RectTransform source, Camera camera = null)
        {
            Rect screenRect;
            Vector3[] worldCorners = new Vector3[4];
            source.GetWorldCorners(worldCorners);

            // With no camera, world x and y are used directly as screen coordinates; corners
            // (10,20) and (110,70) give a Rect at (10,20), 100 wide and 50 high.
            if (camera == null)
            {
                screenRect = new Rect(worldCorners[0].x, worldCorners[0].y, worldCorners[2].x - worldCorners[0].x, worldCorners[2].y - worldCorners[0].y);
            }
            else
            {
                // Building a Vector2 drops world z, so both corners are projected at depth zero.
                Vector3 min = camera.WorldToScreenPoint(new Vector2(worldCorners[0].x, worldCorners[0].y));
                Vector3 max = camera.WorldToScreenPoint(new Vector2(worldCorners[2].x, worldCorners[2].y));
                screenRect = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            }
            return screenRect;
        }

        /// <summary>
        /// Shared corner buffer; every call of the bounds method overwrites it.
        /// </summary>
        static Vector3[] s_Corners = new Vector3[4];
        /// <summary>
        /// Calculate the minimal bounds to encapsulate a set of transforms, in a common coordinate space.
        /// </summary>
        /// <param name="root">Root transform, to which all transform bounds will be relative.</param>
        /// <param name="child">Transform to calculate bounds of.</param>
        /// <param name="includeChildren">Whether to include children in the bound calculations. True to recursively include child render bounds, false otherwise.</param>
        /// <returns>Bounds</returns>
        /// <remarks>
        /// Recursively iterates through all transforms beneath the root transform, applying root's inverse world matrix.
        /// </remarks>
        public static Bounds CalculateRelativeRectTransformBounds(this Transform root, Transform child, bool includeChildren = false)
        {
            if (includeChildren)
            {
                return RectTransformUtility.CalculateRelativeRectTransformBounds(root, child);
            }

            // A child without a RectTransform yields zero-sized bounds at the origin.
            Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
            RectTransform rectTransform = child.GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                // Min and max start at opposite extremes, so the first corner replaces both.
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 max = new Vector3(-float.MaxValue, -float.MaxValue, -float.MaxValue);
                Matrix4x4 worldToLocalMatrix = root.worldToLocalMatrix;
                rectTransform.GetWorldCorners(s_Corners);

                for (int j = 0; j < 4; j++)
                {

                    Vector3 corner = worldToLocalMatrix.MultiplyPoint3x4(s_Corners[j]);
                    min = Vector3.Min(corner, min);
                    max = Vector3.Max(corner, max);
                }

                bounds = new Bounds(min, Vector3.zero);
                bounds.Encapsulate(max);
            }

            return bounds;
        }

        public static bool IsBoundsInside(Bounds outer, Bounds inner)
        {
            // Comparisons are strict, so a shared edge counts as not inside; z is ignored.
            return outer.min.x < inner.min.x && outer.min.y < inner.min.y && outer.max.x > inner.max.x && outer.max.y > inner.max.y;
        }
    }
}
