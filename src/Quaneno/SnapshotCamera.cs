/*
 * Captures one blurred, vignetted still of the fight camera. CreateSnapshot clears any earlier
 * image, enables this camera's object and sets a flag. On the next OnRenderImage the fight camera
 * renders into a screen-sized texture, which is downsampled, blurred over repeated passes and
 * vignetted. The result is then blitted to the output each frame until ClearSnapshot releases it.
 * Activate must run first to set the camera and shared camera data.
 */
namespace Pellabex.Quaneno
{
	using UnityEngine;

	[RequireComponent(typeof(Camera))]
	public class SnapshotCamera : MonoBehaviour
	{
		private Camera snapshotCamera;

		[SerializeField]
		private Material blurMaterial;
		private RenderTexture renderTexture;
		private CameraData cameraData;

		// Blur.
		[Range(0.0f, 10.0f)]
		public float blurSize = 3.0f;

		[Range(1, 4)]
		public int blurIterations = 2;

		[Range(0, 2)]
		public int downsample = 1;

		// State.
		private bool takeSnapshot;

		private void OnDisable()
		{
			ClearSnapshot();
		}

		private void OnDestroy()
		{
			ClearSnapshot();
		}

		public void Activate(CameraData cameraData)
		{
			snapshotCamera = GetComponent<Camera>();
			this.cameraData = cameraData;
			ClearSnapshot();
		}

		private void OnRenderImage(RenderTexture src, RenderTexture dest)
		{
			if (takeSnapshot)
			{
				// d is the downsample scale: downsample 1 gives 1/2, so blurSize 3 becomes an
				// offset of 1.5.
				float d = 1.0f / (1.0f * (1 << downsample));
				blurMaterial.SetVector("_Parameter", new Vector4(blurSize * d, -blurSize * d, 0.0f, 0.0f));

				// Ensure created.
				if (renderTexture == null)
				{
					renderTexture = new RenderTexture(Screen.width, Screen.height, 16);
					renderTexture.Create();
				}

				// Set active render texture.
				RenderTexture activeRenderTexture = RenderTexture.active;
				RenderTexture.active = renderTexture;

				// Get correct camera settings.
				cameraData.EnableSharedCamera(true);

				// Render to the active render texture.
				cameraData.fightCamera.targetTexture = renderTexture;
				cameraData.fightCamera.Render();

				// Blur it and apply vignette.
				ApplyBlur();
				ApplyVignette();

				// Switch back to camera render.
				RenderTexture.active = activeRenderTexture;
				// Clearing targetTexture sends the fight camera back to rendering on screen.
				cameraData.fightCamera.targetTexture = null;

				// Restore camera settings once finished.
				cameraData.DisableSharedCamera(false);
			}

			// Runs on every frame, not only the capture frame, so the stored image keeps being
			// shown.
			Graphics.Blit(renderTexture, dest);
			takeSnapshot = false;
		}

		public void CreateSnapshot()
		{
			ClearSnapshot();
			snapshotCamera.gameObject.SetActive(true);
			takeSnapshot = true;
		}

		private void ApplyBlur()
		{
			// Initial texture that is a downsampled version of the render texture.
			int rtW = renderTexture.width >> downsample;
			int rtH = renderTexture.height >> downsample;
			float d = 1.0f / (1.0f * (1 << downsample));
			RenderTexture buffer = RenderTexture.GetTemporary(rtW, rtH, 0, renderTexture.format);
			buffer.filterMode = FilterMode.Bilinear;

			// Blit the original blurMaterial to the downsampled version.
			Graphics.Blit(renderTexture, buffer, blurMaterial, 0);

			for (int i = 0; i < blurIterations; i++)
			{
				// Each iteration widens the sample offset by one more unit, so later passes spread
				// the blur further.
				float iterationOffset = i * 1.0f;

				int passIndex = 0;

				// Blit to a smaller texture using the blurMaterial.
				blurMaterial.SetVector("_Parameter", new Vector4(blurSize * d + iterationOffset, -blurSize * d - iterationOffset, 0.0f, 0.0f));
				RenderTexture buffer2 = RenderTexture.GetTemporary(rtW, rtH, 0, renderTexture.format);
				buffer2.filterMode = FilterMode.Bilinear;
				// Material passes 1 and 2 alternate, releasing each old temporary so only one
				// buffer is held between steps.
				Graphics.Blit(buffer, buffer2, blurMaterial, 1 + passIndex);
				RenderTexture.ReleaseTemporary(buffer);
				buffer = buffer2;

				buffer2 = RenderTexture.GetTemporary(rtW, rtH, 0, renderTexture.format);
				buffer2.filterMode = FilterMode.Bilinear;
				Graphics.Blit(buffer, buffer2, blurMaterial, 2 + passIndex);
				RenderTexture.ReleaseTemporary(buffer);
				buffer = buffer2;
			}

			// Hope this HAS to be here.
			renderTexture.DiscardContents();
			Graphics.Blit(buffer, renderTexture);

			RenderTexture.ReleaseTemporary(buffer);
		}

		private void ApplyVignette()
		{
			// The two-argument Blit draws into the active target, which is still renderTexture
			// here.
			Graphics.Blit(renderTexture, blurMaterial, 5);
		}

		public void ClearSnapshot()
		{
			if (snapshotCamera != null)
			{
				snapshotCamera.gameObject.SetActive(false);
			}

			// The early returns skip the shared-camera reset when no snapshot exists or Activate
			// never set cameraData.
			if (renderTexture == null)
			{
				return;
			}

			renderTexture.DiscardContents();
			renderTexture.Release();
			renderTexture = null;

			if (cameraData == null)
			{
				return;
			}

			cameraData.EnableSharedCamera(false);
		}
	}
}
