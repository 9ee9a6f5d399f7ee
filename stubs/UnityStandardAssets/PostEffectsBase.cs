// Stand-in for Unity Standard Assets' PostEffectsBase (image effects): support checks and material creation.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class PostEffectsBase : MonoBehaviour
	{
		protected bool isSupported = true;

		public virtual bool CheckResources()
		{
			return isSupported;
		}

		protected bool CheckSupport(bool needDepth)
		{
			isSupported = true;
			return true;
		}

		// Reuses the given material when it already uses the shader; no shader makes the effect unsupported.
		protected Material CheckShaderAndCreateMaterial(Shader shader, Material materialToCreate)
		{
			if (shader == null)
			{
				isSupported = false;
				return null;
			}
			if (materialToCreate != null && materialToCreate.shader == shader)
			{
				return materialToCreate;
			}
			return new Material(shader) { hideFlags = HideFlags.DontSave };
		}

		protected void ReportAutoDisable()
		{
			Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
		}
	}
}
