/*
 * Renders a radial blur for the attached camera: each frame it checks shader support, passes the
 * blur amount and center to the material, then blits through it. If the shader is unsupported, the
 * frame is copied unchanged. Enable and Disable toggle the component.
 */
using UnityEngine;

namespace Pellabex.Effects
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(Camera))]
	public class RadialBlur : UnityStandardAssets.ImageEffects.PostEffectsBase, IPostEffect
	{
		public Vector2 centerScreenPoint;

		public Vector2 blurAmount;

		private Material material;

		public Shader shader;

		public RadialBlur()
		{
		}

		public void OnDisable()
		{
		}

		public override bool CheckResources()
		{
			CheckSupport(false);
			this.material = this.CheckShaderAndCreateMaterial(this.shader, this.material);
			if (!this.isSupported)
			{
				base.ReportAutoDisable();
			}
			return this.isSupported;
		}

		private void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			if (!this.CheckResources())
			{
				// Copying without the material keeps the camera output from going blank.
				Graphics.Blit(source, destination);
				return;
			}
			// Only x and y carry values; the shader reads them from a four-component vector.
			this.material.SetVector("_BlurRadius4", new Vector4(this.blurAmount.x, this.blurAmount.y, 0f, 0f));
			this.material.SetVector("_Center", new Vector4(this.centerScreenPoint.x, this.centerScreenPoint.y, 0f, 0f));
			Graphics.Blit(source, destination, this.material);
		}

		public void Clear()
		{

		}

		public void Disable()
		{ 
			enabled = false;
		}

		public void Enable()
		{
			enabled = true;
        }
    }
}
