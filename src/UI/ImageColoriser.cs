/*
 * Recolours a UI Image through a colouriser shader. Unity's UI asks GetModifiedMaterial for a copy
 * of the image's base material, and this component sets one or two replacement maps and their
 * colour pairs on that copy. SetColors and SetMaps only write the serialized settings. The second
 * pair is written only while useSecondMap is set.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Pellabex.Utils;

namespace Pellabex.UI
{
	[RequireComponent(typeof(Image))]
	[ExecuteInEditMode]
	public class ImageColoriser : MonoBehaviour, IMaterialModifier
	{
		[SerializeField]
		private ColourisingSettings settings1;
		[SerializeField]
		private ColourisingSettings settings2;
		[SerializeField]
		private bool useSecondMap;

		Material modifiedMaterial;
		/// <summary>
		/// Static, so every instance shares one shader, which is looked up on the first Awake.
		/// </summary>
		private static Shader colouriserShader;

		private void Awake()
		{
			if ( colouriserShader == null )
			{
				colouriserShader = Shader.Find(ShaderNames.UiColouriser);
			}

			// Each instance assigns its own new material to the image, and that material becomes
			// the base material passed to GetModifiedMaterial.
			Material material = new Material(colouriserShader);

			Image image = GetComponent<Image>();
			image.material = material;
		}

		public void SetColors(Color color1A, Color color1B, Color color2A, Color color2B)
		{
			this.settings1.colorA = color1A;
			this.settings1.colorB = color1B;

			if (this.useSecondMap)
			{
				this.settings2.colorA = color2A;
				this.settings2.colorB = color2B;
			}
		}

		public void SetMaps(Texture colorMap1, Texture colorMap2)
		{
			this.settings1.map = colorMap1;

			if (this.useSecondMap)
			{
				this.settings2.map = colorMap2;
			}
		}

		public Material GetModifiedMaterial(Material baseMaterial)
		{
			// Each call destroys the copy made by the previous call, so only one copy stays alive.
			// DestroyImmediate is used outside play mode, because ExecuteInEditMode runs this in
			// the editor.
			if (this.modifiedMaterial != null)
			{
				if (Application.isPlaying)
				{
					Destroy(this.modifiedMaterial);
				}
				else
				{
					DestroyImmediate(this.modifiedMaterial);
				}
			}

			this.modifiedMaterial = new Material(baseMaterial);

			if (this.useSecondMap)
			{
				// The keyword is enabled whenever useSecondMap is set, even when the second map is
				// null.
				this.modifiedMaterial.EnableKeyword(ShaderKeywords.USE_SECOND_MAP);
			}

			// The colours are applied only with a map. A null map leaves the shader's own values
			// for these properties.
			if (this.settings1.map != null)
			{
				this.modifiedMaterial.SetTexture(ShaderPropertyIDs._ReplaceMap1, this.settings1.map);
				this.modifiedMaterial.SetColor(ShaderPropertyIDs._Replace1A, this.settings1.colorA);
				this.modifiedMaterial.SetColor(ShaderPropertyIDs._Replace1B, this.settings1.colorB);
			}

			if (this.useSecondMap && this.settings2.map != null)
			{
				this.modifiedMaterial.SetTexture(ShaderPropertyIDs._ReplaceMap2, this.settings2.map);
				this.modifiedMaterial.SetColor(ShaderPropertyIDs._Replace2A, this.settings2.colorA);
				this.modifiedMaterial.SetColor(ShaderPropertyIDs._Replace2B, this.settings2.colorB);
			}

			return this.modifiedMaterial;
		}

		[System.Serializable]
		public class ColourisingSettings
		{
			public Texture map;
			public Color colorA = Color.white;
			public Color colorB = Color.white;
		}
	}
}
