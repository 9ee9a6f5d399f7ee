/*
 * Defines serializable data classes, all with public fields, for fighter, user, guild and fight
 * state and for the bodies of client-server messages. Most are plain records. A few add read-only
 * properties that are recomputed on every access. FighterData and FightCompleteMessage parse their
 * stored date strings. FighterRewardData combines its unlock end date, a configured offset and the
 * server-adjusted clock into lock states, and looks up its static reward model to classify itself.
 * BuyRewardMessage sums currency across its reward item arrays.
 */
using System;
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno.Net
{
	/// <summary>
	/// Reduced fighter record with a single class and dye pair, per-item single indexes, and
	/// appearance overrides (disableDyes, overrideAlbedoTexture) that only UserFighter's
	/// BasicFighterData Init copies.
	/// </summary>
	[Serializable] public class BasicFighterData { public int id; public string classId; public string dye0Id; public string dye1Id; public int xp; public int level; public int rank; public int maxRank; public int rankPoints; public int elo; public int victories; public int loses; public int draws; public SMAsset overrideAlbedoTexture; public bool disableDyes; public BasicFighterTacticData[] tactics; public BasicFighterEquipmentData[] equipments; public FighterDyeData[] dyes;}
	/// <summary>
	/// classIds, dye0Ids and dye1Ids are parallel arrays indexed by classIndex. A null or empty
	/// victoryRewardDate reads as DateTime.MinValue, which HasVictoryRewardDate reports as no date.
	/// Any other string goes through DateTime.Parse and throws if it cannot be parsed.
	/// </summary>
	[Serializable] public class FighterData        { public int id; public string classId; public string dye0Id; public string dye1Id; public int classIndex; public string[] classIds; public string[] dye0Ids; public string[] dye1Ids; public int xp; public int level; public int rank; public int maxRank; public int rankPoints; public int elo; public int victories; public int loses; public int draws; public int victoryRewardPoints; public string victoryRewardDate; public FighterTacticData[] tactics; public FighterEquipmentData[] equipments; public FighterDyeData[] dyes; public FighterEmoteData[] emotes; public DateTime VictoryRewardUtcDateTime => VictoryRewardLocalDateTime.ToUniversalTime(); public DateTime VictoryRewardLocalDateTime => string.IsNullOrEmpty(victoryRewardDate) ? DateTime.MinValue : DateTime.Parse(victoryRewardDate); public bool HasVictoryRewardDate => !VictoryRewardLocalDateTime.Equals(DateTime.MinValue);}
	[Serializable] public class FighterDyeData     { public string id; }
	[Serializable] public class FighterEmoteData     { public string id; public int index; }
	
	[Serializable] public class BasicFighterEquipmentData { public string id; public int level; public int xp; public int index; }
	/// <summary>
	/// Unlike BasicFighterEquipmentData, which holds one index, this holds an array of indexes.
	/// </summary>
	[Serializable] public class FighterEquipmentData { public string id; public int level; public int xp; public int[] indexes; }

	/// <summary>
	/// slotIndex starts at -1 unless the data overwrites it. In IsTournamentReward, any
	/// tournamentId other than -1 marks the reward as a tournament reward.
	/// </summary>
	[Serializable] public class FighterRewardData  { public int id; public string rewardId; public bool unlocking; public string unlockEndDate; public int tournamentId; public int rank; public int slotIndex = -1;

		/// <summary>
		/// Read from config as whole seconds on every access and added to the unlock end time by
		/// IsUnlocking, IsUnlocked and UnlockingTimeRemaining.
		/// </summary>
		public TimeSpan CapsuleTimeOffset => TimeSpan.FromSeconds(ConfigManager.GetConfig<int>("capsule_unlock_offset"));
		/// <summary>
		/// A reward whose unlocking flag is false but whose end date is non-empty reads false for
		/// IsLocked, IsUnlocking and IsUnlocked alike.
		/// </summary>
		public bool IsLocked => !IsUnlocking && string.IsNullOrEmpty(unlockEndDate);
		/// <summary>
		/// Short-circuits on unlocking, so the date is parsed only when unlocking is true. For
		/// example, with an end of 12:00:00 UTC and a 30-second offset, the reward is unlocking
		/// before 12:00:30 and unlocked from 12:00:30 on.
		/// </summary>
		public bool IsUnlocking => unlocking && DateUtils.GetUTCNowWithServerOffset() < UnlockingEndUtcDateTime + CapsuleTimeOffset;
		public bool IsUnlocked => unlocking && DateUtils.GetUTCNowWithServerOffset() >= UnlockingEndUtcDateTime + CapsuleTimeOffset;
		/// <summary>
		/// DateTime.Parse throws on a null or unparseable string. ToUniversalTime treats a parsed
		/// value without zone information as local time.
		/// </summary>
		public DateTime UnlockingEndUtcDateTime => DateTime.Parse(unlockEndDate).ToUniversalTime();
		/// <summary>
		/// Turns negative once the offset-adjusted end time has passed. Nothing clamps it at zero.
		/// </summary>
		public TimeSpan UnlockingTimeRemaining => (UnlockingEndUtcDateTime + CapsuleTimeOffset) - DateUtils.GetUTCNowWithServerOffset();
		/// <summary>
		/// Each Is*Reward property fetches the SMReward for rewardId afresh and compares its Type
		/// string. Here either condition is enough.
		/// </summary>
		public bool IsTournamentReward => StaticModelManager.GetStaticModelObject<SMReward>(rewardId).Type == "tournament" || tournamentId != -1;
		public bool IsFreeReward => StaticModelManager.GetStaticModelObject<SMReward>(rewardId).Type == "free";
		public bool IsVictoryReward => StaticModelManager.GetStaticModelObject<SMReward>(rewardId).Type == "victory";
		public bool IsTutorialReward => StaticModelManager.GetStaticModelObject<SMReward>(rewardId).Type == "tutorial";
		/// <summary>
		/// Requires both type "default" and an UnlockTime of 0, fetching the model twice.
		/// </summary>
		public bool IsMapReward => StaticModelManager.GetStaticModelObject<SMReward>(rewardId).Type == "default" && StaticModelManager.GetStaticModelObject<SMReward>(rewardId).UnlockTime == 0;
	}

	/// <summary>
	/// Reward item records share an isNew flag. The dye, emote and equipment ones carry currency
	/// amounts that BuyRewardMessage adds up, while tactic records carry only xp.
	/// </summary>
	[Serializable] public class FighterRewardDyeData       { public bool isNew; public string id; public int softCurrency; public int hardCurrency; }
	[Serializable] public class FighterRewardEmoteData       { public bool isNew; public string id; public int softCurrency; public int hardCurrency; }
	[Serializable] public class FighterRewardEquipmentData { public bool isNew; public string id; public int level; public int xp; public int softCurrency; public int hardCurrency; }
	[Serializable] public class FighterRewardTacticData    { public bool isNew; public string id; public int xp; }

	[Serializable] public class BasicFighterTacticData { public string id; public int level; public int xp; public int index; }
	[Serializable] public class FighterTacticData      { public string id; public int level; public int xp; public int[] indexes; }
	
	/// <summary>
	/// Ties a list of tactic ids to one simulation frame number.
	/// </summary>
	[Serializable] public class FightFrameTacticData    { public int frame; public string[] tactics;												}
	[Serializable] public class FightUserData		 	{ public int id; public string name; public BasicFighterData fighter; public FightFrameTacticData[] tactics; }
	[Serializable] public class GuildData				{ public int id; public string name; public string description; public bool open; public int minimumRank; public int badgeBackground; public int badgeForeground; public int badgeBackgroundDye0; public int badgeBackgroundDye1; public int badgeForegroundDye; public int rank; public int userCount; }
	[Serializable] public class GuildUserData			{ public int id; public string name; public string role; public int donated; public int level; public int rank; }
	[Serializable] public class UserData				{ public int id; public string uid; public string publicId; public string name; public string worldRegion; public int softCurrency; public int hardCurrency; public int tutorialStep; public bool tutorialComplete; public int mapNodeIndex; public string mapNodeDate; public string creationDate; public FighterData fighter; }

	[Serializable] public class GuildTacticDonationData { public string tacticId; public int tacticXp; public string donorUserName; }

	[Serializable] public class AcceptGuildTacticDonationMessage  { public GuildTacticDonationData[] donations; }
	[Serializable] public class AckMessage                        { public ClientCommand command;                                        }
	[Serializable] public class BuyHardCurrencyMessage            { public string transactionId; public int hardCurrency;                }
	/// <summary>
	/// The totals below start from the reward-level amount and add each item's amount. Tactics
	/// carry no currency, and the separate softCurrency and hardCurrency fields are not part of
	/// either sum.
	/// </summary>
	[Serializable] public class BuyRewardMessage                  { public int rewardSoftCurrency; public int rewardHardCurrency; public int softCurrency; public int hardCurrency; public FighterRewardTacticData[] tactics; public FighterRewardEquipmentData[] equipments; public FighterRewardDyeData[] dyes; public FighterRewardEmoteData[] emotes; 
		/// <summary>
		/// Null item arrays are skipped rather than throwing. For example, rewardSoftCurrency 100,
		/// equipments with 20 and 30, dyes null and emotes with 5 gives 155.
		/// </summary>
		public int TotalSoftCurrencyIncrement {
			get {
				var total = rewardSoftCurrency;

				if(equipments != null)
				{
					foreach(var equipment in equipments)
						total += equipment.softCurrency;
				}

				if(dyes != null)
				{
					foreach(var dye in dyes)
						total += dye.softCurrency;
				}

				if(emotes != null)
				{
					foreach(var emote in emotes)
						total += emote.softCurrency;
				}
			
				return total;
			}
		}
		/// <summary>
		/// Same traversal as TotalSoftCurrencyIncrement but over the hardCurrency fields. For
		/// example, rewardHardCurrency 0 and one dye with 10 gives 10.
		/// </summary>
		public int TotalHardCurrencyIncrement {
			get {
				var total = rewardHardCurrency;

				if(equipments != null)
				{
					foreach(var equipment in equipments)
						total += equipment.hardCurrency;
				}
			
				if(dyes != null)
				{
					foreach(var dye in dyes)
						total += dye.hardCurrency;
				}

				if(emotes != null)
				{
					foreach(var emote in emotes)
						total += emote.hardCurrency;
				}
			
				return total;
			}
		}
	}
	[Serializable] public class BuySoftCurrencyAmountMessage      { public int softCurrency; public int hardCurrency;                    }
	[Serializable] public class BuySoftCurrencyMessage            { public int softCurrency; public int hardCurrency;                    }
	[Serializable] public class BuyTacticMessage                  { public int softCurrency; public string tacticId; public int tacticXp; }
	[Serializable] public class CheckUserPlatformCredentialMessage{ public bool hasUser;public int id; public string uid; public string name; }
	[Serializable] public class ClearUserMessage                  { public string code;                                                  }
	/// <summary>
	/// Besides the map node index and date, it carries the reward and loot arrays, plus a full
	/// UserData snapshot.
	/// </summary>
	[Serializable] public class CompleteMapNodeMessage            { public int mapNodeIndex; public string mapNodeDate; public int softCurrency; public FighterRewardData reward; public FighterRewardTacticData[] lootTactics; public FighterRewardEquipmentData[] lootEquipments; public FighterRewardDyeData[] lootDyes; public UserData user; }
	[Serializable] public class CompleteTutorialStepMessage       { public int tutorialStep; public bool tutorialComplete; public FighterRewardData reward;                                                    }
	[Serializable] public class CreateGuildMessage                { public GuildData guild; public GuildUserData[] users; public int softCurrency;                                                          }
	[Serializable] public class DLSMessage                        { public string data;                                                  }
	[Serializable] public class DonateGuildTacticMessage          { public int userId; public string tacticId; public int tacticXp; public int softCurrency; public int xp; public int level; public int requestedTacticXp; public int donatedTacticXp; }
	[Serializable] public class EnterMapNodeMessage               { public int mapNodeIndex; public int softCurrency;                    }
	[Serializable] public class ErrorMessage                      { public ServerError error; public ClientCommand command;              }
	/// <summary>
	/// Carries three generic integer and three generic string parameters alongside eventType.
	/// </summary>
	[Serializable] public class EventData                         { public EventType eventType; public int iParam0; public int iParam1; public int iParam2; public string sParam0; public string sParam1; public string sParam2;             }
	[Serializable] public class EventMessage                      { public EventData[] events;                                           }
	/// <summary>
	/// Names a property override purely by strings: a type name, an object id, a property name and
	/// its value.
	/// </summary>
	[Serializable] public class OverrideData					  { public string typeName; public string id; public string propertyName; public string propertyValue; }
	/// <summary>
	/// The overrides array is sent together with a single groups string.
	/// </summary>
	[Serializable] public class ExperimentMessage				  { public string groups; public OverrideData[] overrides; }
	[Serializable] public class FightChatMessage                  { public bool isObserver; public int userId; public int rank; public string name; public string message;                                                              }
	[Serializable] public class FightRoundResultData              { public int result; public int duration;                              }
	/// <summary>
	/// Unlike FighterData, this parses victoryRewardDate with no empty check, so reading either
	/// date property with a null or empty string throws.
	/// </summary>
	[Serializable] public class FightCompleteMessage              { public bool validated; public bool saved; public FightRoundResultData[] results; public FightUserData[] users; public UserData user; public FighterRewardData[] rewards; public int victoryRewardPoints; public string victoryRewardDate; public DateTime VictoryRewardUtcDateTime => VictoryRewardLocalDateTime.ToUniversalTime(); public DateTime VictoryRewardLocalDateTime => DateTime.Parse(victoryRewardDate); }
	[Serializable] public class FightEmoteMessage                 { public int userId; public string emoteId;                                                                                                               }
	/// <summary>
	/// Like FightReadyMessage, but adds the frame number at which the sync applies.
	/// </summary>
	[Serializable] public class FightInitSyncMessage              { public int seed; public int frequency; public int frame; public FightUserData[] users; }
	[Serializable] public class FightMatchTimeoutMessage          { public int userId; public int fighterId;                             }
	[Serializable] public class FightReadyMessage                 { public int seed; public int frequency; public FightUserData[] users;}
	[Serializable] public class FightUserTacticData			  { public int id; public string[] tactics; }
	/// <summary>
	/// Each entry pairs a user id with that user's tactic ids for the update.
	/// </summary>
	[Serializable] public class FightUpdateMessage                { public FightUserTacticData[] data;                                                                                                                      }
}
