/*
 * Turns float arrays into Vector3 values, either one vector from the leading elements or a packed
 * sequence of xyz triples.
 */
using System;
using UnityEngine;

namespace Pellabex.Utils
{
    public static class Vector3Utils
    {
        public static Vector3 FromArray(float[] input, Vector3 defaultValue = default(Vector3))
        {
            // Only null or empty input returns defaultValue; shorter arrays fill the missing
            // components with 0, e.g. [4] gives (4,0,0).
            if (input == null || input.Length < 1)
            {
                return defaultValue;
            }

            if (input.Length == 1)
            {
                return new Vector3(input[0], 0);
            }

            if (input.Length == 2)
            {
                return new Vector3(input[0], input[1]);
            }

            return new Vector3(input[0], input[1], input[2]);
        }

        public static Vector3[] FromArraySequence(float[] input)
        {
            if (input == null)
                return null;

            // Unlike FromArray, empty input is an error here; [1,2,3,4,5,6] gives (1,2,3) and
            // (4,5,6), while a length of 4 throws.
            if (input.Length == 0 || input.Length % 3 != 0)
                throw new ArgumentException();

            var result = new Vector3[input.Length / 3];

            for (int i = 0; i < result.Length; i++)
            {
                int input_index = i * 3;
                result[i] = new Vector3(input[input_index], input[input_index + 1], input[input_index + 2]);
            }

            return result;
        }
    }
}
