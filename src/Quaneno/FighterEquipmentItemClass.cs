/*
 * Holds one fighter class's attachment data for an equipment level: asset ids for the model,
 * texture, extra material and particle system, plus the bones and offsets used to attach it. The
 * constructor copies everything from an SMEquipmentLevelFighterClass and turns the position,
 * rotation and scale arrays into Vector3 values.
 */
using UnityEngine;

using Pellabex;
using Pellabex.Utils;

namespace Pellabex.Quaneno
{
	public class FighterEquipmentItemClass
	{
		public FighterEquipmentItemClass (SMEquipmentLevelFighterClass equipmentClass, int equipmentType)
		{
			EquipmentType = equipmentType;

			ModelAssetId = equipmentClass.Asset.Id;
			// Texture, extra material and particle system are optional, and a missing one leaves
			// its id null.
			TextureAssetId = equipmentClass.Texture != null ? equipmentClass.Texture.Id : null;
			MaterialAssetId = equipmentClass.ExtraMaterial != null ? equipmentClass.ExtraMaterial.Id : null;

			PrimaryBoneId = equipmentClass.AttachBone;
			PrimaryPosition = Vector3Utils.FromArray(equipmentClass.Position, Vector3.zero);
			PrimaryRotation = Vector3Utils.FromArray(equipmentClass.Rotation, Vector3.zero);
			PrimaryScale = Vector3Utils.FromArray(equipmentClass.Scale, Vector3.one);

			UseSecondaryBone = equipmentClass.UseBone2;

			// Secondary values are filled only when UseSecondaryBone is true. Otherwise they keep
			// their defaults: bone 0 and zero vectors, including a zero scale.
			if(UseSecondaryBone)
			{
				SecondaryBoneId = equipmentClass.AttachBone2;
				SecondaryPosition = Vector3Utils.FromArray(equipmentClass.Position2, Vector3.zero);
				SecondaryRotation = Vector3Utils.FromArray(equipmentClass.Rotation2, Vector3.zero);
				SecondaryScale = Vector3Utils.FromArray(equipmentClass.Scale2, Vector3.one);
			}

			ParticleSystemAssetId = equipmentClass.ParticleSystem != null ? equipmentClass.ParticleSystem.Id : null;
			UseMeshEmitter = equipmentClass.UseMeshEmitter;
		}

		public int EquipmentType
		{
			get;
			private set;
		}

		public int PrimaryBoneId
		{
			get;
			private set;
		}
		public Vector3 PrimaryPosition
		{
			get;
			private set;
		}
		public Vector3 PrimaryRotation
		{
			get;
			private set;
		}
		public Vector3 PrimaryScale
		{
			get;
			private set;
		}

		public bool UseSecondaryBone
		{
			get;
			private set;
		}

		public int SecondaryBoneId
		{
			get;
			private set;
		}
		public Vector3 SecondaryPosition
		{
			get;
			private set;
		}
		public Vector3 SecondaryRotation
		{
			get;
			private set;
		}
		public Vector3 SecondaryScale
		{
			get;
			private set;
		}

		public string ModelAssetId
		{
			get;
			private set;
		}
		public string TextureAssetId
		{
			get;
			private set;
		}
		public string ParticleSystemAssetId
		{
			get;
			private set;
		}

		public bool UseMeshEmitter
		{
			get;
			private set;
		}

		public string MaterialAssetId
		{
			get;
			private set;
		}
	}
}
