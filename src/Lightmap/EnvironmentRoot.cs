/*
 * Stores a skybox material and ambient colour set in the inspector; it has no behaviour.
 */
using UnityEngine;

namespace Pellabex.Lightmap
{
    public class EnvironmentRoot : MonoBehaviour
    {
        public Material skyboxMaterial;
        public Color ambientColor;
    }
}
