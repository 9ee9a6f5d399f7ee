/*
 * Copies tintColor into the _Tint property of the Image's material every frame, in the editor as
 * well, so edits or animation of the field show immediately.
 */
using Pellabex.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Image))]
    public class VfxUIFlash : MonoBehaviour
    {
        public Color tintColor;
        private Image image;
        private void Awake()
        {
            image = GetComponent<Image>();
        }


        private void Update()
        {
            image.material.SetColor(ShaderPropertyIDs._Tint, tintColor);
        }
    }
}
