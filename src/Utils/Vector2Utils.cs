/*
 * Builds a Vector2 from a float array: null or empty gives zero, one element gives (x, 0), and
 * elements past the second are ignored, e.g. [1,2,3] gives (1,2).
 */
using UnityEngine;

namespace Pellabex.Utils
{
    public static class Vector2Utils
    {
        public static Vector2 FromArray(float[] input)
        {
            if (input == null || input.Length < 1)
            {
                return Vector2.zero;
            }
            if (input.Length == 1)
            {
                return new Vector2(input[0], 0);
            }

            return new Vector2(input[0], input[1]);
        }
    }
}
