/*
 * Tracks one fighter tactic's level and XP, reading XP thresholds from the SMTactic rarity found
 * by Id in the static model, and keeps a per-class index array where -1 means not selected. Every
 * Init sets Id and Level before SetTotalXp, because SetTotalXp may check CanUpgrade, which needs
 * both.
 */
using Pellabex.Quaneno.Net;

namespace Pellabex.Quaneno
{
	public class FighterTactic
	{

		public FighterTactic ()
		{
		}

		public string Id
		{
			get;
			private set;
		}

		public int Level
		{
			get;
			private set;
		}

		public int PreviousTotalXp
		{
			get;
			private set;
		}

		public int TotalXp
		{
			get;
			set;
		}

		public int[] Indices
		{
			get;
			set;
		}

		public bool IsMaxLevel
		{
			get
			{
				return Level == Rarity.LevelXp.Length;
			}
		}

		public bool CanUpgrade
		{
			get
			{
				return !IsMaxLevel && !(TotalXp < MaxTotalXpAtCurrentLevel);
			}
		}

		/// <summary>
		/// Levels of 1 or less both map to index 0.
		/// </summary>
		public int LevelIndex
		{
			get
			{
				return (Level > 1 ? Level - 1 : 0);
			}
		}

		public SMTacticRarity Rarity
		{
			get
			{
				return StaticModelManager.GetStaticModelObject<SMTactic>(Id).Rarity;
			}
		}

		/// <summary>
		/// With LevelXp {0, 50, 120} and Level 2, Max is LevelXp[2] = 120 and Min is LevelXp[1] =
		/// 50. TotalXp 80 then displays as 30/70, and CanUpgrade stays false until TotalXp reaches
		/// 120. At Level 3 both bounds are 120.
		/// </summary>
		public int MaxTotalXpAtCurrentLevel
		{
			get
			{
				if(Level < Rarity.LevelXp.Length)
				{
					return Rarity.LevelXp[Level];
				}
				else
				{
					return Rarity.LevelXp[Rarity.LevelXp.Length - 1];
				}
			}
		}

		public int MinTotalXpAtCurrentLevel
		{
			get
			{
				if(LevelIndex < Rarity.LevelXp.Length)
				{
					return Rarity.LevelXp[LevelIndex];
				}
				else
				{
					return Rarity.LevelXp[Rarity.LevelXp.Length - 1];
				}
			}
		}

		public int XpRelativeToLevel
		{
			get
			{
				return TotalXp - MinTotalXpAtCurrentLevel;
			}
		}

		public int MaxXpRelativeToLevel
		{
			get
			{
				return MaxTotalXpAtCurrentLevel - MinTotalXpAtCurrentLevel;
			}
		}

		public string CurrentLevelXpDisplay
		{
			get
			{
				return XpRelativeToLevel.ToString() + "/" + MaxXpRelativeToLevel.ToString();
			}
		}

		public void Init(FighterTacticData data)
		{
			Id = data.id;
			Level = data.level;
			SetTotalXp(data.xp);
			Indices = data.indexes;
		}

		public void Init(GetFightFighterTacticData data)
		{
			Id = data.id;
			Level = data.level;
			SetTotalXp(data.xp);
			Indices = new int[]{ data.index };
		}
		
		public void Init(BasicFighterTacticData data)
		{
			Id = data.id;
			Level = data.level;
			// Passing false skips the upgrade marker, so this path never evaluates CanUpgrade.
			SetTotalXp(data.xp, false);
			Indices = new int[]{ data.index };
		}

		/// <summary>
		/// A new tactic starts at level 1, unselected for every class.
		/// </summary>
		public void InitNew(string id, int xp, int fighterClassCount)
		{
			Id = id;
			Level = 1;
			SetTotalXp(xp);
			Indices = new int[fighterClassCount];
			for(int i = 0; i < fighterClassCount; i++)
			{
				Indices[i] = -1;
			}
		}
		
		public bool IsSelected(int classIndex)
		{
			return Indices[classIndex] != -1;
		}

		/// <summary>
		/// Only Level changes here; the upgrade marker updates the next time ProcessUpgradeRooster
		/// runs.
		/// </summary>
		public void IncrementLevel ()
		{
			Level++;
		}

		public void ProcessUpgradeRooster(bool isUserTactic = true)
		{
			if(isUserTactic)
			{
				if(CanUpgrade)
				{
					RoosterManager.AddUpgradeRooster(RoosterMenuType.MovesMenuUpgrade, Id);
				}
				else
				{
					RoosterManager.RemoveUpgradeRooster(RoosterMenuType.MovesMenuUpgrade, Id);
				}
			}
		}

		public void AddXP(int amount)
		{
			SetTotalXp(TotalXp + amount);
		}

		/// <summary>
		/// The old total is saved before the overwrite; on the first call for a new object it is 0.
		/// </summary>
		public void SetTotalXp(int xp, bool isUserTactic = true)
		{
			PreviousTotalXp = TotalXp;
			TotalXp = xp;
			ProcessUpgradeRooster(isUserTactic);
		}
	}
}
