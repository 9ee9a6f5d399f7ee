/*
 * Every frame, gives each visible character inside the effect's ranges two new random opaque
 * colours, one for its left corners and one for its right, then pushes the vertex colours to the
 * mesh.
 */
using UnityEngine;

namespace TMPro.Effects
{
    public class TMP_Effect_ColorCycler : TMP_Effect
    {
        void Update()
        {
            ProcessAllCharacters();
        }

        protected override void ProcessCharacter(int i)
        {
            Color32 rColor = (Color32)textComponent.color;
            Color32 lColor = (Color32)textComponent.color;

            int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
            Color32[] vertexColors = textInfo.meshInfo[materialIndex].colors32;
            int index = textInfo.characterInfo[i].vertexIndex;

            if (textInfo.characterInfo[i].isVisible)
            {
                // Random.Range with int bounds excludes the upper bound, so each channel falls
                // between 0 and 254.
                rColor = new Color32((byte)UnityEngine.Random.Range(0, 255), (byte)UnityEngine.Random.Range(0, 255), (byte)UnityEngine.Random.Range(0, 255), 255);
                lColor = new Color32((byte)UnityEngine.Random.Range(0, 255), (byte)UnityEngine.Random.Range(0, 255), (byte)UnityEngine.Random.Range(0, 255), 255);

                vertexColors[index + 0] = rColor; // Bottom Left
                vertexColors[index + 1] = lColor; // Bottom Right
                vertexColors[index + 2] = rColor; // Top Left
                vertexColors[index + 3] = lColor; // Top Right

                // Runs once for each visible character, not once per frame.
                textComponent.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
            }
        }

        /// <summary>
        /// This effect has no settings of its own to copy.
        /// </summary>
        protected override void CopyValuesToInternal(TMP_Effect target)
        {
        }
    }
}
