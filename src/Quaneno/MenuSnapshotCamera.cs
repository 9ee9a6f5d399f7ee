/*
 * Freezes the fight scene into two screen-sized render textures and composites them over this
 * object's own camera output. Activate must run before any snapshot: it caches the attached Camera
 * and builds a hidden, disabled child camera copied from the fight camera. CreateSnapshot either
 * redirects the fight camera into a background texture (simple pass) or enables this object and
 * flags the next OnRenderImage to capture: the fight camera renders only the background layer into
 * one texture and the child camera only the fighter layer into another. Every later frame blits
 * the background, then the fighter layer faded through fadeMaterial, to the screen; ClearSnapshot
 * undoes this and releases the textures.
 */
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno {
	[RequireComponent(typeof(Camera))]
	public class MenuSnapshotCamera : MonoBehaviour {

		[SerializeField]
		private Material fadeMaterial;

		[SerializeField]
		private bool userSimplePass;

		private Camera menuTransitionCamera;
		private RenderTexture bgRenderTexture;
		private CameraData cameraData;
		/// <summary>
		/// Set by CreateSnapshot and cleared at the end of the next FadePass, so capture happens on
		/// one frame only.
		/// </summary>
		private bool takeSnapshot;
		private Camera fighterSnapshotCamera;
		private GameObject fighterSnapshotCameraGo;
		private RenderTexture fgRenderTexture;
		/// <summary>
		/// Unscaled seconds since the capture frame; drives the fade amount.
		/// </summary>
		private float tick = 0f;
		/// <summary>
		/// Fight camera culling mask saved before a capture and written back by ClearSnapshot.
		/// </summary>
		private int previousCullingMask = 1 << 17 | 1 << 8 | 1;

		#region Unity lifecycle

		/// <summary>
		/// Disabling or destroying the object restores the fight camera and releases both textures.
		/// </summary>
		void OnDisable() {
			ClearSnapshot();
		}

		void OnDestroy() {
			ClearSnapshot();
		}

		#endregion

		/// <summary>
		/// menuTransitionCamera comes from GetComponent, so its GameObject is this one, and the
		/// ClearSnapshot at the end deactivates it.
		/// </summary>
		public void Activate(CameraData cameraData) {
			menuTransitionCamera = GetComponent<Camera>();
			this.cameraData = cameraData;

			// The child camera is created once and reused; HideAndDontSave keeps it out of the
			// hierarchy and out of saves, and it stays disabled so it only renders through the
			// explicit Render call in FadePass.
			if (fighterSnapshotCameraGo == null) {
				fighterSnapshotCameraGo = new GameObject("fight_snap_camera");
				fighterSnapshotCameraGo.hideFlags = HideFlags.HideAndDontSave;
				fighterSnapshotCameraGo.transform.SetParent(transform, false);
				fighterSnapshotCameraGo.transform.localPosition = Vector3.zero;
				fighterSnapshotCameraGo.transform.localRotation = Quaternion.identity;
				fighterSnapshotCamera = fighterSnapshotCameraGo.AddComponent<Camera>();
				fighterSnapshotCamera.CopyFrom(cameraData.fightCamera);
				fighterSnapshotCamera.cullingMask = 1 << 0;
				fighterSnapshotCamera.clearFlags = CameraClearFlags.Depth;
				fighterSnapshotCamera.depth = cameraData.fightCamera.depth + 1;
				fighterSnapshotCamera.enabled = false;

			}

			ClearSnapshot();
		}

		#region Render image

		void OnRenderImage(RenderTexture src, RenderTexture dest) {
			if (userSimplePass) {
				return;
			}
			// FadePass changes RenderTexture.active, so the previous target is saved and put back
			// afterwards.
			var olddestRenderTexture = RenderTexture.active;
			FadePass(dest, olddestRenderTexture);
			RenderTexture.active = olddestRenderTexture;
		}

		/// <summary>
		/// Sends the fight camera's output into bgRenderTexture with only the background layer,
		/// saving the old mask for ClearSnapshot.
		/// </summary>
		void SimplePass() {
			cameraData.EnableSharedCamera(true);
			// use layers to ensure we only render fight background
			previousCullingMask = cameraData.fightCamera.cullingMask;
			cameraData.fightCamera.targetTexture = bgRenderTexture;
			cameraData.fightCamera.cullingMask = 1 << 8;
		}

		void FadePass(RenderTexture dest, RenderTexture o) {
			// Capture runs on the frame after CreateSnapshot; textures take the screen size at
			// that moment and are reused if already allocated.
			if (takeSnapshot) {
				tick = 0f;
				if (bgRenderTexture == null) {
				bgRenderTexture = new RenderTexture(Screen.width, Screen.height, 16);
				bgRenderTexture.Create();
				}
				if (fgRenderTexture == null) {
					fgRenderTexture = new RenderTexture(Screen.width, Screen.height, 16);
					fgRenderTexture.Create();
				}

				// Clear the buffers
				RenderTexture.active = bgRenderTexture;
				// Clears colour only, to transparent, leaving depth alone.
				GL.Clear(false, true, Color.clear);

				// The shared camera is on only for the two Render calls and switched off again
				// afterwards.
				cameraData.EnableSharedCamera(true);

				// Bg camera
			    previousCullingMask = cameraData.fightCamera.cullingMask;
				cameraData.fightCamera.targetTexture = bgRenderTexture;
			    // Use layers to ensure we only render the fight background
			    cameraData.fightCamera.cullingMask = 1 << 8; 
				cameraData.fightCamera.Render();
			    cameraData.fightCamera.targetTexture = null;

			    RenderTexture.active = fgRenderTexture;
			    GL.Clear(false, true, Color.clear);

			    fighterSnapshotCamera.enabled = true;
				// Recopied on each capture so the child camera matches the fight camera's current
				// pose; mask, clear flags and depth are set again because CopyFrom overwrites
				// them.
				fighterSnapshotCamera.CopyFrom(cameraData.fightCamera);
				fighterSnapshotCamera.cullingMask = 1 << 0; // Fighter layer
				fighterSnapshotCamera.clearFlags = CameraClearFlags.Depth;
				fighterSnapshotCamera.depth = cameraData.fightCamera.depth + 1;
				fighterSnapshotCamera.targetTexture = fgRenderTexture;
			    fighterSnapshotCamera.Render();
			    fighterSnapshotCamera.targetTexture = null;

			    cameraData.DisableSharedCamera();
			    RenderTexture.active = o;
			}

			// Example: tick 0 gives amount 1, tick 0.25 s gives 0.5, and from 0.5 s on it stays at
			// 0.
			fadeMaterial.SetFloat(ShaderPropertyIDs._Amount, 1f - Mathf.Clamp01(tick * 2));
			// Background is copied into a temporary target first, the fighter layer is drawn over
			// it through fadeMaterial, and the result goes to dest.
			var temp = RenderTexture.GetTemporary(Screen.width, Screen.height, 16);
			RenderTexture.active = temp;
			Graphics.Blit(bgRenderTexture, temp);
			Graphics.Blit(fgRenderTexture, temp, fadeMaterial);
			Graphics.Blit(temp, dest);
			RenderTexture.ReleaseTemporary(temp);
			takeSnapshot = false;

			tick += Time.unscaledDeltaTime;
		}

		#endregion

		/// <summary>
		/// Clearing first also deactivates this object; the capture path reactivates it so
		/// OnRenderImage runs again.
		/// </summary>
		public void CreateSnapshot() {
			ClearSnapshot();
			if (userSimplePass) {
				SimplePass();
			}
			else {
				menuTransitionCamera.gameObject.SetActive(true);
				takeSnapshot = true;
			}
		}

		/// <summary>
		/// The null checks let this run before Activate, as it can from OnDisable. Textures freed
		/// here are reallocated on the next capture.
		/// </summary>
		public void ClearSnapshot() {
			if (menuTransitionCamera != null) {
				menuTransitionCamera.gameObject.SetActive(false);
			}
			if (cameraData != null) {
				cameraData.EnableSharedCamera(false);
				cameraData.fightCamera.cullingMask = previousCullingMask;
			}

			if (bgRenderTexture != null) {
				bgRenderTexture.DiscardContents();
				bgRenderTexture.Release();
				bgRenderTexture = null;
			}

			if (fgRenderTexture != null) {
				fgRenderTexture.DiscardContents();
				fgRenderTexture.Release();
				fgRenderTexture = null;
			}
		}
	}
}
