/*
 * Component whose only data is a public, serialized skybox material field.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class RenderSettingsCache : MonoBehaviour
    {
        public Material skyboxMaterial;  
    }
}
