/*
 * Shows the rewards from opening a capsule as a sequence of animated cards in a popup. The nested
 * factory builds the view, sets CapsuleData, calls Init and then parents it under the popup layer.
 * Init subscribes to the open success and fail signals. On success, Populate turns the RewardData
 * into cards in a fixed order: currency, tactics, dyes, emotes, then equipment. The fields
 * currentNumGold and currentNumGems carry a running balance from the currency cards into the
 * duplicate-conversion cards, and clicks step through card transitions until Close unsubscribes,
 * destroys the object and calls the OnClose callback.
 */
using System;
using UnityEngine;
using System.Linq;
using Zenject;
using System.Collections.Generic;
using Pellabex.UI;
using Pellabex.Utils;
using Pellabex.Extensions;
using Pellabex.Quaneno.Net;
using Pellabex.Quaneno.Controller;
using Pellabex.Signals;



namespace Pellabex.Quaneno
{
    public class CapsuleOpeningView : PopupViewBase<RewardData>
    {
		[SerializeField]
		private LocalisedText capsuleTypeText = null;

		[SerializeField]
		private CapsuleRewardCardInfoView rewardCardInfo = null;

		[SerializeField]
		private AudioButton okButton = null;
		
		[Inject]
        Dictionary<string, SMReward> smRewards;
		[Inject]
		private Dictionary<string, SMTacticRarity> smTacticRarities;
		/// <summary>
		/// Looked up by tactic id with the dictionary indexer, so an id missing here throws
		/// KeyNotFoundException in both the sort and AddTacticCard.
		/// </summary>
		[Inject]
		private Dictionary<string, SMTactic> smTactics;
		[Inject]
		private User user = null;
		[Inject]
		private RefreshViewSignal.Trigger refreshViewTrigger;
		[Inject]
		private Dictionary<string, SMEmote> smEmotes;
		[Inject]
		private Dictionary<string, SMDye> smDyes;
        [Inject]
        private Dictionary<string, SMEquipment> smEquipments;
        [Inject]
		private CameraController cameraController = null;
		[Inject]
		private CapsuleOpenSuccessSignal capsuleOpenSuccessSignal = null;
		[Inject]
		private CapsuleOpenFailSignal capsuleOpenFailSignal = null;
        
		/// <summary>
		/// Running balances shown on the cards during one Populate. Populate resets them, the
		/// currency cards set them, and each duplicate dye or emote converted to currency advances
		/// them.
		/// </summary>
		private int currentNumGold = 0;
		private int currentNumGems = 0;

        public CapsuleData CapsuleData { get; set; }

        /// <summary>
        /// Tactic ids that the tutorial script asks to show as new. Null means no override; it is
        /// only filled while the tutorial is incomplete.
        /// </summary>
        private string[] dls_markAllCardsAsNew = null;

		/// <summary>
		/// Close destroys the game object, so this also runs after Close. Deactivate then clears
		/// the children, fires the refresh signal again and dispatches the menu-closed event.
		/// </summary>
		void OnDestroy() {
            Deactivate();

			BackButtonManager.Unregister(OnBackButton);
        }

        /// <summary>
        /// CapsuleData must be set before this is called, as the factory does. The two signal
        /// subscriptions made here are removed in Close.
        /// </summary>
        public void Init()
        {
			capsuleOpenSuccessSignal.Event += OnCapsuleOpenSuccess;
			capsuleOpenFailSignal.Event += Close;

			rewardCardInfo.Init(false);

			// The crate texture is chosen by the reward's rank when RewardData is present;
			// otherwise it falls back to the user's fighter rank.
			if(CapsuleData.RewardData != null) {
				rewardCardInfo.SetCrateModel(CapsuleData.SmReward.CrateModel.Id, CrateAssetBuilder.GetCrateTexture(CapsuleData.SmReward, CapsuleData.RewardData.rank));
			} else {
				rewardCardInfo.SetCrateModel(CapsuleData.SmReward.CrateModel.Id, CrateAssetBuilder.GetCrateTexture(CapsuleData.SmReward, Global.User.Fighter.Rank));
			}

			rewardCardInfo.SetCapsuleColor(ColorUtils.FromArray(CapsuleData.SmReward.ColorPrimary0),
												ColorUtils.FromArray(CapsuleData.SmReward.ColorPrimary1));

			// The registered handler is empty, so a back press while this popup is registered does
			// nothing here.
			BackButtonManager.Register(OnBackButton, 2);

			// The id list is cleared before the action is registered, so ids from an earlier run
			// cannot carry over. The action must be registered before the event is dispatched so
			// the script can call it in response.
			if(!Global.TutorialComplete) {
				dls_markAllCardsAsNew = null;

				DLS.DLSManager.RegisterAction<List<System.Object>>("CrateOpening.MarkTacticCardAsNew", DLS_MarkAllCardsAsNew);
				DLS.DLSManager.DispatchEvent("ON_CRATE_OPENING_VIEW_INIT");
			}
        }

		/// <summary>
		/// Each entry is cast with as, so a non-string entry becomes null and never matches a
		/// tactic id in AddTacticCard.
		/// </summary>
		private void DLS_MarkAllCardsAsNew(List<System.Object> tacticIds) {
			dls_markAllCardsAsNew = new string[tacticIds.Count];

			for(int i = 0; i < tacticIds.Count; i++) {
				dls_markAllCardsAsNew[i] = tacticIds[i] as string;
			}
		}

        private void OnBackButton()
        {
        }

        /// <summary>
        /// Populate must run before DataReady so the card views exist when the card info is told
        /// the data has arrived.
        /// </summary>
        public void OnCapsuleOpenSuccess(RewardData data)
        {
            Populate(data);
            rewardCardInfo.DataReady();
        }

        
        public override void Populate(RewardData data) {
            int dyeDupGold = 0;
            int dyeDupGems = 0;

            // Cards are only added when Tactics is non-null. Inside this block, Dyes, Emotes and
            // Equipment are iterated without their own null checks.
            if(data.Tactics != null) {
                foreach(FighterRewardDyeData dye in data.Dyes) {
					if(!dye.isNew) {
						dyeDupGold += dye.softCurrency;
						dyeDupGems += dye.hardCurrency;
					}
                }

                foreach(FighterRewardEmoteData emote in data.Emotes) {
					if(!emote.isNew) {
						dyeDupGold += emote.softCurrency;
						dyeDupGems += emote.hardCurrency;
					}
                }
                
                int rewardedSoftCurrency = 0;
				currentNumGold = 0;
				int newGoldQuantity = 0;

				// For example, a previous balance of 100 and a reward of 50 give a card animating
				// from 100 to 150, and currentNumGold becomes 150. With no gold reward it stays 0,
				// so later duplicate gold cards count up from 0.
				if(data.SoftCurrencyRewardAmount > 0) {
					currentNumGold = data.PreviousSoftCurrencyBalance;
					rewardedSoftCurrency = data.SoftCurrencyRewardAmount;
					newGoldQuantity = currentNumGold + rewardedSoftCurrency;

					AddCurrencyCard(CapsuleRewardCardInfo.CardType.SoftCurrency, rewardedSoftCurrency, currentNumGold, newGoldQuantity);

					currentNumGold = newGoldQuantity;
				}

				int rewardedHardCurrency = 0;
				currentNumGems = 0;
				int newGemsQuantity = 0;

				if(data.HardCurrencyRewardAmount > 0) {
					currentNumGems = data.PreviousHardCurrencyBalance;
					rewardedHardCurrency = data.HardCurrencyRewardAmount;
					newGemsQuantity = currentNumGems + rewardedHardCurrency;

					AddCurrencyCard(CapsuleRewardCardInfo.CardType.HardCurrency, rewardedHardCurrency, currentNumGems, newGemsQuantity);

					currentNumGems = newGemsQuantity;
				}

                // OrderBy sorts by ascending rarity value and is stable, so tactics of equal
                // rarity keep the order they arrived in.
                List<FighterRewardTacticData> sortedTactics = data.Tactics.OrderBy(t => smTactics[t.id].Rarity.Rarity).ToList();

                foreach(FighterRewardTacticData tactic in sortedTactics) {
					AddTacticCard(tactic);
				}

				foreach(FighterRewardDyeData dye in data.Dyes) {
					AddDyeCard(dye);
				}

				foreach(FighterRewardEmoteData emote in data.Emotes) {
					AddEmoteCard(emote);
				}

				foreach(FighterRewardEquipmentData equipment in data.Equipment) {
					AddEquipmentCard(equipment);
				}
            }
        }


        public override void Initialise()
        {
        }

        public override void Activate()
        {
        }

        /// <summary>
        /// Removes every child of this transform, then fires the view refresh and notifies the
        /// tutorial system that the crate menu closed.
        /// </summary>
        public override void Deactivate() 
        {
			transform.RemoveAllChildren();

			refreshViewTrigger.Fire();
			DLS.DLSManager.DispatchEvent("ON_CRATE_MENU_CLOSED");
		}

        /// <summary>
        /// A PreviousTotalXp above zero means the tactic already had XP before this reward. For
        /// example, with previous 120, reward total 180 and level minimum 100, the gain is 60 and
        /// the bar goes from 20 to 80 out of MaxXpRelativeToLevel. With previous 0, the gain and
        /// the new total both equal tactic.xp, starting from 0.
        /// </summary>
        private void AddTacticCard(FighterRewardTacticData tactic) {
            SMTactic smTactic = smTactics[tactic.id];

			FighterTactic fighterTactic = user.Fighter.GetTactic(tactic.id);

			bool levelledUp = fighterTactic.PreviousTotalXp > 0;

			int xpGained = levelledUp ? tactic.xp - fighterTactic.PreviousTotalXp : tactic.xp;
			int currentXp = levelledUp ? fighterTactic.PreviousTotalXp - fighterTactic.MinTotalXpAtCurrentLevel : 0;
			int newTotalXp = levelledUp ? tactic.xp - fighterTactic.MinTotalXpAtCurrentLevel : tactic.xp;
			int nextLevel = fighterTactic.MaxXpRelativeToLevel;

			bool isNew = tactic.isNew;

			// The tutorial override can only turn a card into new, never the reverse, and it
			// matches on exact id.
			if(!isNew && dls_markAllCardsAsNew != null) {
				for(int i = 0; i < dls_markAllCardsAsNew.Length; i++) {
					if(tactic.id == dls_markAllCardsAsNew[i]) {
						isNew = true;
						break;
					}
				}
			}

			// The subtitle joins the localised rarity name and the generic card label with a
			// space.
			rewardCardInfo.AddCard(smTactic.Icon.Id,
										CapsuleRewardCardInfo.CardType.Tactic,
										LocalisationManager.GetLocale(smTactic.Name.Id),
										string.Format("{0} {1}", LocalisationManager.GetLocale(smTactic.Rarity.Name.Id), LocalisationManager.GetLocale("default_card_label")),
										LocalisationManager.GetFormattedLocale("tactic_status_label", LocalisationManager.GetLocale(smTactic.Name.Id)),
										isNew,
										xpGained, currentXp, newTotalXp, nextLevel, smTactic.Rarity.Rarity,
										fighterTactic.IsMaxLevel);
        }

		private void AddDyeCard(FighterRewardDyeData dye) {
			SMDye smDye = smDyes[dye.id];

			CapsuleRewardCardAnimatedView cardView = rewardCardInfo.AddCard("dye_menu_icon",
											CapsuleRewardCardInfo.CardType.Dye,
											LocalisationManager.GetLocale(smDye.Name.Id),
											LocalisationManager.GetLocale("dye_card_title"),
											string.Empty,
											dye.isNew);

			cardView.SetDyeColors(ColorUtils.FromArray(smDye.Color0), ColorUtils.FromArray(smDye.Color1));

			// A duplicate dye shows a conversion card. If both currencies are positive, only gold
			// is shown and only currentNumGold advances; the gems are not added to the running
			// total.
			if(!dye.isNew && (dye.softCurrency > 0 || dye.hardCurrency > 0)) {
				if(dye.softCurrency > 0) {
		    		cardView.DupRewardCardInfo = new CapsuleRewardCardInfo("iap_soft_s_large",
		    																CapsuleRewardCardInfo.CardType.SoftCurrency,
																			LocalisationManager.GetLocale("gold"),
																			LocalisationManager.GetLocale("currency_card_title"),
																			LocalisationManager.GetFormattedLocale("currency_status_label", LocalisationManager.GetLocale("gold")),
																			false,
																			dye.softCurrency,
																			currentNumGold,
																			currentNumGold + dye.softCurrency);

		    		currentNumGold += dye.softCurrency;
		    	} else if(dye.hardCurrency > 0) {
		    		cardView.DupRewardCardInfo = new CapsuleRewardCardInfo("iap_hard_s_large",
		    																CapsuleRewardCardInfo.CardType.HardCurrency,
		    																LocalisationManager.GetLocale("gems"),
		    																LocalisationManager.GetLocale("currency_card_title"),
		    																LocalisationManager.GetFormattedLocale("currency_status_label", LocalisationManager.GetLocale("gems")),
		    																false,
		    																dye.hardCurrency,
		    																currentNumGems,
		    																currentNumGems + dye.hardCurrency);

					currentNumGems += dye.hardCurrency;
				}
			}
		}

		/// <summary>
		/// An emote without an image becomes a text card, and the description id is passed where
		/// the image id would go.
		/// </summary>
		private void AddEmoteCard(FighterRewardEmoteData emote) {
			SMEmote smEmote = smEmotes[emote.id];

			string cardImage;
			CapsuleRewardCardInfo.CardType imageType;

			if(smEmote.Image == null) {
				imageType = CapsuleRewardCardInfo.CardType.EmoteText;
				cardImage = smEmote.Description.Id;
			} else {
				imageType = CapsuleRewardCardInfo.CardType.Emote;
				cardImage = smEmote.Image.Id;
			}

    		CapsuleRewardCardAnimatedView cardView = rewardCardInfo.AddCard(cardImage,
											imageType,
											LocalisationManager.GetLocale(smEmote.Name.Id),
											LocalisationManager.GetLocale("emote_card_title"),
											string.Empty,
											emote.isNew);

    		// Same conversion rule as for dyes: gold takes precedence, and the conversion card
    		// animates from the running balance left by earlier cards.
    		if(!emote.isNew && (emote.softCurrency > 0 || emote.hardCurrency > 0)) {
		    	if(emote.softCurrency > 0) {
		    		cardView.DupRewardCardInfo = new CapsuleRewardCardInfo("iap_soft_s_large",
		    																CapsuleRewardCardInfo.CardType.SoftCurrency,
		    																LocalisationManager.GetLocale("gold"),
		    																LocalisationManager.GetLocale("currency_card_title"),
		    																LocalisationManager.GetFormattedLocale("currency_status_label", LocalisationManager.GetLocale("gold")),
		    																false,
		    																emote.softCurrency,
		    																currentNumGold,
		    																currentNumGold + emote.softCurrency);

					currentNumGold += emote.softCurrency;
				} else if(emote.hardCurrency > 0) {
		    		cardView.DupRewardCardInfo = new CapsuleRewardCardInfo("iap_hard_s_large",
		    																CapsuleRewardCardInfo.CardType.HardCurrency,
		    																LocalisationManager.GetLocale("gems"),
		    																LocalisationManager.GetLocale("currency_card_title"),
		    																LocalisationManager.GetFormattedLocale("currency_status_label", LocalisationManager.GetLocale("gems")),
		    																false,
		    																emote.hardCurrency,
		    																currentNumGems,
		    																currentNumGems + emote.hardCurrency);

		    		currentNumGems += emote.hardCurrency;
		    	}
    		}
		}

        /// <summary>
        /// New items keep the defaults: progress from 0 to their xp against LevelXp[1], which needs
        /// at least two entries. Owned items use the same previous-XP arithmetic as tactics,
        /// relative to the current level's minimum.
        /// </summary>
        private void AddEquipmentCard(FighterRewardEquipmentData equipmentData) {
            SMEquipment smEquipment  = smEquipments[equipmentData.id];
            SMEquipmentRarity smEquipmentRarity = smEquipment.Rarity;

            int xpGained = 0, currentXp = 0, newTotalXp = 0;
            int nextLevel = smEquipmentRarity.LevelXp[1];
            bool isMaxed = false;
            bool showPrestigeIcon = false;

            if(equipmentData.isNew == false) {
                FighterEquipmentItem fighterEquipmentItem = user.Fighter.GetEquipment(equipmentData.id);
                bool levelledUp = fighterEquipmentItem.PreviousXp > 0;

                currentXp = levelledUp ? fighterEquipmentItem.PreviousXp - fighterEquipmentItem.MinXpAtLevel : 0;
                newTotalXp = levelledUp ? equipmentData.xp - fighterEquipmentItem.MinXpAtLevel : equipmentData.xp;
                nextLevel = fighterEquipmentItem.MaxXpAtLevel - fighterEquipmentItem.MinXpAtLevel;
                xpGained = levelledUp ? equipmentData.xp - fighterEquipmentItem.PreviousXp : equipmentData.xp;
                isMaxed = fighterEquipmentItem.IsMaxLevel;
                showPrestigeIcon = fighterEquipmentItem.SmEquipmentLevel.PrestigeLevel > 0;
            } else {
                currentXp = 0;
                newTotalXp = equipmentData.xp;
                xpGained = equipmentData.xp;
            }

            // The name and image always come from the first level entry, whatever level the item
            // has reached.
            string equipmentName = LocalisationManager.GetLocale(smEquipment.Levels[0].Name.Id);

            CapsuleRewardCardAnimatedView cardView = rewardCardInfo.AddCard(smEquipment.Levels[0].Image.Id,
                                                                            CapsuleRewardCardInfo.CardType.Equipment,
                                                                            equipmentName,
                                                                            LocalisationManager.GetLocale("equipment_card_title"),
                                                                            LocalisationManager.GetFormattedLocale("tactic_status_label", equipmentName),
                                                                            equipmentData.isNew,
                                                                            xpGained, currentXp, newTotalXp, nextLevel, -1,
                                                                            isMaxed, showPrestigeIcon);
        }

		/// <summary>
		/// Any type other than HardCurrency is drawn as a gold card.
		/// </summary>
		private void AddCurrencyCard(CapsuleRewardCardInfo.CardType type, int rewardedQuantity, int oldQuantity, int newQuantity) {
			if(type == CapsuleRewardCardInfo.CardType.HardCurrency) {
				rewardCardInfo.AddCard("iap_hard_s_large",
										CapsuleRewardCardInfo.CardType.HardCurrency,
										LocalisationManager.GetLocale("gems"),
										LocalisationManager.GetLocale("currency_card_title"),
										LocalisationManager.GetFormattedLocale("currency_status_label", LocalisationManager.GetLocale("gems")),
										false,
										rewardedQuantity,
										oldQuantity,
										newQuantity);
			} else {
				rewardCardInfo.AddCard("iap_soft_s_large",
										CapsuleRewardCardInfo.CardType.SoftCurrency,
										LocalisationManager.GetLocale("gold"),
										LocalisationManager.GetLocale("currency_card_title"),
										LocalisationManager.GetFormattedLocale("currency_status_label", LocalisationManager.GetLocale("gold")),
										false,
										rewardedQuantity,
										oldQuantity,
										newQuantity);
			}
		}

        /// <summary>
        /// Also subscribed to the fail signal, so a failed open closes the popup without showing
        /// cards.
        /// </summary>
        private void Close()
        {
			if(!Global.TutorialComplete) {
				DLS.DLSManager.Unregister("CrateOpening.MarkTacticCardAsNew");
				DLS.DLSManager.DispatchEvent("ON_OPEN_CRATE_SCENE_CLOSED");
			}

			// The handlers are unsubscribed before the object is destroyed so the signals cannot
			// reach this view after it is gone. Unity defers Destroy to the end of the frame, so
			// OnClose still runs with this object alive.
			capsuleOpenSuccessSignal.Event -= OnCapsuleOpenSuccess;
			capsuleOpenFailSignal.Event -= Close;

			refreshViewTrigger.Fire();

            GameObject.Destroy(gameObject);

			if(CapsuleData.OnClose != null) {
				CapsuleData.OnClose(CapsuleData);
			}
        }

        public void OnOkClick() {
			Close();
		}

        public void OnClick() {
        	// TryTransition returning false means there is no further card step to play, so the
        	// next click closes the popup.
        	bool isDone = !rewardCardInfo.TryTransition();

        	if(isDone) {
        		Close();
        	}
        }

        public class Factory : GameObjectFactory<CapsuleOpeningView>, IPopupViewFactory<CapsuleData>
        {
            [Inject("PopupLayer")]
            IViewContainer parent;

            /// <summary>
            /// This hides the base Create with new, so it only runs when called through this type
            /// or IPopupViewFactory. Data is assigned before Init because Init reads it. SetParent
            /// with false keeps the prefab's local layout.
            /// </summary>
            public new void Create(CapsuleData data)
            {
				var instance = base.Create();
				instance.CapsuleData = data;
				instance.Init();
				instance.transform.SetParent(parent.transform, false);
            }
        }
    }
}
