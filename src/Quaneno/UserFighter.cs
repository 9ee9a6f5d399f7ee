/*
 * Holds a client-side model of one fighter. It is built by one of three Init overloads from a
 * network payload and then kept current through setters. Init resolves dye, emote and equipment
 * ids against static models into runtime objects, and picks DyeA and DyeB by matching against
 * Dye0Id and Dye1Id. Per-class state lives in parallel arrays, ClassIds, Dye0Ids and Dye1Ids,
 * indexed by ClassIndex, which SetClass, GetDyesForClass and UpdateClassDyes read and write. Level
 * XP helpers look up SMLevel entries under keys built as "level_" plus a level number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pellabex.Utils;

namespace Pellabex.Quaneno
{
  /// <summary>
  /// Mutable fighter state with no thread guarding. Lists and arrays assigned from payloads or
  /// other fighters are shared by reference, not copied.
  /// </summary>
  public class UserFighter
  {
    public int Id { get; private set; }
    public string ClassId { get; private set; }
    public string Dye0Id { get; private set; }
    public string Dye1Id { get; private set; }
    public int ClassIndex { get; private set; }
    public string[] Dye0Ids { get; private set; }
    public string[] Dye1Ids { get; private set; }
    /// <summary>
    /// Kept as a field because AddFighterClass passes it by ref to Array.Resize, which a property
    /// cannot be.
    /// </summary>
    public string[] ClassIds;
    public int Xp { get; private set; }
    public int Level { get; private set; }
    public int Rank { get; private set; }
    public int MaxRank { get; private set; }
    public int RankPoints { get; private set; }
    public int Elo { get; private set; }
    public int Victories { get; private set; }
    public int Loses { get; private set; }
    public int Draws { get; private set; }
    public string Name;

    /// <summary>
    /// Derived on each read, so it always matches the three counters. For example, 10 victories, 4
    /// losses and 1 draw gives 15.
    /// </summary>
    public int TotalFights => Victories + Loses + Draws;

    public int VictoryRewardPoints { get; private set; }
    /// <summary>
    /// Set only by SetVictoryPoints, which moves the old VictoryRewardPoints here. No Init overload
    /// touches it.
    /// </summary>
    public int PreviousVictoryRewardPoints { get; private set; }
    public DateTime VictoryRewardDate { get; private set; }
    /// <summary>
    /// The reward date plus the "victory_reward_timeout" config value read as milliseconds. For
    /// example, 3600000 gives one hour later.
    /// </summary>
    public DateTime VictoryRewardCooldownDate { get; private set; }
    public bool HasVictoryRewardDate { get; private set; }


    public bool DisableDyes { get; set; }
    public SMAsset OverrideAlbedoTexture { get; set; }

    public List<FighterDye> Dyes { get; private set; }
    /// <summary>
    /// Public field that UpdateTactics replaces wholesale. HasTactic, GetTactic and AddTactic
    /// require it to be non-null.
    /// </summary>
    public List<FighterTactic> tactics;
    public List<FighterEmote> Emotes { get; private set; }
    public List<FighterEquipmentItem> EquipmentItems { get; private set; }

    /// <summary>
    /// Assigned in Init and SetClass only when an owned dye's id matches. Neither clears them
    /// first, so a miss keeps the previous value.
    /// </summary>
    public FighterDye DyeA { get; set; }
    public FighterDye DyeB { get; set; }

    /// <summary>
    /// Leaves every list and array null, so an Init overload must run before any lookup, class or
    /// equipment method.
    /// </summary>
    public UserFighter()
    {
    }

    /// <summary>
    /// Full-profile overload and the only one that fills Dye0Ids, Dye1Ids and the emotes. Null
    /// arrays in the payload yield empty lists. DisableDyes and OverrideAlbedoTexture are left as
    /// they were.
    /// </summary>
    public void Init(Net.FighterData data, string name)
    {
      Name = name;

      Id         = data.id;
      ClassId    = data.classId;
      Dye0Id     = data.dye0Id;
      Dye1Id     = data.dye1Id;
      Dye0Ids    = data.dye0Ids;
      Dye1Ids    = data.dye1Ids;
      ClassIndex = data.classIndex;
      ClassIds   = data.classIds;

      Xp       = data.xp;
      Level    = data.level;
      Rank     = data.rank;
      MaxRank  = data.maxRank;
      RankPoints = data.rankPoints;
      Elo    = data.elo;
      Victories = data.victories;
      Loses = data.loses;
      Draws = data.draws;

      VictoryRewardPoints       = data.victoryRewardPoints;
      // With no stored date, VictoryRewardDate becomes DateTime.MinValue converted to UTC and the
      // flag is false. The cooldown is still computed from that value.
      HasVictoryRewardDate = data.HasVictoryRewardDate;
      VictoryRewardDate    = data.VictoryRewardUtcDateTime;
      VictoryRewardCooldownDate = VictoryRewardDate.Add(TimeSpan.FromMilliseconds(Convert.ToDouble(ConfigManager.GetConfig<int>("victory_reward_timeout"))));

      tactics = new List<FighterTactic>();

      if(data.tactics != null)
      {
        // The list is new, so index i of tactics lines up with index i of data.tactics. That lets
        // each tactic be added first and initialised through tactics[i].
        for (int i = 0; i < data.tactics.Length; ++i)
        {
          tactics.Add(new FighterTactic());
          tactics[i].Init(data.tactics[i]);
        }
      }

      Dyes = new List<FighterDye>();

      if (data.dyes != null)
      {
        for (int i = 0; i < data.dyes.Length; ++i)
        {
          var FighterDyeData = data.dyes[i];
          // Looks each owned dye up in the SMDye static model by id and builds a FighterDye from
          // the model's two color arrays.
          var dye = StaticModelManager.GetStaticModel<SMDye>()[FighterDyeData.id];
          var fighterDye = new FighterDye(dye.Id, ColorUtils.FromArray(dye.Color0), ColorUtils.FromArray(dye.Color1));
          
          // The two checks are independent, so if Dye0Id equals Dye1Id the same FighterDye object
          // becomes both DyeA and DyeB.
          if (FighterDyeData.id == Dye0Id)
            DyeA = fighterDye;
          
          if (FighterDyeData.id == Dye1Id)
            DyeB = fighterDye;

          Dyes.Add(fighterDye);
        }
      }

      Emotes = new List<FighterEmote>();

      if(data.emotes != null)
      {
        for (int i = 0; i < data.emotes.Length; ++i)
        {
          var emoteData = data.emotes[i];
          var emote = StaticModelManager.GetStaticModel<SMEmote>()[emoteData.id];
          // Keeps the payload's index with each emote model.
          var fighterEmote = new FighterEmote(emote, emoteData.index);
          Emotes.Add(fighterEmote);
        }
      }

      EquipmentItems = new List<FighterEquipmentItem>();
      
      if(data.equipments != null)
      {
        for (int i = 0; i < data.equipments.Length; ++i)
          EquipmentItems.Add( new FighterEquipmentItem(data.equipments[i], StaticModelManager.GetStaticModelObject<SMEquipment>(data.equipments[i].id)));
      }
    }

    /// <summary>
    /// Unlike the other two overloads, this one iterates dyes, tactics and equipments without null
    /// checks, so each array must be present. MaxRank and the per-class dye arrays are not
    /// assigned, and Emotes ends up empty.
    /// </summary>
    public void Init(Net.GetFightFighterData data, string name)
    {
      Name = name;

      Id = data.id;
      ClassId = data.classId;
      Dye0Id = data.dye0Id;
      Dye1Id = data.dye1Id;
      // A one-element class list at index 0 lets UnlockedFighter and ClassIds[ClassIndex] work for
      // the single class the payload names.
      ClassIndex = 0;
      ClassIds = new[] { ClassId };

      Xp = data.xp;
      Level = data.level;
      Rank = data.rank;
      RankPoints = data.rankPoints;
      Elo = data.elo;
      Victories = data.victories;
      Loses = data.loses;
      Draws = data.draws;

      Dyes = new List<FighterDye>();
      for (int i = 0; i < data.dyes.Length; ++i)
      {
        var FighterDyeData = data.dyes[i];
        var dye = StaticModelManager.GetStaticModel<SMDye>()[FighterDyeData.id];
        var fighterDye = new FighterDye(dye.Id, ColorUtils.FromArray(dye.Color0), ColorUtils.FromArray(dye.Color1));
        if (FighterDyeData.id == Dye0Id)
          DyeA = fighterDye;
        if (FighterDyeData.id == Dye1Id)
          DyeB = fighterDye;

        Dyes.Add(fighterDye);
      }

      tactics = new List<FighterTactic>();
      foreach(var t in data.tactics)
      {
        var tactic = new FighterTactic();
        tactic.Init(t);
        tactics.Add(tactic);
      }

      Emotes = new List<FighterEmote>();
      EquipmentItems = new List<FighterEquipmentItem>();
      for (int i = 0; i < data.equipments.Length; ++i)
      {
        var equipmentData = data.equipments[i];
        var equipmentModel= StaticModelManager.GetStaticModel<SMEquipment>()[equipmentData.id];
        var equipmentFighterItem = new FighterEquipmentItem(equipmentData, equipmentModel);
        EquipmentItems.Add(equipmentFighterItem);
      }
    }

    /// <summary>
    /// Null-tolerant like the FighterData overload. It is the only overload that copies DisableDyes
    /// and OverrideAlbedoTexture. Emotes stay empty, and Dye0Ids and Dye1Ids are not assigned.
    /// </summary>
    public void Init(Net.BasicFighterData data, string name)
    {
      Name = name;
      Id = data.id;
      ClassId = data.classId;
      Dye0Id = data.dye0Id;
      Dye1Id = data.dye1Id;
      ClassIndex = 0;
      ClassIds = new[] { ClassId };
      Xp = data.xp;
      Level = data.level;
      Rank = data.rank;
      MaxRank = data.maxRank;
      RankPoints = data.rankPoints;
      Elo = data.elo;
      Victories = data.victories;
      Loses = data.loses;
      Draws = data.draws;

      tactics = new List<FighterTactic>();
      if(data.tactics != null)
      {
        foreach (var t in data.tactics)
        {
          var tactic = new FighterTactic();
          tactic.Init(t);
          tactics.Add(tactic);
        }
      }

      Dyes = new List<FighterDye>();

      DisableDyes = data.disableDyes;

      if(data.dyes != null)
      {
        for (int i = 0; i < data.dyes.Length; ++i)
        {
          var FighterDyeData = data.dyes[i];
          var dye = StaticModelManager.GetStaticModel<SMDye>()[FighterDyeData.id];
          var fighterDye = new FighterDye(dye.Id, ColorUtils.FromArray(dye.Color0), ColorUtils.FromArray(dye.Color1));
          
          if (FighterDyeData.id == Dye0Id)
            DyeA = fighterDye;
          
          if (FighterDyeData.id == Dye1Id) 
            DyeB = fighterDye;

          Dyes.Add(fighterDye);
        }
      }

      Emotes = new List<FighterEmote>();

      EquipmentItems = new List<FighterEquipmentItem>();
      
      if(data.equipments != null)
      {
        for (int i = 0; i < data.equipments.Length; ++i)
        {
          var equipmentData = data.equipments[i];
          var equipmentModel= StaticModelManager.GetStaticModel<SMEquipment>()[equipmentData.id];
          var equipmentFighterItem = new FighterEquipmentItem(equipmentData, equipmentModel);
          EquipmentItems.Add(equipmentFighterItem);
        }
      }

      OverrideAlbedoTexture = data.overrideAlbedoTexture;
    }

    public void SetXp(int xp)
    {
      Xp = xp;
    }

    public void SetLevel(int level)
    {
      Level = level;
    }

    /// <summary>
    /// Treats the number of SMLevel entries as the top level. For example, with 30 entries, Level
    /// 30 or above counts as max.
    /// </summary>
    public bool IsMaxLevel()
    {
      var smLevels = StaticModelManager.GetStaticModel<SMLevel>();

      int maxLevel = smLevels.Count;

      return Level >= maxLevel;
    }

    /// <summary>
    /// Returns 0 at Level 1 or below. Otherwise it returns the threshold of the level below; for
    /// example, Level 5 reads "level_4".
    /// </summary>
    public int PrevLevelXp()
    {
      if (Level > 1)
      {
        var prevLevelSm = StaticModelManager.GetStaticModelObject<SMLevel>("level_" + (Level - 1));

        return prevLevelSm.Xp;
      }

      return 0;
    }

    public int MinLevelXp()
    {
      var currentLevelSm = StaticModelManager.GetStaticModelObject<SMLevel>("level_" + Level);

      return currentLevelSm.Xp;
    }

    /// <summary>
    /// At max level there is no next entry, so it falls back to the current level's threshold.
    /// </summary>
    public int NextLevelXp()
    {
      if (IsMaxLevel())
      {
        var currentLevelSm = StaticModelManager.GetStaticModelObject<SMLevel>("level_" + Level);

        return currentLevelSm.Xp;
      }

      var nextLevelSm = StaticModelManager.GetStaticModelObject<SMLevel>("level_" + (Level + 1));

      return nextLevelSm.Xp;
    }

    /// <summary>
    /// The XP span of the current level. For example, level_3 Xp 200 and level_4 Xp 350 give 150,
    /// and at max level the span is 0.
    /// </summary>
    public int MaxLevelXp()
    {
      var currentLevelSm = StaticModelManager.GetStaticModelObject<SMLevel>("level_" + Level);

      return NextLevelXp() - currentLevelSm.Xp;
    }

    public void SetMaxRank(int maxRank)
    {
      MaxRank = maxRank;
    }
    
    public void SetRank(int rank)
    {
      Rank = rank;
    }

    public void SetRankPoints(int rankPoints)
    {
      RankPoints = rankPoints;
    }

    public void SetElo(int elo)
    {
      Elo = elo;
    }

    public void SetVictories(int victories)
    {
      Victories = victories;
    }

    public void SetLosses(int losses)
    {
      Loses = losses;
    }

    public void SetDraws(int draws)
    {
      Draws = draws;
    }

    public bool UnlockedFighter(string id)
    {
      foreach(var classId in ClassIds)
      {
        if(classId == id)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Walks SMFighterClass in the static model's enumeration order and unlocks at most one class
    /// per call. It skips classes already owned and classes with Rank greater than UnlockRank. For
    /// example, Rank 15 against UnlockRank 20 unlocks that class, while Rank 25 against 20 skips
    /// it. It returns the new id, or an empty string when nothing qualifies.
    /// </summary>
    public string UpdateUnlockedFighters()
    {
      var classes = StaticModelManager.GetStaticModel<SMFighterClass>();

      foreach (var c in classes)
      {
        var sm = c.Value;

        if (UnlockedFighter(sm.Id) || Rank > sm.UnlockRank) 
          continue;
        
        AddFighterClass(sm.Id);
        
        return sm.Id;
      }

      return string.Empty;
    }

    /// <summary>
    /// Stores the caller's list itself, so later changes to either are shared.
    /// </summary>
    public void UpdateTactics(List<FighterTactic> data)
    {
      tactics = data;
    }

    /// <summary>
    /// Copies the array references rather than their contents. After this, UpdateClassDyes on
    /// either fighter writes into arrays both of them see.
    /// </summary>
    public void UpdateDyeIds(UserFighter data)
    {
      Dye0Id = data.Dye0Id;
      Dye1Id = data.Dye1Id;
      Dye0Ids = data.Dye0Ids;
      Dye1Ids = data.Dye1Ids;
    }

    public void UpdateEquipment(List<FighterEquipmentItem> data)
    {
      EquipmentItems = data;
    }

    /// <summary>
    /// Grows ClassIds by one and appends, with no duplicate check. Dye0Ids and Dye1Ids are not
    /// grown, so they can end up shorter than ClassIds.
    /// </summary>
    public void AddFighterClass(string newClassId)
    {
      Array.Resize(ref ClassIds, ClassIds.Length+1);

      ClassIds[ClassIds.Length - 1] = newClassId;
    }

    /// <summary>
    /// HasTactic, GetTactic, HasEquipment and GetEquipment scan linearly and stop at the first id
    /// match. The Get methods return null when nothing matches.
    /// </summary>
    public bool HasTactic(string id)
    {
      foreach(var tactic in tactics)
      {
        if(tactic.Id == id)
          return true;
      }

      return false;
    }

    public FighterTactic GetTactic(string id)
    {
      foreach(var tactic in tactics)
      {
        if(tactic.Id == id)
          return tactic;
      }

      return null;
    }

    public bool HasEquipment(string id)
    {
      foreach(var equipmentItem in EquipmentItems)
      {
        if(equipmentItem.Id == id)
          return true;
      }
      return false;
    }

    public FighterEquipmentItem GetEquipment(string id)
    {
      foreach(var equipmentItem in EquipmentItems)
      {
        if(equipmentItem.Id == id)
          return equipmentItem;
      }

      return null;
    }

    public void AddTactic(FighterTactic tactic)
    {
      tactics.Add(tactic);
    }

    /// <summary>
    /// Finds the SMRank whose Rank property equals the fighter's current Rank.
    /// </summary>
    public SMRank GetRankSM()
    {
      return StaticModelManager.GetStaticModelObjectByProperty<SMRank>("Rank", Rank);
    }

    public string GetRankId()
    {
      var rankSM = StaticModelManager.GetStaticModelObjectByProperty<SMRank>("Rank", Rank);
			
      return rankSM.Id;
    }

    /// <summary>
    /// index must be valid for ClassIds, Dye0Ids and Dye1Ids. When no owned dye matches a stored
    /// id, the old DyeA or DyeB stays in place.
    /// </summary>
    public void SetClass(int index)
    {
      ClassId    = ClassIds[index];
      ClassIndex = index;

      foreach(var dye in Dyes)
      {
        if(dye.id == Dye0Ids[ClassIndex])
          DyeA = dye;

        if(dye.id == Dye1Ids[ClassIndex])
          DyeB = dye;
      }
    }

    /// <summary>
    /// Reads without changing state. Unlike SetClass, it starts both outputs at null, so a missing
    /// dye comes back as null instead of a stale value.
    /// </summary>
    public void GetDyesForClass(int classIndex, out FighterDye dyeA, out FighterDye dyeB)
    {
      dyeA = null;
      dyeB = null;

      foreach(var dye in Dyes)
      {
        if(dye.id == Dye0Ids[classIndex])
          dyeA = dye;

        if(dye.id == Dye1Ids[classIndex])
          dyeB = dye;
      }
    }

    /// <summary>
    /// Saves the current DyeA and DyeB ids into the active class slot. Both must be non-null, and
    /// ClassIndex must fit both arrays.
    /// </summary>
    public void UpdateClassDyes()
    {
      Dye0Ids[ClassIndex] = DyeA.id;
      Dye1Ids[ClassIndex] = DyeB.id;
    }

    public void SetVictoryPoints(int victoryPoints)
    {
      PreviousVictoryRewardPoints = VictoryRewardPoints;
      VictoryRewardPoints         = victoryPoints;
    }

    /// <summary>
    /// Marking the date as present also recomputes the cooldown from the same
    /// "victory_reward_timeout" config that Init uses.
    /// </summary>
    public void SetVictoryRewardDate(DateTime date)
    {
      VictoryRewardDate         = date;
      VictoryRewardCooldownDate = VictoryRewardDate.Add(TimeSpan.FromMilliseconds(Convert.ToDouble(ConfigManager.GetConfig<int>("victory_reward_timeout"))));
      HasVictoryRewardDate = true;
    }

    public List<FighterEquipmentInstance> GetSelectedEquipmentItemsForCurrentClass()
    {
      return GetSelectedEquipmentItemsForClass(ClassIndex, ClassId, DyeA);
    }

    /// <summary>
    /// Keeps only owned items that are available for classId and selected at classIndex. Generic
    /// items resolve their class data under "generic". Dyeable items take the passed dye, and the
    /// rest take their own DefaultDye. Default items then fill any equipment type still missing.
    /// </summary>
    public List<FighterEquipmentInstance> GetSelectedEquipmentItemsForClass(int classIndex, string classId, FighterDye dye)
    {
      var fighterEquipmentItemClasses = new List<FighterEquipmentInstance>();

      for(int i = 0; i < EquipmentItems.Count; ++i)
      {
        var fighterEquipmentItem = EquipmentItems[i];

        if(!fighterEquipmentItem.AvailableForClass(classId))
          continue;

        if(!fighterEquipmentItem.IsSelected(classIndex))
          continue;

        var fighterEquipmentItemClass = fighterEquipmentItem.GetFighterEquipmentItemClass(fighterEquipmentItem.GenericItem ? "generic" : classId);
        if(fighterEquipmentItem.UseFighterDye)
          fighterEquipmentItemClasses.Add( new FighterEquipmentInstance(fighterEquipmentItemClass, fighterEquipmentItem.UseFighterDye, dye));
        else
          fighterEquipmentItemClasses.Add( new FighterEquipmentInstance(fighterEquipmentItemClass, fighterEquipmentItem.UseFighterDye, fighterEquipmentItem.DefaultDye));
      }

      AppendDefaultEquipmentItems(fighterEquipmentItemClasses, classIndex, classId);

      return fighterEquipmentItemClasses;
    }

    /// <summary>
    /// A default is added undyed with FighterDye.Default, built from its first level's first
    /// fighter class. Added defaults join source, so a later default of an already-covered type is
    /// skipped.
    /// </summary>
    public void AppendDefaultEquipmentItems(List<FighterEquipmentInstance> source, int classIndex, string classId)
    {
      var defaultEquipmentItems = GetDefaultEquipmentItemsForClass(classId);

      foreach(var defaultItem in defaultEquipmentItems)
      {
        // True when no existing item has the default item's type; then the default is added.
        bool lacksDefaultItemType = source.All(item => item.FighterEquipmentItemClass.EquipmentType != defaultItem.Type);

        if(lacksDefaultItemType)
          source.Add( new FighterEquipmentInstance(new FighterEquipmentItemClass(defaultItem.Levels[0].FighterClasses[0], defaultItem.Type), false, FighterDye.Default));
      }
    }

    /// <summary>
    /// Keeps equipment flagged TypeDefault whose FighterClass list contains classId. Entries with a
    /// null or empty list are excluded. The Where query is lazy, so each enumeration re-filters the
    /// current static model.
    /// </summary>
    public IEnumerable<SMEquipment> GetDefaultEquipmentItemsForClass(string classId)
    {
      var kvps = StaticModelManager.GetStaticModel<SMEquipment>();
      
      var equipmentForClass = kvps.Values.Where(kvp =>
      {
        if(!kvp.TypeDefault)
          return false;

        if(kvp.FighterClass == null || kvp.FighterClass.Length == 0)
          return false;

        foreach(var c in kvp.FighterClass)
        {
          if(c.Id == classId)
            return true;
        }

        return false;

      });

      return equipmentForClass;
    }
  }
}
