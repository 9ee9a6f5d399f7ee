/*
 * Rolls a scale bump along a TextMeshPro text. A tweened characterProgress index moves from the
 * first character to the last. Characters within scaleWidth of it are drawn at the top of the
 * scale range, easing down to the bottom of the range at scaleFalloff. Start launches the first
 * roll and, unless loops is 1, a repeating timer tween whose iteration ends start new rolls,
 * leaving loopDelay between them. On each tween update the quads are rebuilt from a snapshot of
 * the unmodified mesh and pushed to each material's mesh, and OnDestroy destroys both tweens.
 */
using UnityEngine;

namespace TMPro.Effects
{
    public class TMP_Effect_ScaleRoll : TMP_Effect
    {        
        [SerializeField]
        private Vector2 scaleRangeX = new Vector2(0.8f, 1.2f);
        [SerializeField]
        private Vector2 scaleRangeY = new Vector2(0.8f, 1.2f);
        [SerializeField]
        private Vector2 anchor = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Distances to characterProgress up to scaleWidth get full scale, and distances above it
        /// up to scaleFalloff taper off. Both are counted in characters.
        /// </summary>
        [SerializeField]
        private int scaleWidth = 2;
        [SerializeField]
        private int scaleFalloff = 4;

        /// <summary>
        /// Length in seconds of one whole roll; with pingPong it covers the trip out and back.
        /// </summary>
        [SerializeField]
        private float scaleSpeed = 3;

        [SerializeField]
        private GoEaseType easeType;


        /// <summary>
        /// Roll count. With 1, a single roll plays and no timer is made. StartScaleProcess
        /// decrements the count once before handing it to the timer.
        /// </summary>
        [SerializeField]
        private int loops = -1;
        [SerializeField]
        private float loopDelay = 0.5f;

        [SerializeField]
        private bool centered = true;
        [SerializeField]
        private bool pingPong = true;

        /// <summary>
        /// Public because StartScaleTween passes it to the tween by the name string
        /// "characterProgress", so renaming it breaks the tween.
        /// </summary>
        public int characterProgress { get; set; }


        private GoTween scaleTimerTween;
        private GoTween scaleTween;

        private TMP_MeshInfo[] cachedMeshInfoVertexData;
        private Matrix4x4 matrix;



        protected override void Start()
        {
            base.Start();

            StartScaleProcess();
        }

        /// <summary>
        /// Copies the serialized settings onto another TMP_Effect_ScaleRoll. The as cast yields
        /// null for any other type, so target must be this class.
        /// </summary>
        protected override void CopyValuesToInternal(TMP_Effect target)
        {
            TMP_Effect_ScaleRoll targetEffect = target as TMP_Effect_ScaleRoll;

            targetEffect.scaleRangeX = scaleRangeX;
            targetEffect.scaleRangeY = scaleRangeY;

            targetEffect.anchor = anchor;
            targetEffect.scaleWidth = scaleWidth;
            targetEffect.scaleFalloff = scaleFalloff;
        

            targetEffect.scaleSpeed = scaleSpeed;


            targetEffect.loops = loops;
            targetEffect.loopDelay = loopDelay;

            targetEffect.centered = centered;
            targetEffect.pingPong = pingPong;

            targetEffect.easeType = easeType;
        }


        /// <summary>
        /// Trace: loops 3 becomes 2, the timer tween gets 2 iterations, and CreateScaleTween starts
        /// the first roll at once. The default -1 stays -1, because Mathf.Max floors the result
        /// there.
        /// </summary>
        private void StartScaleProcess(int loopAmount = -1)
        {
            // Create Repeatable Timer Tween
            if (loops != 1)
            {
                loops = Mathf.Max(-1, loops - 1);

                StartScaleTimerTween();
            }

            CreateScaleTween();

        }

        private void StartScaleTimerTween()
        {
            GoTweenConfig tweenConfig = new GoTweenConfig();
            tweenConfig.loopType = GoLoopType.RestartFromBeginning;
            tweenConfig.setIterations(loops);
            tweenConfig.onIterationEnd(OnTimerTweenComplete);

            // Each timer iteration lasts one roll plus the delay: 3 + 0.5 = 3.5 seconds with the
            // defaults.
            scaleTimerTween = Go.to(this, (scaleSpeed + loopDelay), tweenConfig);
        }


        /// <summary>
        /// Called at the end of each timer iteration; it starts a new roll unless loops is 0.
        /// </summary>
        public void OnTimerTweenComplete(AbstractGoTween tween)
        {
            if (loops != 0)
                CreateScaleTween();
        }


        private void CreateScaleTween()
        {
            // The previous roll's tween is destroyed first, so only one tween drives
            // characterProgress at a time.
            ClearScaleTween();

            StartScaleTween();
        }

        private void StartScaleTween()
        {
            // Rebuilding the mesh and retaking the snapshot here makes each roll start from the
            // current text. Setting hasTextChanged makes the first update copy it again.
            textComponent.ForceMeshUpdate();
            cachedMeshInfoVertexData = textInfo.CopyMeshInfoVertexData();
            hasTextChanged = true;

            float duration = scaleSpeed;

            GoTweenConfig tweenConfig = new GoTweenConfig();
            
            tweenConfig.easeType = easeType;

            // Drives characterProgress up to the last character's index; with 10 characters it
            // ends at 9.
            tweenConfig.intProp("characterProgress", textInfo.characterCount - 1);

            tweenConfig.onUpdate(OnTweenUpdate);

            // Without ping-pong the progress only rises, so ResetProgress puts it back to 0 when
            // the roll ends.
            if (pingPong == false)
                tweenConfig.onComplete(ResetProgress);
            else
            {
                // Ping-pong runs two half-length legs, out to the last character and back. The
                // whole roll therefore still takes scaleSpeed and ends where it started.
                tweenConfig.loopType = GoLoopType.PingPong;
                tweenConfig.setIterations(2);
                duration = duration / 2;
            }

            scaleTween = Go.to(this, duration , tweenConfig);
        }


        public void ResetProgress(AbstractGoTween tween)
        {
            characterProgress = 0;
        }


        /// <summary>
        /// Runs on every tween update: the inherited ProcessAllCharacters runs first, then every
        /// material's arrays are pushed to its mesh.
        /// </summary>
        public void OnTweenUpdate(AbstractGoTween tween)
        {
            // Check if Text has changed before proceeding with updating to new geometry
            if (hasTextChanged)
            {
                cachedMeshInfoVertexData = textInfo.CopyMeshInfoVertexData();
                hasTextChanged = false;
            }

            ProcessAllCharacters();


            // Update Geometry
            for (int i = 0; i < textInfo.meshInfo.Length; i++)
            {
                textInfo.meshInfo[i].mesh.vertices = textInfo.meshInfo[i].vertices;
                textInfo.meshInfo[i].mesh.uv = textInfo.meshInfo[i].uvs0;
                textInfo.meshInfo[i].mesh.colors32 = textInfo.meshInfo[i].colors32;

                textComponent.UpdateGeometry(textInfo.meshInfo[i].mesh, i);
            }

        }


        private void ClearScaleTween()
        {
            if (scaleTween != null)
            {
                scaleTween.destroy();
                scaleTween = null;
            }
        }

        private void ClearScaleTimerTween()
        {
            if (scaleTimerTween != null)
            {
                scaleTimerTween.destroy();
                scaleTimerTween = null;
            }
        }

        /// <summary>
        /// Both tweens are destroyed along with the component, so their callbacks stop reaching it.
        /// </summary>
        private void OnDestroy()
        {
            ClearScaleTween();
            ClearScaleTimerTween();
        }


        protected override void ProcessCharacter(int index)
        {
            // Get a reference to the current character
            TMP_CharacterInfo charInfo = textInfo.characterInfo[index];

            // Check if the character is visible
            if (charInfo.isVisible == false)
                return;

            int materialIndex = charInfo.materialReferenceIndex;
  
            int vertexIndex = charInfo.vertexIndex;
            Vector3[] cachedVertices = cachedMeshInfoVertexData[materialIndex].vertices;

            // Calculate the center point of the character.
            float pivotX = Mathf.LerpUnclamped(cachedVertices[vertexIndex + 0].x, cachedVertices[vertexIndex + 2].x, anchor.x);
            // LerpUnclamped lets anchor go past 0..1 and puts the pivot outside the glyph;
            // anchor.x 1.5 lands half a width beyond vertex 2.
            float pivotY = Mathf.LerpUnclamped(charInfo.baseLine, charInfo.ascender, anchor.y);

            Vector3 charMidBasline = new Vector3(pivotX, pivotY, 0);

            Vector3[] vertices = textInfo.meshInfo[materialIndex].vertices;

            // Determine the bottom baseline scale pivot of the character.
            vertices[vertexIndex + 0] = cachedVertices[vertexIndex + 0] - charMidBasline;
            vertices[vertexIndex + 1] = cachedVertices[vertexIndex + 1] - charMidBasline;
            vertices[vertexIndex + 2] = cachedVertices[vertexIndex + 2] - charMidBasline;
            vertices[vertexIndex + 3] = cachedVertices[vertexIndex + 3] - charMidBasline;

            // Distance in characters from the roll's current index, the same on either side of it.
            int lastCharacterInEffect = Mathf.Abs(index - characterProgress);
      
            float scaleFactor = 0;

            // Check if character should be scaled
            if (lastCharacterInEffect <= scaleWidth)
                scaleFactor = 1;
            else if (lastCharacterInEffect <= scaleFalloff)
            {
                // Only reached when the distance is above scaleWidth and at most scaleFalloff, so
                // the divisor is never zero. With width 2 and falloff 4, distance 3 gives 1 - 1/2
                // = 0.5, and distance 4 gives 0.
                scaleFactor = 1 - ((float)(lastCharacterInEffect - scaleWidth) / (float)(scaleFalloff - scaleWidth));
                // SmoothStep keeps 0, 0.5 and 1 where they are and flattens the ramp near both
                // ends.
                scaleFactor = Mathf.SmoothStep(0, 1, scaleFactor);
            }
            
            // Generate scale offset per character
            float rangeScale = (scaleRangeX.y - scaleRangeX.x);
            rangeScale *= scaleFactor;

            // Factor 0 gives scaleRangeX.x and factor 1 scaleRangeX.y: 0.8 and 1.2 with the
            // defaults. The same holds for Y.
            float scaleX = scaleRangeX.x + rangeScale;

            rangeScale = (scaleRangeY.y - scaleRangeY.x);
            rangeScale *= scaleFactor;

            // With factor 0.5 and the default ranges, each axis gets 0.8 + 0.4 × 0.5 = 1.0.
            float scaleY = scaleRangeY.x + rangeScale;

            matrix = Matrix4x4.TRS(new Vector3(0f, 0f, 0f), Quaternion.identity, new Vector3(scaleX, scaleY, 0));


            // The quad is scaled while the pivot sits at the origin and is then moved back, so it
            // grows around the pivot.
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

            // UVs and colors are restored from the snapshot because OnTweenUpdate assigns the
            // whole working arrays to the mesh.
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
