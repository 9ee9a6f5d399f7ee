/*
 * Animates every visible character of a TextMeshPro text with a pulsing scale. A coroutine started
 * from Start snapshots the unmodified mesh data. Every 0.1 seconds it rebuilds each character's
 * quad from that snapshot and scales it about a pivot by a factor that follows a sine of
 * Time.time. It then pushes the working vertex, UV and color arrays back into each material's
 * mesh. The snapshot is retaken whenever hasTextChanged is set, so edits to the text are picked up
 * before the next pass.
 */
using UnityEngine;
using System.Collections;

namespace TMPro.Effects
{
    public class TMP_Effect_Scale : TMP_Effect
    {
        [SerializeField]
        private Vector2 scaleRangeX = new Vector2(0.8f, 1.2f);
        [SerializeField]
        private Vector2 scaleRangeY = new Vector2(0.8f, 1.2f);
        [SerializeField]
        private Vector2 anchor = new Vector2(0.5f, 0.5f);

        [SerializeField]
        private float speedFactor = 2;

        /// <summary>
        /// Unscaled copy of the mesh data. Every pass reads positions, UVs and colors from here, so
        /// the scaling never compounds from one pass to the next.
        /// </summary>
        private TMP_MeshInfo[] cachedMeshInfoVertexData;


        protected override void CopyValuesToInternal(TMP_Effect target)
        {
        }

        protected override void Start()
        {
            base.Start();
            // The coroutine loops for as long as it runs and ticks every 0.1 seconds rather than
            // every frame.
            StartCoroutine(ScaleCharacters());
        }

        private Matrix4x4 matrix;


        private IEnumerator ScaleCharacters()
        {
            // Forcing a mesh rebuild first makes textInfo hold current geometry before the
            // snapshot is copied from it.
            textComponent.ForceMeshUpdate();
            cachedMeshInfoVertexData = textInfo.CopyMeshInfoVertexData();
            // Setting the flag makes the first loop pass retake the snapshot as well.
            hasTextChanged = true;

            while (true)
            {
                if (hasTextChanged)
                {
                    cachedMeshInfoVertexData = textInfo.CopyMeshInfoVertexData();
                    hasTextChanged = false;
                }

                int characterCount = textInfo.characterCount;

                // If No Characters then just yield and wait for some text to be added
                if (characterCount == 0)
                {
                    yield return new WaitForSeconds(0.1f);
                    continue;
                }

                ProcessAllCharacters();

                // Update Geometry
                for (int i = 0; i < textInfo.meshInfo.Length; i++)
                {
                    // Each material has its own mesh at index i. The working arrays are assigned
                    // to it, and UpdateGeometry is given the same index.
                    textInfo.meshInfo[i].mesh.vertices = textInfo.meshInfo[i].vertices;
                    textInfo.meshInfo[i].mesh.uv = textInfo.meshInfo[i].uvs0;
                    textInfo.meshInfo[i].mesh.colors32 = textInfo.meshInfo[i].colors32;

                    textComponent.UpdateGeometry(textInfo.meshInfo[i].mesh, i);
                }

                // A fixed 0.1 second wait gives about ten updates a second, whatever the frame
                // rate.
                yield return new WaitForSeconds(0.1f);
            }
        }


        /// <summary>
        /// Rebuilds one character's four vertices from the snapshot. Invisible characters return
        /// before any array is touched, so their entries keep whatever the working arrays already
        /// hold.
        /// </summary>
        protected override void ProcessCharacter(int index)
        {
            // Get a reference to the current character
            TMP_CharacterInfo charInfo = textInfo.characterInfo[index];

            // Check if the character is visible
            if (charInfo.isVisible == false)
                return;

            int materialIndex = charInfo.materialReferenceIndex;

            int vertexIndex = charInfo.vertexIndex;
            // Each character owns four consecutive vertices starting at vertexIndex, in both the
            // snapshot and the working arrays.
            Vector3[] cachedVertices = cachedMeshInfoVertexData[materialIndex].vertices;

            // Calculate the center point of the character.
            float pivotX = Mathf.Lerp(cachedVertices[vertexIndex + 0].x, cachedVertices[vertexIndex + 2].x, anchor.x);
            // Lerp clamps anchor to 0..1, so the pivot stays within the glyph. With (0.5, 0.5) it
            // lies halfway between the x of vertices 0 and 2, and halfway from the baseline up to
            // the ascender.
            float pivotY = Mathf.Lerp(charInfo.baseLine, charInfo.ascender, anchor.y);

            Vector3 charMidBasline = new Vector3(pivotX, pivotY, 0);

            Vector3[] vertices = textInfo.meshInfo[materialIndex].vertices;

            // Determine the bottom baseline scale pivot of the character.
            vertices[vertexIndex + 0] = cachedVertices[vertexIndex + 0] - charMidBasline;
            vertices[vertexIndex + 1] = cachedVertices[vertexIndex + 1] - charMidBasline;
            vertices[vertexIndex + 2] = cachedVertices[vertexIndex + 2] - charMidBasline;
            vertices[vertexIndex + 3] = cachedVertices[vertexIndex + 3] - charMidBasline;

            // Generate scale offset per character
            float rangeScale = (scaleRangeX.y - scaleRangeX.x) / 2f;
            // Time.time is shared, so every character gets the same scale in a frame, and X and Y
            // pulse in step. The sine moves the scale by half the range around the range centre;
            // with 0.8 to 1.2 that is 0.8 to 1.2.
            float scaleX = (scaleRangeX.x + scaleRangeX.y) / 2f + Mathf.Sin(Time.time * speedFactor) * rangeScale;

            rangeScale = (scaleRangeY.y - scaleRangeY.x) / 2f;
            // Y uses its own range but the same sine, so both axes reach their extremes at the
            // same moment.
            float scaleY = (scaleRangeY.x + scaleRangeY.y) / 2f + Mathf.Sin(Time.time * speedFactor) * rangeScale;

            matrix = Matrix4x4.TRS(new Vector3(0f, 0f, 0f), Quaternion.identity, new Vector3(scaleX, scaleY, 0));



            // With the pivot at the origin, the scale stretches the quad about it. For example, x
            // from 10 to 20 with pivot 15 becomes -5..5; times 1.2 that gives -6..6, and adding
            // the pivot back gives 9..21.
            vertices[vertexIndex + 0] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 0]);
            vertices[vertexIndex + 1] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 1]); 
            vertices[vertexIndex + 2] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 2]); 
            vertices[vertexIndex + 3] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 3]); 

            // Translate character to orignal baseline position. 
            vertices[vertexIndex + 0] += charMidBasline;
            vertices[vertexIndex + 1] += charMidBasline;
            vertices[vertexIndex + 2] += charMidBasline;
            vertices[vertexIndex + 3] += charMidBasline;

            Vector2[] cachedUVs = cachedMeshInfoVertexData[materialIndex].uvs0;

            Vector2[] uvs0 = textInfo.meshInfo[materialIndex].uvs0;

            // UVs and colors are restored from the snapshot because the update loop assigns the
            // whole working arrays to the mesh along with the vertices.
            uvs0[vertexIndex + 0] = cachedUVs[vertexIndex + 0];
            uvs0[vertexIndex + 1] = cachedUVs[vertexIndex + 1];
            uvs0[vertexIndex + 2] = cachedUVs[vertexIndex + 2];
            uvs0[vertexIndex + 3] = cachedUVs[vertexIndex + 3];

            Color32[] cachedColors32 = cachedMeshInfoVertexData[materialIndex].colors32;

            Color32[] colors32 = textInfo.meshInfo[materialIndex].colors32;

            colors32[vertexIndex + 0] = cachedColors32[vertexIndex + 0];
            colors32[vertexIndex + 1] = cachedColors32[vertexIndex + 1];
            colors32[vertexIndex + 2] = cachedColors32[vertexIndex + 2];
            colors32[vertexIndex + 3] = cachedColors32[vertexIndex + 3];
        }
    }

}
