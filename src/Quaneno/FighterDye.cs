/*
 * Represents a fighter dye as an id, a name and two colours, and provides static helpers that
 * write dye colours into materials and swap those materials onto renderers. A material counts as
 * dyeable when its shader has the first replace-map property, and every helper filters on that
 * test. UpdateDyeMaterials shows the usual order: find the first dyeable material under a
 * component, write the dye colours into it, then assign it to every dyeable slot of the matching
 * renderers.
 */
using UnityEngine;
using System.Collections.Generic;
using Pellabex.Utils;

namespace Pellabex.Quaneno
{
	public class FighterDye
	{
		public string id;
		public string dyeName;

		public Color primaryColor = Color.white;
		public Color secondaryColor = Color.white;

		public const string DEFAULT_DYE_ID = "default";

		public FighterDye(SMDye smDye)
		{
			id = smDye.Id;
			// Both colours are built with alpha forced to 1.
			primaryColor = ColorUtils.FromArray(smDye.Color0, 1f);
			secondaryColor = ColorUtils.FromArray(smDye.Color1, 1f);

			dyeName = smDye.Name.Id;
		}

		public FighterDye(string id, Color primaryColor, Color secondaryColor)
		{
			this.id = id;
			this.primaryColor = primaryColor;
			this.secondaryColor = secondaryColor;
		}

		/// <summary>
		/// Each read returns a new white-on-white instance, so a caller may change it without
		/// affecting others.
		/// </summary>
		public static FighterDye Default
		{
			get
			{
				return new FighterDye(DEFAULT_DYE_ID, Color.white, Color.white);
			}
		}

		public static Material CreateDyeMaterial(Material source, FighterDye dyeA)
		{
			// Working on a copy keeps the dye colours off the source asset.
			Material material = new Material(source);

			ApplyDyeToMaterial(material, dyeA);

			return material;
		}

		public static Material CreateDyeMaterial(Material source, FighterDye dyeA, FighterDye dyeB)
		{
			Material material = new Material(source);

			ApplyDyeToMaterial(material,dyeA,dyeB);

			return material;
		}

		public static void ApplyDyeToMaterial(Material material, FighterDye dyeA)
		{
			material.SetColor(ShaderPropertyIDs._Replace1A, dyeA.primaryColor);
			material.SetColor(ShaderPropertyIDs._Replace1B, dyeA.secondaryColor);
		}

		public static void ApplyDyeToMaterial(Material material, FighterDye dyeA, FighterDye dyeB)
		{
			// Writes the first dye into the first pair of replace slots, then the second dye into
			// the second pair.
			ApplyDyeToMaterial(material,dyeA);

			material.SetColor(ShaderPropertyIDs._Replace2A, dyeB.primaryColor);
			material.SetColor(ShaderPropertyIDs._Replace2B, dyeB.secondaryColor);
		}

		public static bool IsColourisingMaterial(Material material)
		{
			return material.HasProperty(ShaderPropertyIDs._ReplaceMap1);
		}
		
		public static void ApplyDyeMaterial(List<Renderer> renderers, Material material)
		{
			foreach (Renderer renderer in renderers)
			{
				// Only skinned mesh renderers in the list are changed; all others are skipped.
				if(! (renderer is SkinnedMeshRenderer)) continue;
				
				ApplyDye(renderer, material);
			}
		}

		public static void ApplyDyeMaterial<T>(Component target, Material material) where T:Renderer
		{
			Component[] renderers = target.GetComponentsInChildren(typeof(T));
			foreach (Component component in renderers)
			{
				T renderer = component as T;
				ApplyDye(renderer, material);
			}
		}

		static void ApplyDye(Renderer renderer, Material material)
		{
			// Unity's sharedMaterials getter returns an array, so slots are replaced in that array
			// and then assigned back to the renderer.
			Material[] sharedMaterials = renderer.sharedMaterials;
			for (int i = 0; i < sharedMaterials.Length; i++)
			{
				if (IsColourisingMaterial(sharedMaterials[i]))
					sharedMaterials[i] = material;
			}
			renderer.sharedMaterials = sharedMaterials;
		}

		public static List<Material> GetDyeMaterials<T>(Component target) where T:Renderer
		{
			List<Material> materials = new List<Material>();
			Component[] renderers = target.GetComponentsInChildren(typeof(T));
			foreach (Component component in renderers)
			{
				T renderer = component as T;
				Material[] sharedMaterials = renderer.sharedMaterials;
				for (int i = 0; i < sharedMaterials.Length; i++)
				{
					if (IsColourisingMaterial(sharedMaterials[i]))
						materials.Add(sharedMaterials[i]);
				}
			}
			return materials;
		}

		/// <summary>
		/// Returns the first dyeable shared material in child renderer order, or null when there is
		/// none.
		/// </summary>
		public static Material GetDyeMaterial<T>(Component target) where T:Renderer
		{
			Component[] renderers = target.GetComponentsInChildren(typeof(T));
			foreach (Component component in renderers)
			{
				T renderer = component as T;
				Material[] sharedMaterials = renderer.sharedMaterials;
				for (int i = 0; i < sharedMaterials.Length; i++)
				{
					if (IsColourisingMaterial(sharedMaterials[i]))
						return sharedMaterials[i];
				}
			}
			return null;
		}

		public static void EnableColourising<T>(Component target) where T:Renderer
		{
			Component[] renderers = target.GetComponentsInChildren(typeof(T));
			foreach (Component component in renderers)
			{
				T renderer = component as T;
				Material[] sharedMaterials = renderer.sharedMaterials;
				for (int i = 0; i < sharedMaterials.Length; i++)
				{
					// The keyword is set on shared materials, so every renderer using the same
					// material is affected.
					if (IsColourisingMaterial(sharedMaterials[i]))
						sharedMaterials[i].EnableKeyword(ShaderKeywords.COLORISE);
				}
			}
		}

		public static void DisableColourising<T>(Component target) where T:Renderer
		{
			Component[] renderers = target.GetComponentsInChildren(typeof(T));
			foreach (Component component in renderers)
			{
				T renderer = component as T;
				Material[] sharedMaterials = renderer.sharedMaterials;
				for (int i = 0; i < sharedMaterials.Length; i++)
				{
					if (IsColourisingMaterial(sharedMaterials[i]))
						sharedMaterials[i].DisableKeyword(ShaderKeywords.COLORISE);
				}
			}
		}

		public static void UpdateDyeMaterials<T>(Component target, FighterDye dye) where T:Renderer
		{
			Material material = GetDyeMaterial<T>(target);
			if (material == null)
				return;

			// The found material is already in a shared slot, so the new colours show on every
			// renderer using it; reassigning then puts it into all other dyeable slots.
			ApplyDyeToMaterial(material, dye);
			ApplyDyeMaterial<T>(target, material);
		}
	}
}
