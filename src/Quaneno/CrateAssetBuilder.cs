/*
 * Resolves sprites and textures for reward crates and builds a crate model under a container. When
 * a reward's RankBasedImage is set, the asset id gets '_' plus the RewardType of the SMRank
 * matching the given rank (default 11); otherwise the asset is loaded as is. SetCrateModel swaps
 * the container's children for a fresh model instance, and SetColors writes two replacement
 * colours into a shared material.
 */
using Pellabex.Utils;
using Pellabex.Extensions;
using UnityEngine;
using System.Linq;

namespace Pellabex.Quaneno
{
	public static class CrateAssetBuilder
	{
        public static Sprite GetSmallSprite(this SMReward smReward, int rank = 11)
        {
            return smReward.RankBasedImage ? GetSprite(smReward.ImageSmall, rank) : smReward.ImageSmall.ToUnityAsset<Sprite>();
        }

        public static Sprite GetLargeSprite(this SMReward smReward, int rank = 11)
        {
            return smReward.RankBasedImage ? GetSprite(smReward.ImageLarge, rank) : smReward.ImageLarge.ToUnityAsset<Sprite>();
        }

        public static Sprite GetSprite(SMAsset smAsset, int rank = 11)
        {
            // Rank-based ids append '_' and the rank's RewardType, so asset Id "box" with
            // RewardType "R" loads "box_R".
            return (smAsset.Id + '_' + GetRank(rank).RewardType).ToUnityAsset<Sprite>();
        }

        public static Texture GetCrateTexture(this SMReward smReward, int rank = 11)
        {
            if (!smReward.RankBasedImage)
            {
                // A non-rank-based reward without a CrateTexture falls through to return null.
                if (smReward.CrateTexture != null)
                {
                    return smReward.CrateTexture.ToUnityAsset<Texture>();
                }
            }
            else
            {
                return (smReward.CrateTexture.Id + '_' + GetRank(rank).RewardType).ToUnityAsset<Texture>();
            }

            return null;
        }

        private static SMRank GetRank(int rank)
        {
            // First throws InvalidOperationException when no SMRank has this rank, so callers need
            // a rank present in the table.
            return StaticModelManager.GetStaticModel<SMRank>().Values.First(smr => smr.Rank == rank);
        }

		public static void SetColors (GameObject container, Color color1A, Color color1B)
		{
			SkinnedMeshRenderer renderer = container.GetComponentInChildren<UnityEngine.SkinnedMeshRenderer> ();
			// sharedMaterial is edited, so every renderer using that material changes colour too.
			Material material = renderer.sharedMaterial;

			material.SetColor (ShaderPropertyIDs._Replace1A, color1A);
			material.SetColor (ShaderPropertyIDs._Replace1B, color1B);
		}	

		public static GameObject SetCrateModel(GameObject container, string crateModel, Texture crateTexture)
		{
			container.transform.RemoveAllChildren();
			GameObject model = crateModel.ToUnityAsset<GameObject> ();
			GameObject modelInstance = GameObject.Instantiate (model);
			// Parenting with worldPositionStays false and then resetting position, rotation and
			// scale puts the model exactly at the container's origin.
			modelInstance.transform.SetParent (container.transform, false);

			modelInstance.transform.localPosition = Vector3.zero;
			modelInstance.transform.localRotation = Quaternion.identity;
			modelInstance.transform.localScale = Vector3.one;

			if (crateTexture != null) 
			    modelInstance.GetComponentInChildren<UnityEngine.SkinnedMeshRenderer>().sharedMaterial.mainTexture = crateTexture;

			return modelInstance;
		}
	}
}
