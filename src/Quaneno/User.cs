/*
 * Holds one player's account state: identity, currencies, fighter, guild and reward lists. It is
 * built either from server data or locally for a given fighter class. Init copies the data and
 * splits the rewards into default, tournament, free and victory lists. It then reconciles the four
 * stored reward slots with ApplyRewardSlots before filling empty slots with AssignRewardSlots.
 * UpdateRewards merges later batches and assigns slots again. The XP helpers read level thresholds
 * from the static level model, and CreateUserForFighter assembles a fighter at a chosen level with
 * randomly picked equipment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Pellabex.Quaneno.Net;
using Pellabex.Quaneno.Notifications;

namespace Pellabex.Quaneno
{
    public class User
    {
        public string Name;

        /// <summary>
        /// Leaves Fighter null, so UpdateRank, the XP helpers and the victory setters throw
        /// NullReferenceException until a later Init supplies fighter data.
        /// </summary>
        public User(Int32 id, string name)
        {
            this.Id = id;
            Name = name;
        }

        /// <summary>
        /// Only id, name and, when present, the fighter are taken from fight data; currencies and
        /// reward lists keep their defaults.
        /// </summary>
        public User(FightUserData data)
        {
            Id = data.id;
            Name = data.name;

            if (data.fighter != null)
            {
                Fighter = new UserFighter();
                Fighter.Init(data.fighter, data.name);
            }
        }

        public User(GetFightUserData data)
        {
            Id = data.id;
            Name = data.name;

            if (data.fighter != null)
            {
                Fighter = new UserFighter();
                Fighter.Init(data.fighter, data.name);
            }
        }

        public int Id { get; private set; }
        public string Uid { get; private set; }
        public string PublicID { get; private set; }
        public string WorldRegion { get; private set; }
        public int SoftCurrency { get; private set; }
        public int HardCurrency { get; private set; }
        public string CreationDate { get; private set; }
        public UserFighter Fighter { get; private set; }
        public GuildData Guild { get; private set; }
        public string CultureCode { get; private set; }
        /// <summary>
        /// These lists stay null until Init receives a non-empty reward array or UpdateRewards
        /// runs.
        /// </summary>
        public FighterRewardData[] Rewards { get; set; }
        public FighterRewardData[] TournamentRewards { get; set; }
        public FighterRewardData[] FreeRewards { get; set; }
        public FighterRewardData[] VictoryRewards { get; set; }

        // Local creation of a player
        public void Init(UserData data, FighterRewardData[] rewards = null)
        {
            Id = data.id;
            Uid = data.uid;
            PublicID = data.publicId;
            Name = data.name;
            WorldRegion = data.worldRegion;
            SoftCurrency = data.softCurrency;
            HardCurrency = data.hardCurrency;
            CreationDate = data.creationDate;

            // Without fighter data, any Fighter already set is kept rather than cleared.
            if (data.fighter != null)
            {
                Fighter = new UserFighter();

                Fighter.Init(data.fighter, data.name);
            }

            // A null or empty reward array leaves all lists untouched, so Rewards can stay null
            // and both slot methods then do nothing.
            if (rewards != null && rewards.Length > 0)
            {
                UpdateRewardLists(rewards);
            }

            // Must run before AssignRewardSlots. It puts stored slot indices back onto the rewards
            // and clears unclaimed slots, so that assignment sees those slots as free.
            ApplyRewardSlots();

            AssignRewardSlots();

            // The culture is fixed to en-GB whatever the data says, and it applies to number and
            // date formatting on the calling thread.
            CultureCode = "en-GB";
            Thread.CurrentThread.CurrentCulture = new CultureInfo(CultureCode);
        }

        /// <summary>
        /// A reward carrying several flags lands in every matching list; Rewards keeps only those
        /// with none of the three flags.
        /// </summary>
        private void UpdateRewardLists(FighterRewardData[] rewards)
        {
            Rewards = GetDefaultRewardList(rewards);
            TournamentRewards = rewards.Where(r => r.IsTournamentReward).ToArray();

            List<FighterRewardData> frd = rewards.Where(r => r.IsFreeReward).ToList();
            // Orders by unlocking end time, earliest first, so FreeRewards[0] is the free reward
            // that finishes soonest; List.Sort is unstable, so equal times may swap.
            frd.Sort(delegate(FighterRewardData a, FighterRewardData b)
            {
                if (a.UnlockingEndUtcDateTime.CompareTo(b.UnlockingEndUtcDateTime) < 0) return -1;
                if (a.UnlockingEndUtcDateTime.CompareTo(b.UnlockingEndUtcDateTime) > 0) return 1;
                return 0;
            });
            FreeRewards = frd.ToArray();

            VictoryRewards = rewards.Where(r => r.IsVictoryReward).ToArray();
        }

        FighterRewardData[] GetDefaultRewardList(FighterRewardData[] rewards)
        {
            return rewards.Where(r => r.IsTournamentReward == false && r.IsFreeReward == false && r.IsVictoryReward == false).ToArray();
        }

        public void SetSoftCurrency(int softCurrency)
        {
            SoftCurrency = softCurrency;
        }

        /// <summary>
        /// No bounds check is made, so a debit larger than the balance leaves a negative value.
        /// </summary>
        public void DebitSoftCurrency(int amount)
        {
            SoftCurrency -= amount;
        }

        public void CreditSoftCurrency(int amount)
        {
            SoftCurrency += amount;
        }

        public void SetHardCurrency(int hardCurrency)
        {
            HardCurrency = hardCurrency;
        }

        public void DebitHardCurrency(int amount)
        {
            HardCurrency -= amount;
        }

        public void CreditHardCurrency(int amount)
        {
            HardCurrency += amount;
        }

        public void UpdateRank(int rank, int rankPoints)
        {
            Fighter.SetRank(rank);
            Fighter.SetRankPoints(rankPoints);
        }

        public void UpdateRewards(FighterRewardData[] newRewards)
        {
            // An empty array is not rejected here; it passes through and still triggers slot
            // assignment.
            if (newRewards == null) 
                return;

            foreach(var frd in newRewards)
            {
                ProcessRewardNotifications(frd);
            }

            // VictoryRewards is replaced by this batch's victory rewards, and new default rewards
            // are appended after the existing ones; tournament and free lists are left as they
            // were. Example: 2 existing and 3 new default rewards give an array of 5, existing
            // first.
            if (Rewards != null)
            {
                VictoryRewards = newRewards.Where(r => r.IsVictoryReward).ToArray();

                FighterRewardData[] newDefaultRewards = GetDefaultRewardList(newRewards);
                FighterRewardData[] allRewards = new FighterRewardData[Rewards.Length + newDefaultRewards.Length];
                Rewards.CopyTo(allRewards, 0);
                newDefaultRewards.CopyTo(allRewards, Rewards.Length);
                Rewards = allRewards;
            }
            else //both null at some point before this run
            {
                // With no earlier default list, all four lists are rebuilt from this batch alone.
                UpdateRewardLists(newRewards);
            }

            // ApplyRewardSlots is not rerun, so only rewards whose slotIndex is -1 or lower
            // receive a slot.
            AssignRewardSlots();
        }

        /// <summary>
        /// Drops FreeRewards[0], the earliest-ending entry, then inserts the new reward in time
        /// order. FreeRewards must be non-null and non-empty or this throws.
        /// </summary>
        public void UpdateFreeRewards(FighterRewardData newFreeReward)
        {
            List<FighterRewardData> frd = FreeRewards.ToList();
            frd.Remove(FreeRewards[0]);

            frd.Add(newFreeReward);
            frd.Sort(delegate(FighterRewardData a, FighterRewardData b)
            {
                if (a.UnlockingEndUtcDateTime.CompareTo(b.UnlockingEndUtcDateTime) < 0) return -1;
                if (a.UnlockingEndUtcDateTime.CompareTo(b.UnlockingEndUtcDateTime) > 0) return 1;
                return 0;
            });
            FreeRewards = frd.ToArray();
        }

        public void UpdateVictoryPoints(int victoryPoints)
        {
            Fighter.SetVictoryPoints(victoryPoints);
        }

        public void UpdateVictoryRewardDate(DateTime date)
        {
            // DateTime.MinValue is treated as "no date" and ignored.
            if (date != DateTime.MinValue)
            {
                Fighter.SetVictoryRewardDate(date);
            }
        }

        public void UpdateGuildData(GuildData data)
        {
            Guild = data;
        }

        /// <summary>
        /// Each reward with slotIndex -1 or lower takes the lowest of the four slots not marked
        /// used and records its id there. Example: with slots 0 and 2 taken, two such rewards get 1
        /// and 3; once all four are used, a reward keeps its old index.
        /// </summary>
        public void AssignRewardSlots()
        {
            if (Rewards != null)
            {
                for (int i = 0; i < Rewards.Length; i++)
                {
                    var fr = Rewards[i];
                    if (fr.slotIndex <= -1)
                    {
                        for (int slotIdx = 0; slotIdx < 4; slotIdx++)
                        {
                            if (!PlayerPrefManager.SlotIndexUsed(slotIdx))
                            {
                                fr.slotIndex = slotIdx;
                                PlayerPrefManager.SetSlotIndex(slotIdx, fr.id);
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void ApplyRewardSlots()
        {
            if (Rewards != null)
            {
                // Marks which slots a current reward claims during this pass; the array already
                // starts at zero.
                var usedSlots = new int[4];
                for (var i = 0; i < usedSlots.Length; i++)
                {
                    usedSlots[i] = 0;
                }

                for (int i = 0; i < Rewards.Length; i++)
                {
                    var fr = Rewards[i];
                    // A reward takes the first stored slot whose recorded id equals its own id.
                    for (int slotIdx = 0; slotIdx < 4; slotIdx++)
                    {
                        if (PlayerPrefManager.SlotIndexUsed(slotIdx))
                        {
                            var judgedId = PlayerPrefManager.GetSlotIndex(slotIdx);
                            if (judgedId == fr.id)
                            {
                                fr.slotIndex = slotIdx;
                                usedSlots[slotIdx] = 1;
                                break;
                            }
                        }
                    }
                }

                // Any slot that no current reward claimed is cleared, dropping ids of rewards that
                // are gone.
                for (var i = 0; i < usedSlots.Length; i++)
                {
                    if (usedSlots[i] == 0)
                    {
                        ClearRewardSlot(i);
                    }
                }
            }
        }

        public void ClearRewardSlot(int slotIndex)
        {
            PlayerPrefManager.ClearSlotIndex(slotIndex);
        }

        /// <summary>
        /// Progress inside the current level is total Xp minus that level's threshold. Example:
        /// threshold 300 and Xp 420 give 120.
        /// </summary>
        public int GetCurrentLevelXp()
        {
            var floor = GetUserLevelXp(Fighter.Level);

            return Fighter.Xp - floor;
        }

        public int GetXpToLevelUp()
        {
            // Returns 0 at max level, which also avoids looking up a threshold for a level that
            // may not exist.
            if (Fighter.IsMaxLevel())
                return 0;

            var floor = GetUserLevelXp(Fighter.Level);
            // Example: thresholds 300 and 500 for levels 3 and 4 give 200 XP needed to level up.
            var ceiling = GetUserLevelXp(Fighter.Level + 1);

            return ceiling - floor;
        }

        public static int GetUserLevelXp(int userLevel)
        {
            // Scans every level entry linearly and returns the first one whose Level matches.
            foreach (KeyValuePair<string, SMLevel> pair in StaticModelManager.GetStaticModel<SMLevel>())
            {
                if (pair.Value.Level == userLevel)
                    return pair.Value.Xp;
            }

            throw new System.Exception(string.Format("User level Xp not found for level {0}", userLevel));
        }

        public SMReward GetVictoryRewardSM()
        {
            // Requires at least one victory reward and always uses the first.
            return StaticModelManager.GetStaticModelObject<SMReward>(VictoryRewards[0].rewardId);
        }

        public void ProcessRewardNotifications(FighterRewardData fighterRewardData)
        {
        }

        public void ProcessUnlockRewardNotificationCancel(int fighterRewardId)
        {
            // The notification key embeds the reward id, so this cancels only that reward's
            // notification.
            NotificationManager.CancelLocalNotification("local:notification:reward:" + fighterRewardId);
        }

        public static User CreateUserForFighter(string fighterClass, string fighterName, Int32 level)
        {
            // The seed is the current millisecond (0 to 999), so calls within the same millisecond
            // make identical picks.
            var rand = new Random(DateTime.Now.Millisecond);
            var fc = StaticModelManager.GetStaticModelObject<SMFighterClass>(fighterClass);
            var user = new User(-3, LocalisationManager.GetLocale(fighterName));
            var userData = new UserData();
            userData.id = user.Id;
            userData.name = user.Name;
            userData.fighter = new FighterData();
            userData.fighter.dyes = new FighterDyeData[0];
            userData.fighter.emotes = new FighterEmoteData[0];
            userData.fighter.equipments = new FighterEquipmentData[0];

            // Creates an empty Fighter and sets the thread culture; with Rewards null, both slot
            // methods skip.
            user.Init(userData, null);

            List<BasicFighterTacticData> tacticList = new List<BasicFighterTacticData>();
            foreach (SMTactic tactic in TacticManager.Tactics.Values)
            {
                // Tactics without a class restriction go to every class; index counts from 0 in
                // insertion order.
                if(tactic.FighterClass == null || tactic.FighterClass.Contains(fc))
                {
                    BasicFighterTacticData tacticData = new BasicFighterTacticData();
                    tacticData.id = tactic.Id;
                    tacticData.index = tacticList.Count;
                    tacticData.level = level;
                    tacticData.xp = 0;
                    tacticList.Add(tacticData);
                }
            }

            SMEquipment[] equipments = StaticModelManager.GetStaticModel<SMEquipment>().Values.ToArray();
            List<BasicFighterEquipmentData> equipmentList = new List<BasicFighterEquipmentData>();
            // i runs through equipment types 0, 1 and 2; it also becomes the equipment index.
            for (int i = 0; i < 3; ++i) //EquipmentType
            {
                bool hasSelected = false;
                List<SMEquipment> equipmentOfType = new List<SMEquipment>();
                for (int c = 0; c < equipments.Length; ++c)
                {
                    // Skips equipment that is restricted to other classes; unrestricted items stay
                    // eligible.
                    if(equipments[c].FighterClass != null && equipments[c].FighterClass.Contains(fc) == false)
                    {
                        continue;
                    }
                    // hasSelected never changes from false, so only items with InitialSelected set
                    // are candidates for this type.
                    if (equipments[c].Type == i && equipments[c].InitialSelected != hasSelected)
                    {
                        equipmentOfType.Add(equipments[c]);
                    }
                }

                // A type with no candidates gets no entry, so the list can hold fewer than three
                // items.
                if (equipmentOfType.Count > 0)
                {
                    BasicFighterEquipmentData equipmentData = new BasicFighterEquipmentData();
                    // Next's upper bound is exclusive, so every candidate can be picked.
                    equipmentData.id = equipmentOfType[rand.Next(0, equipmentOfType.Count)].Id;
                    equipmentData.level = 1;
                    equipmentData.index = i;

                    equipmentList.Add(equipmentData);
                }
            }

            BasicFighterData tempFighterData = new BasicFighterData();
            tempFighterData.classId = fighterClass;
            // The class must define at least two initial dyes, or these lookups throw.
            tempFighterData.dye0Id = fc.InitialDyes[0];
            tempFighterData.dye1Id = fc.InitialDyes[1];
            tempFighterData.dyes = new FighterDyeData[2];
            tempFighterData.dyes[0] = new FighterDyeData() { id = tempFighterData.dye0Id };
            tempFighterData.dyes[1] = new FighterDyeData() { id = tempFighterData.dye1Id };
            tempFighterData.equipments = equipmentList.ToArray();
            tempFighterData.tactics = tacticList.ToArray();

            tempFighterData.elo = 0;
            tempFighterData.level = level;
            tempFighterData.xp = 0;
            // A generated fighter always starts at rank 11 with zero elo, xp and rank points.
            tempFighterData.rank = 11;
            tempFighterData.rankPoints = 0;
            // Initialises the Fighter created by Init above again, now with the tactics, equipment
            // and dyes built here.
            user.Fighter.Init(tempFighterData, fighterName);

            return user;
        }
    }
}
