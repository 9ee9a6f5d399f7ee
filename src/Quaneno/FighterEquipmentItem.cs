/*
 * Wraps one piece of fighter equipment, joining server data (id, level, xp, selection) with its
 * static SMEquipment to expose level stats, XP progress, tag-filtered combat modifiers and
 * per-class attachment data. Each constructor picks the SMEquipmentLevel for the 1-based level. It
 * then builds a dictionary of FighterEquipmentItemClass keyed by fighter class id, or by GENERIC
 * when the equipment names no classes. Items built from FighterEquipmentData or reward data are
 * user items: they keep one selection flag per class and add or remove an upgrade marker through
 * RoosterManager when XP or level changes. The other two constructors make non-user items with one
 * selection flag and no marker handling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Pellabex.Assets;
using Pellabex;
using Pellabex.Utils;

using Pellabex.Quaneno;
using Pellabex.Quaneno.Net;

namespace Pellabex.Quaneno
{
	public class FighterEquipmentItem
	{
		/// <summary>
		/// Per-class attachment data for the current level, replaced by
		/// ProcessEquipmentFighterClass after a level change.
		/// </summary>
		private Dictionary<string, FighterEquipmentItemClass> fighterEquipmentItemClass; 
		/// <summary>
		/// One selection flag per fighter class index, allocated only for user items.
		/// </summary>
		private bool[] userSelected;
		/// <summary>
		/// The single selection flag of a non-user item, used whatever class index is asked for.
		/// </summary>
		private bool selected;
		/// <summary>
		/// Decides whether IsSelected reads userSelected and whether ProcessUpgradeRooster does
		/// anything.
		/// </summary>
		private bool isUser;

		public const string GENERIC = "generic";

		/// <summary>
		/// Builds a non-user item from fight data, where an index above -1 means the item is
		/// equipped.
		/// </summary>
		public FighterEquipmentItem (GetFightFighterEquipmentData fighterEquipmentData, SMEquipment smEquipment)
		{
			Id = fighterEquipmentData.id;
			EquipmentType = smEquipment.Type;
			SmEquipmentRarity = smEquipment.Rarity;
			IsTypeDefault = smEquipment.TypeDefault;

			isUser = false;
			selected = fighterEquipmentData.index > -1;

			InitialSelected = smEquipment.InitialSelected;
			Rewardable = smEquipment.Rewardable;

			SmEquipment = smEquipment;
			// Levels is 0-based and the level is 1-based, so level 1 maps to Levels[0], and a
			// level of 0 or above Levels.Length throws.
			SmEquipmentLevel = smEquipment.Levels[fighterEquipmentData.level - 1];

			IconId = SmEquipmentLevel.Image.Id;

			fighterEquipmentItemClass = new Dictionary<string, FighterEquipmentItemClass>();

			// With no fighter class list, the item is generic and uses the level's first class
			// entry. Otherwise class i pairs with the level's FighterClasses[i], so the level
			// needs at least as many entries, and a repeated class id makes Dictionary.Add throw.
			if(smEquipment.FighterClass == null)
			{
				GenericItem = true;

				var levelClass = SmEquipmentLevel.FighterClasses[0];
				fighterEquipmentItemClass.Add(FighterEquipmentItem.GENERIC, new FighterEquipmentItemClass(levelClass, EquipmentType));
			}
			else
			{
				GenericItem = false;

				for(int i = 0; i < smEquipment.FighterClass.Length; i++)
				{
					var levelClass = SmEquipmentLevel.FighterClasses[i];
					fighterEquipmentItemClass.Add(smEquipment.FighterClass[i].Id, new FighterEquipmentItemClass(levelClass, EquipmentType));
				}
			}

			// isUser is false here, so this call changes nothing.
			ProcessUpgradeRooster();
		}

		/// <summary>
		/// Builds a user item from the player's own inventory data, taking Level and TotalXp from
		/// the server.
		/// </summary>
		public FighterEquipmentItem (FighterEquipmentData fighterEquipmentData, SMEquipment smEquipment)
		{
			Id = fighterEquipmentData.id;
			EquipmentType = smEquipment.Type;

			Level = fighterEquipmentData.level;
			TotalXp = fighterEquipmentData.xp;

			SmEquipmentRarity = smEquipment.Rarity;
			IsTypeDefault = smEquipment.TypeDefault;

			isUser = true;

			// Each indexes entry belongs to one fighter class, and a value above -1 marks the item
			// as selected for that class.
			userSelected = new bool[fighterEquipmentData.indexes.Length];

			for(int i = 0; i < fighterEquipmentData.indexes.Length; i++)
			{
				userSelected[i] = fighterEquipmentData.indexes[i] > -1;
			}

			InitialSelected = smEquipment.InitialSelected;
			int levelIndex = Level - 1;

			SmEquipment = smEquipment;
			SmEquipmentLevel = smEquipment.Levels[levelIndex];

			IconId = SmEquipmentLevel.Image.Id;

			fighterEquipmentItemClass = new Dictionary<string, FighterEquipmentItemClass>();

			if(smEquipment.FighterClass == null)
			{
				GenericItem = true;

				var levelClass = SmEquipmentLevel.FighterClasses[0];
				fighterEquipmentItemClass.Add(FighterEquipmentItem.GENERIC, new FighterEquipmentItemClass(levelClass, EquipmentType));
			}
			else
			{
				GenericItem = false;

				for(int i = 0; i < smEquipment.FighterClass.Length; i++)
				{
					var levelClass = SmEquipmentLevel.FighterClasses[i];
					fighterEquipmentItemClass.Add(smEquipment.FighterClass[i].Id, new FighterEquipmentItemClass(levelClass, EquipmentType));
				}
			}

			// Runs only after Level, TotalXp and SmEquipmentLevel are set, because CanUpgrade
			// reads all three.
			ProcessUpgradeRooster();
		}

		public FighterEquipmentItem (BasicFighterEquipmentData fighterEquipmentData, SMEquipment smEquipment)
		{
			Id = fighterEquipmentData.id;
			EquipmentType = smEquipment.Type;
			SmEquipmentRarity = smEquipment.Rarity;
			IsTypeDefault = smEquipment.TypeDefault;

			isUser = false;
			selected = fighterEquipmentData.index > -1;

			InitialSelected = smEquipment.InitialSelected;

			SmEquipment = smEquipment;
			SmEquipmentLevel = smEquipment.Levels[fighterEquipmentData.level - 1];

			IconId = SmEquipmentLevel.Image.Id;

			fighterEquipmentItemClass = new Dictionary<string, FighterEquipmentItemClass>();

			if(smEquipment.FighterClass == null)
			{
				GenericItem = true;

				var levelClass = SmEquipmentLevel.FighterClasses[0];
				fighterEquipmentItemClass.Add(FighterEquipmentItem.GENERIC, new FighterEquipmentItemClass(levelClass, EquipmentType));
			}
			else
			{
				GenericItem = false;

				for(int i = 0; i < smEquipment.FighterClass.Length; i++)
				{
					var levelClass = SmEquipmentLevel.FighterClasses[i];
					fighterEquipmentItemClass.Add(smEquipment.FighterClass[i].Id, new FighterEquipmentItemClass(levelClass, EquipmentType));
				}
			}

			ProcessUpgradeRooster();
		}
		
		/// <summary>
		/// Builds a user item for a reward with nothing selected; userSelected gets classCount
		/// entries, so Select and IsSelected accept class indexes 0 to classCount - 1.
		/// </summary>
		public FighterEquipmentItem (FighterRewardEquipmentData fighterRewardEquipmentData, SMEquipment smEquipment, int classCount)
		{
			Id = fighterRewardEquipmentData.id;
			EquipmentType = smEquipment.Type;
			Level = fighterRewardEquipmentData.level;
			TotalXp = fighterRewardEquipmentData.xp;
			
			SmEquipmentRarity = smEquipment.Rarity;
			IsTypeDefault = smEquipment.TypeDefault;
			
			isUser = true;
			selected = false;

			userSelected = new bool[classCount];
			for(int i = 0; i < classCount; i++)
			{
				userSelected[i] = false;
			}
			
			InitialSelected = smEquipment.InitialSelected;
			
			SmEquipment = smEquipment;
			SmEquipmentLevel = smEquipment.Levels[fighterRewardEquipmentData.level - 1];
			
			IconId = SmEquipmentLevel.Image.Id;
			
			fighterEquipmentItemClass = new Dictionary<string, FighterEquipmentItemClass>();
			
			if(smEquipment.FighterClass == null)
			{
				GenericItem = true;
				
				var levelClass = SmEquipmentLevel.FighterClasses[0];
				fighterEquipmentItemClass.Add(FighterEquipmentItem.GENERIC, new FighterEquipmentItemClass(levelClass, EquipmentType));
			}
			else
			{
				GenericItem = false;
				
				for(int i = 0; i < smEquipment.FighterClass.Length; i++)
				{
					var levelClass = SmEquipmentLevel.FighterClasses[i];
					fighterEquipmentItemClass.Add(smEquipment.FighterClass[i].Id, new FighterEquipmentItemClass(levelClass, EquipmentType));
				}
			}
			
			ProcessUpgradeRooster();
		}

		public string Id
		{
			get;
			private set;
		}

		public bool GenericItem
		{
			get;
			private set;
		}

		public int EquipmentType
		{
			get;
			private set;
		}

		public bool IsTypeDefault
		{
			get;
			private set;
		}

		public string IconId
		{
			get;
			private set;
		}

		public string EquipmentName
		{
			get
			{
				return SmEquipmentLevel.Name.Id;
			}
		}

		public string EquipmentDescription
		{
			get
			{
				return LocalisationManager.GetLocale(SmEquipmentLevel.Description.Id);
			}
		}

		public bool InitialSelected
		{
			get;
			private set;
		}

		public int Level
		{
			get;
			private set;
		}

		/// <summary>
		/// The 0-based position of Level in the Levels and LevelXp arrays.
		/// </summary>
		public int LevelIndex
		{
			get
			{
				return (Level - 1);
			}
		}

		public int PreviousXp
		{
			get;
			private set;
		}

		public int TotalXp
		{
			get;
			private set;
		}

		/// <summary>
		/// XP earned inside the current level. For example, with LevelXp {0, 100, 250}, three
		/// levels, Level 2 and TotalXp 180, MinXpAtLevel is LevelXp[1] = 100, so this gives 80.
		/// </summary>
		public int CurrentXpAtLevel
		{
			get
			{
				return (TotalXp - MinXpAtLevel);
			}
		}

		public int MinXpAtLevel
		{
			get
			{
				return SmEquipmentRarity.LevelXp[LevelIndex];
			}
		}

		/// <summary>
		/// The next level's entry, LevelXp[Level], is this level's ceiling, which is 250 in the
		/// example above. At max level the current entry is used instead, so the span becomes zero.
		/// </summary>
		public int MaxXpAtLevel
		{
			get
			{
				return IsMaxLevel ? SmEquipmentRarity.LevelXp[LevelIndex] : SmEquipmentRarity.LevelXp[Level];
			}
		}

		/// <summary>
		/// The cost of upgrading from the current level, or 0 once LevelIndex runs past the cost
		/// table.
		/// </summary>
		public int UpgradeCost
		{
			get
			{
				return LevelIndex < SmEquipmentRarity.UpgradeSoftCurrencyCost.Length ?
					SmEquipmentRarity.UpgradeSoftCurrencyCost[LevelIndex] : 0;
			}
		}

		/// <summary>
		/// Measured against the number of static levels, not the length of LevelXp.
		/// </summary>
		public bool IsMaxLevel
		{
			get
			{
				return Level >= SmEquipment.Levels.Length;
			}
		}

		/// <summary>
		/// True once the XP inside the level reaches the level's span. In the example above the
		/// span is 150, so TotalXp 180 gives false and TotalXp 250 gives true.
		/// </summary>
		public bool CanUpgrade
		{
			get
			{
				return !IsMaxLevel && !(CurrentXpAtLevel < (MaxXpAtLevel - MinXpAtLevel));
			}
		}

		public bool Rewardable
		{
			get;
			private set;
		}

		public bool Acquired
		{
			get;
			set;
		}

		public float BlockingDamageModifier
		{
			get
			{
				return SmEquipmentLevel.BlockingDamage;
			}
		}

		public float SpecialChargeModifier
		{
			get
			{
				return SmEquipmentLevel.SpecialCharge;
			}
		}

		public float BlockDurationModifier
		{
			get
			{
				return SmEquipmentLevel.BlockDuration;
			}
		}

		public float BlockStunDurationModifier
		{
			get
			{
				return SmEquipmentLevel.BlockStunDuration;
			}
		}

		public float DefensiveTacticDurationModifier
		{
			get
			{
				return SmEquipmentLevel.DefensiveTacticDuration;
			}
		}

		/// <summary>
		/// The defensive tactic duration has no tag list, so it applies to every tactic.
		/// </summary>
		public float GetDefensiveTacticDurationModifier(string[] tags)
		{
			return SmEquipmentLevel.DefensiveTacticDuration;
		}

		/// <summary>
		/// The level's damage bonus when it has no tags or shares one with the tactic, else 0.
		/// </summary>
		public float GetDamageModifier(string[] tags)
		{
			return TagsMatch(SmEquipmentLevel.DamageTags, tags) ? SmEquipmentLevel.Damage : 0f;
		}

		/// <summary>
		/// The level's resistance (negative lowers damage taken) when it has no tags or shares one
		/// with the tactic, else 0.
		/// </summary>
		public float GetResistanceModifier(string[] tags)
		{
			return TagsMatch(SmEquipmentLevel.ResistanceTags, tags) ? SmEquipmentLevel.Resistance : 0f;
		}

		/// <summary>
		/// A null item tag list makes the bonus apply to every tactic, and a tactic with null tags
		/// matches only such untagged bonuses. Otherwise one shared tag is enough; for example,
		/// item tags {a} against tactic tags {b, a} match.
		/// </summary>
		private static bool TagsMatch(string[] itemTags, string[] tacticTags)
		{
			if (itemTags == null)
			{
				return true;
			}
			if (tacticTags == null)
			{
				return false;
			}
			return Array.Exists(itemTags, tag => Array.IndexOf(tacticTags, tag) > -1);
		}

		public float ParryChanceModifier
		{
			get
			{
				return SmEquipmentLevel.ParryChance;
			}
		}

		public int HealthModifier
		{
			get
			{
				return SmEquipmentLevel.Health;
			}
		}

		public float SpeedModifier
		{
			get
			{
				return SmEquipmentLevel.Speed;
			}
		}

		public float BotModifier
		{
			get
			{
				return SmEquipmentLevel.Bot;
			}
		}

		public bool UseFighterDye
		{
			get
			{
				return SmEquipmentLevel.Colourise;
			}
		}

		/// <summary>
		/// Every read builds a new FighterDye from the level's two colour arrays, with alpha fixed
		/// at 1.
		/// </summary>
		public FighterDye DefaultDye
		{
			get
			{
				return new FighterDye("default",
				                      ColorUtils.FromArray(SmEquipmentLevel.DefaultColor1, 1.0f),
				                      ColorUtils.FromArray(SmEquipmentLevel.DefaultColor2, 1.0f));
			}
		}

		public SMEquipment SmEquipment
		{
			get;
			private set;
		}

		public SMEquipmentLevel SmEquipmentLevel
		{
			get;
			private set;
		}

		public SMEquipmentRarity SmEquipmentRarity
		{
			get;
			private set;
		}

		/// <summary>
		/// PreviousXp is captured before TotalXp is overwritten, so the old total stays readable
		/// after the change.
		/// </summary>
		public void SetXp(int newXp)
		{
			PreviousXp = TotalXp;
			TotalXp = newXp;

			ProcessUpgradeRooster();
		}

		/// <summary>
		/// Only user items track upgrade markers. Types 0, 1 and 2 pick the head, armour and weapon
		/// upgrade menus, and any other type keeps the head menu default. The marker keyed by Id is
		/// then added or removed to match CanUpgrade at the time of the call.
		/// </summary>
		public void ProcessUpgradeRooster()
		{
			if(isUser)
			{
				RoosterMenuType roosterMenuType = RoosterMenuType.HeadEquipMenuUpgrade;
				switch(SmEquipment.Type)
				{
				case 0:
					roosterMenuType = RoosterMenuType.HeadEquipMenuUpgrade;
					break;
				case 1:
					roosterMenuType = RoosterMenuType.ArmorEquipMenuUpgrade;
					break;
				case 2:
					roosterMenuType = RoosterMenuType.WeaponEquipMenuUpgrade;
					break;
				}
				
				if(CanUpgrade)
				{
					RoosterManager.AddUpgradeRooster(roosterMenuType, Id);
				}
				else
				{
					RoosterManager.RemoveUpgradeRooster(roosterMenuType, Id);
				}
			}
		}

		/// <summary>
		/// Raises the level by one without touching TotalXp. The new SmEquipmentLevel must be
		/// loaded before the class dictionary is rebuilt, because the rebuild reads it. The marker
		/// is refreshed last, against the new level's XP bounds. Calling this at max level makes
		/// the Levels lookup throw.
		/// </summary>
		public void IncLevel()
		{
			Level++;

			SmEquipmentLevel = SmEquipment.Levels[Level - 1];

			ProcessEquipmentFighterClass();
			ProcessUpgradeRooster();
		}
		/// <summary>
		/// Replaces the dictionary rather than clearing it, using the same generic-or-per-class
		/// rule as the constructors.
		/// </summary>
		private void ProcessEquipmentFighterClass()
		{
			fighterEquipmentItemClass = new Dictionary<string, FighterEquipmentItemClass>();
		
			if(SmEquipment.FighterClass == null)
			{
				GenericItem = true;
				
				var levelClass = SmEquipmentLevel.FighterClasses[0];
				fighterEquipmentItemClass.Add(FighterEquipmentItem.GENERIC, new FighterEquipmentItemClass(levelClass, EquipmentType));
			}
			else
			{
				GenericItem = false;
				
				for(int i = 0; i < SmEquipment.FighterClass.Length; i++)
				{
					var levelClass = SmEquipmentLevel.FighterClasses[i];
					fighterEquipmentItemClass.Add(SmEquipment.FighterClass[i].Id, new FighterEquipmentItemClass(levelClass, EquipmentType));
				}
			}
		}

		/// <summary>
		/// Returns the texture as AssetManager gives it; unlike the model, particle and material
		/// helpers, this one makes no new instance.
		/// </summary>
		public static Texture GetTexture(FighterEquipmentItemClass equipmentItem)
		{
			return AssetManager.GetUnityAsset<Texture>(equipmentItem.TextureAssetId);
		}
		
		/// <summary>
		/// Instantiates a new copy of the model prefab on each call, and the caller is responsible
		/// for destroying it.
		/// </summary>
		public static GameObject GetModel(FighterEquipmentItemClass equipmentItem)
		{
			var m = equipmentItem.ModelAssetId.ToUnityAsset<GameObject>();
			return GameObject.Instantiate(m);
		}
		/// <summary>
		/// Likewise instantiates a new particle system object on each call.
		/// </summary>
		public static GameObject GetParticleSystem(FighterEquipmentItemClass equipmentItem)
		{
			var ps = equipmentItem.ParticleSystemAssetId.ToUnityAsset<GameObject>();
			return GameObject.Instantiate(AssetManager.GetUnityAsset<GameObject>(equipmentItem.ParticleSystemAssetId));
		}
		/// <summary>
		/// Returns a new Material copied from the loaded one, so changes to it leave the loaded
		/// asset untouched.
		/// </summary>
		public static Material GetMaterial(FighterEquipmentItemClass equipmentItemClass)
		{
			var m = AssetManager.GetUnityAsset<Material>(equipmentItemClass.MaterialAssetId);
			return new Material(m);
		}

		public float[] GetRarityColor ()
		{
			return SmEquipmentRarity.RarityColor;
		}

		/// <summary>
		/// Select and Deselect write userSelected, which only user items allocate.
		/// </summary>
		public void Select(int classIndex)
		{
			userSelected[classIndex] = true;
		}
		
		public void Deselect(int classIndex)
		{
			userSelected[classIndex] = false;
		}
		
		/// <summary>
		/// User items answer per class, while non-user items return their single flag whatever
		/// classIndex is passed.
		/// </summary>
		public bool IsSelected(int classIndex)
		{
			return isUser ? userSelected[classIndex] : selected;
		}

		/// <summary>
		/// Throws KeyNotFoundException for a class the item lacks, and generic items are stored
		/// only under GENERIC.
		/// </summary>
		public FighterEquipmentItemClass GetFighterEquipmentItemClass(string classId)
		{
			return fighterEquipmentItemClass[classId];
		}
		  
		/// <summary>
		/// Generic items count as available for every class id.
		/// </summary>
		public bool AvailableForClass(string classId)
		{
			return GenericItem || fighterEquipmentItemClass.ContainsKey(classId);
		}
	}
}
