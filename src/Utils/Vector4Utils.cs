/*
 * Builds a Vector4 from up to four leading floats: null or empty gives zero and missing components
 * are 0, e.g. [1,2,3] gives (1,2,3,0). Elements past the fourth are ignored.
 */
using UnityEngine;

namespace Pellabex.Utils
{
    public static class Vector4Utils
    {
        public static Vector4 FromArray(float[] input)
        {
            if(input == null || input.Length < 1)
            {
                return Vector4.zero;
            }
            else if(input.Length == 1)
            {
                return new Vector4(input[0], 0);
            }
            else if(input.Length == 2)
            {
                return new Vector4(input[0], input[1]);
            }
            else if(input.Length == 3)
            {
                return new Vector4(input[0], input[1], input[2]);
            }
            else
            {
                return new Vector4(input[0], input[1], input[2], input[3]);
            }
        }
    }
}
