/*
 * Opens a reward crate on the server and applies the reply to the local user. Execute remembers
 * the CapsuleData and sends its id. OnComplete removes the opened reward from the user's list
 * unless the reply carries a training reward, builds the RewardData handed to callers, merges
 * tactics, emotes, dyes and equipment into the fighter, sets both currency balances and fires
 * RefreshRoostersSignal. New items are also registered with RoosterManager under the menu they
 * belong to.
 */
using Pellabex.Analytics;
using Pellabex.Commands;
using Pellabex.DLS;
using Pellabex.Quaneno.Net;
using Pellabex.Signals;
using Pellabex.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// request that a reward should be opened on the server.
	/// </summary>
	public class OpenRewardNetworkCommand : NetworkCommand<CapsuleData> { }

	public class OpenRewardNetworkCommandHandler : NetworkCommandHandler<CapsuleData>
	{
		[Inject] private User user;
		[Inject] private Dictionary<string, SMEmote> smEmotes;
		[Inject] private Dictionary<string, SMDye> smDyes;
		[Inject] private Dictionary<string, SMEquipment> smEquipments;
		[Inject] private ClassTacticsWorkingModel classTacticsWorkingModel;
		[Inject] private CustomiseWorkingModel customiseWorkingModel;
		[Inject] private UnlockRewardNetworkCommand unlockRewardNetworkCommand;
		[Inject] private PopupFactory popupFactory;
		[Inject] private RefreshRoostersSignal.Trigger refreshRoostersTrigger;
		private CapsuleData capsuleData;

		protected override ServerCommand successServerCommand => ServerCommand.OpenReward;
		protected override ClientCommand successClientCommand => ClientCommand.OpenReward;

		public override void Execute(CapsuleData capsuleData)
		{
			// During the tutorial the DLS system is told which crate reward is being opened, as
			// ON_CRATE_OPEN_ followed by the reward id.
			if (!Global.TutorialComplete)
			{
				DLSManager.DispatchEvent($"ON_CRATE_OPEN_{capsuleData.SmReward.Id}", null);
			}

			// Kept for OnComplete, which needs the capsule id and reward kind after the reply
			// arrives.
			this.capsuleData = capsuleData;
			
			NetworkManager.SendOpenRewardMessage(capsuleData.Id);
		}

		protected override void OnComplete(ServerCommand command, object data)
		{
			OpenRewardMessage message = data as OpenRewardMessage;
			// Any other reply type, including null, stops here with an exception.
			if (message == null)
				throw new Exception($"Message type received from SendOpenRewardMessage is not OpenRewardMessage");

			if(!message.hasTrainingReward)
			{
				RemoveReward();
			}

            // Built before the UpdateOrAdd calls, which credit currency for duplicate emotes and
            // dyes, so its previous-balance snapshot is taken before those calls run.
            RewardData rewardData = GetCallbackData(message);

			UpdateOrAddTactic(message);
			UpdateOrAddEmote(message);
			UpdateOrAddDye(message);
			UpdateOrAddEquipment(message);

			// The balances are then set to the totals sent by the server.
			user.SetSoftCurrency(message.softCurrency);
			user.SetHardCurrency(message.hardCurrency);

			
			if (message.hasTrainingReward)
			{
				RefreshFreeReward(message);
			}

			Global.User.ProcessUnlockRewardNotificationCancel(capsuleData.Id);
			refreshRoostersTrigger.Fire();

			base.OnComplete(command, rewardData);
		}

        /// <summary>
        /// Totals the currency as the message's base rewards plus the currency of every emote or
        /// dye that is not new. New emotes and dyes, and every tactic and equipment entry, are
        /// listed as items instead. For example, rewardSoftCurrency 100 with one new emote and one
        /// duplicate emote worth 20 soft gives a soft total of 120 and one listed emote. All four
        /// arrays must be non-null here.
        /// </summary>
        private RewardData GetCallbackData(OpenRewardMessage message)
        {
            RewardData rewardData = new RewardData();

            // add up total currency rewards
            int softCurrencyReward = message.rewardSoftCurrency;
            int hardCurrencyReward = message.rewardHardCurrency;

            rewardData.SetSMReward(capsuleData.SmReward);
            rewardData.SetUserPreviousCurrencyBalance(Global.User.SoftCurrency, Global.User.HardCurrency);

            foreach (var reward in message.tactics)
            {
                rewardData.AddTactic(reward);
            }

            // add emote currency
            foreach (FighterRewardEmoteData reward in message.emotes)
            {
                if (reward.isNew)
                {
                    rewardData.AddEmote(reward);
                }
                else
                {
                    softCurrencyReward += reward.softCurrency;
                    hardCurrencyReward += reward.hardCurrency;
                }
            }

            // add dye currency
            foreach (FighterRewardDyeData reward in message.dyes)
            {
                if (reward.isNew)
                {
                    rewardData.AddDye(reward);
                }
                else
                {
                    softCurrencyReward += reward.softCurrency;
                    hardCurrencyReward += reward.hardCurrency;
                }
            }

            foreach (FighterRewardEquipmentData reward in message.equipments)
            {
                rewardData.AddEquipment(reward);
            }

            // finally, set the total currency rewards
            rewardData.SetCurrencyReward(softCurrencyReward, hardCurrencyReward);

            return rewardData;
        }

		private void UpdateOrAddEquipment(OpenRewardMessage message)
		{
			List<FighterEquipmentItem> equipmentItems = user.Fighter.EquipmentItems;
			FighterRewardEquipmentData[] equipmentsReward = message.equipments;
			if (equipmentsReward != null && equipmentsReward.Length > 0)
			{
				foreach (FighterRewardEquipmentData e in equipmentsReward)
				{
					if (e.isNew)
					{
						// The equipment definition is looked up in smEquipments by id, which
						// throws KeyNotFoundException if the id is absent.
						FighterEquipmentItem equipmentItem = new FighterEquipmentItem(e, smEquipments[e.id], user.Fighter.ClassIds.Length);
	                    equipmentItems.Add(equipmentItem);
						
						RoosterMenuType roosterMenuType;
						// Hat maps to the head menu and Armor to the armor menu; every other type
						// falls to the weapon menu.
						switch (equipmentItem.EquipmentType)
						{
							case EquipType.Hat:
								roosterMenuType = RoosterMenuType.HeadEquipMenu;
								break;
							case EquipType.Armor:
								roosterMenuType = RoosterMenuType.ArmorEquipMenu;
								break;
							default:
								roosterMenuType = RoosterMenuType.WeaponEquipMenu;
								break;
						}
						RoosterManager.AddNewRooster(roosterMenuType, e.id);
					}
					else
					{
						// First throws InvalidOperationException when the fighter holds no item
						// with this id, so an existing item is expected for every entry that is
						// not new.
						equipmentItems.First(t => t.Id == e.id).SetXp(e.xp);
					}
				}
			}
			// Runs even when the reply has no equipment.
			customiseWorkingModel.SyncEquipmentToUser(true);
		}

		private void UpdateOrAddDye(OpenRewardMessage message)
		{
			List<FighterDye> dyes = user.Fighter.Dyes;
			FighterRewardDyeData[] dyesReward = message.dyes;
			if (dyesReward != null && dyesReward.Length > 0)
			{
				foreach (FighterRewardDyeData d in dyesReward)
				{
					if (d.isNew)
					{
						FighterDye dye = new FighterDye(smDyes[d.id]);
						dyes.Add(dye);
						RoosterManager.AddNewRooster(RoosterMenuType.DyesMenu, d.id);
					}
					else
					{
						// A duplicate dye is not added again; its currency is credited instead.
						user.CreditHardCurrency(d.hardCurrency);
						user.CreditSoftCurrency(d.softCurrency);
					}
				}
			}
		}

		private void UpdateOrAddEmote(OpenRewardMessage message)
		{
			List<FighterEmote> emotes = user.Fighter.Emotes;
			FighterRewardEmoteData[] emotesReward = message.emotes;
			if (emotesReward != null && emotesReward.Length > 0)
			{
				foreach (FighterRewardEmoteData e in emotesReward)
				{
					if (e.isNew)
					{
						FighterEmote emote = new FighterEmote(smEmotes[e.id], -1);
						emotes.Add(emote);
						RoosterManager.AddNewRooster(RoosterMenuType.EmotesMenu, e.id);
					}
					else
					{
						user.CreditHardCurrency(e.hardCurrency);
						user.CreditSoftCurrency(e.softCurrency);
					}
				}
			}

			customiseWorkingModel.SyncEmotes(true);
		}

		private void UpdateOrAddTactic(OpenRewardMessage message)
		{
			List<FighterTactic> tactics = user.Fighter.tactics;
			FighterRewardTacticData[] tacticsReward = message.tactics;
			// message.tactics must be non-null. A new tactic starts with the server's xp, and an
			// existing one has its total xp replaced by it.
			foreach (FighterRewardTacticData t in tacticsReward)
			{
				if (t.isNew)
				{
					FighterTactic tactic = new FighterTactic();
					tactic.InitNew(t.id, t.xp, user.Fighter.ClassIds.Length);
					tactics.Add(tactic);
					RoosterManager.AddNewRooster(RoosterMenuType.MovesMenu, t.id);
				}
				else
				{
					FighterTactic tactic = tactics.First(item => item.Id == t.id);
					tactic.SetTotalXp(t.xp, true);
				}
			}
			classTacticsWorkingModel.SyncDataToUser(true);
		}

		/// <summary>
		/// Removes the opened capsule from the list it belongs to, chosen by whether it is a
		/// victory, tournament or ordinary reward. Each list is copied with ToList, edited, and
		/// written back as a new array; for ordinary rewards the reward's slot is also cleared. If
		/// no entry matches the capsule id, nothing changes.
		/// </summary>
		private void RemoveReward()
		{
			List<FighterRewardData> rewards;
			if(capsuleData.RewardData.IsVictoryReward)
			{
				rewards = user.VictoryRewards.ToList();
			}
			else if(capsuleData.RewardData.IsTournamentReward)
			{
				rewards = user.TournamentRewards.ToList();
			}
			else
			{
				rewards = user.Rewards.ToList();
			}
			
			FighterRewardData reward = rewards.FirstOrDefault(f => f.id == capsuleData.Id);
			if (reward != null)
			{
				rewards.Remove(reward);
				if(capsuleData.RewardData.IsVictoryReward)
				{
					user.VictoryRewards = rewards.ToArray();
				}
				else if(capsuleData.RewardData.IsTournamentReward)
				{
					user.TournamentRewards = rewards.ToArray();
				}
				else
				{
					user.ClearRewardSlot(reward.slotIndex);
					user.Rewards = rewards.ToArray();
				}

			}
		}

		/// <summary>
		/// Used instead of RemoveReward when the reply has a training reward.
		/// </summary>
		private void RefreshFreeReward(OpenRewardMessage message)
		{
			user.UpdateFreeRewards(message.trainingReward);
		}
	}
}
