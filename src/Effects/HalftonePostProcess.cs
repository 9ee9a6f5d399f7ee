/*
 * Applies a halftone shader as a camera image effect. Start finds the shader, builds a material
 * from it, and switches the component off if the shader is missing, image effects are unsupported
 * or the shader is unsupported. OnRenderImage copies the inspector values into that material every
 * frame, then blits the camera image through it.
 */
using UnityEngine;

namespace Pellabex.Effects
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    public class HalftonePostProcess : MonoBehaviour
    {
        [Range(1, 150), SerializeField]
        private float frequency = 10;

        [Range(0.1f, 5), SerializeField]
        private float radius = 1;

        [Range(0, 180), SerializeField]
        private float angle = 45;

        [Range(0, 20), SerializeField]
        private float sharpness = 1;

        [Range(0, 360), SerializeField]
        private float offset = 180;

        [Range(0, 1000), SerializeField]
        private float v = 200;

        [SerializeField]
        private Color backgroundColor = Color.white;

        [SerializeField]
        private Color dotColor = Color.black;

        [SerializeField]
        private Vector4 mix = new Vector4(1, 1, 1, 1);

        [Range(0, 10), SerializeField]
        private float contrast = 1;

        /// <summary>
        /// Refilled every frame in OnRenderImage with a 2D rotation matrix in row order.
        /// </summary>
        private Vector4 rotation = new Vector4(0, 0, 0, 0);
        private Material material;
        private Shader shader;

        private void Start()
        {
            shader = Shader.Find("Pellabex/HalftoneShader");
            // The shader is checked first because the material cannot be built without it.
            if(!shader) {
                enabled = false;
                return;
            }
            material = new Material(shader);

            if(!SystemInfo.supportsImageEffects) {
                enabled = false;
                return;
            }

            if(!shader || !material.shader.isSupported) {
                enabled = false;
            }
        }

        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // For an angle of 45 the radians are about 0.785, giving x = 0.707, y = -0.707, z =
            // 0.707 and w = 0.707.
            float rAngle = Mathf.Deg2Rad * angle;
            rotation.x = Mathf.Cos(rAngle);
            rotation.y = -Mathf.Sin(rAngle);
            rotation.z = Mathf.Sin(rAngle);
            rotation.w = Mathf.Cos(rAngle);

            material.SetColor("_BackgroundColor", backgroundColor);
            material.SetColor("_DotColor", dotColor);
            material.SetFloat("_Frequency", frequency);
            material.SetFloat("_Radius", radius);
            material.SetFloat("_Sharpness", sharpness);
            material.SetFloat("_Offset", Mathf.Deg2Rad * offset);
            material.SetFloat("_V", 1 / v);
            material.SetVector("_Rotation", rotation);
            // Both sides are cast so the ratio is not truncated: 1920 by 1080 gives 1.778 rather
            // than 1.
            material.SetFloat("_Aspect", (float)Screen.width / (float)Screen.height);
            material.SetVector("_Mix", mix);
            material.SetFloat("_Contrast", contrast);
            Graphics.Blit(source, destination, material);
        }
    }
}
