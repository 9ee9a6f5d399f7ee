/*
 * Fills one pooled row of the rank progression list from RankProgressionEntryData. Populate sets
 * the rank number, icon and name, then builds the star progress, the unlocked equipment and tactic
 * cards and the arena unlocked at that rank, and finally highlights the user's own row. Colours
 * and locked states come from comparing the row's rank number with the user's. The card container
 * is emptied before each fill because the row is reused for other ranks. Info requests from the
 * cards are passed to callbacks held by the entry data.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Pellabex;
using System;
using Pellabex.UI;
using TMPro;
using Pellabex.Utils;
using Pellabex.Assets;
using Pellabex.Extensions;

namespace Pellabex.Quaneno
{
    public class RankProgressionEntry : PooledLayoutEntry
    {
        [SerializeField] Image entryBackground;
        [SerializeField] Sprite userBackgroundSprite;
        [SerializeField] Sprite entryBackgroundSprite;
        [SerializeField] Image rankIcon;
        [SerializeField] TextMeshProUGUI rankNumber;
        [SerializeField] TextMeshProUGUI rankName;
        [SerializeField] MenuRankStarsView rankStarPanel;
        [SerializeField] RectTransform cardContainer;
        [SerializeField] GameObject tacticCardInfoPrefab;
        [SerializeField] GameObject arenaContainer;
        [SerializeField] Image arenaIcon;
        [SerializeField] TextMeshProUGUI arenaName;
        [SerializeField] Color disabledColor;
        [SerializeField] Color activeColor;
        [SerializeField] Color arenaColor;

        [SerializeField] GameObject rankUpEffect;

        Model.RankProgressionEntryData entryData;
        SMRank smRank;
        int userRank;

        public override void Populate(object data)
        {
            // The pooled data is cast with 'as', so anything other than RankProgressionEntryData
            // leaves entryData null.
            entryData = data as Model.RankProgressionEntryData;
            smRank = entryData.SmRank;
            userRank = entryData.UserRank;

            rankNumber.text = smRank.Rank.ToString();
            rankIcon.sprite = AssetManager.GetUnityAsset<Sprite>(smRank.IconLarge.Id);
            
            rankName.SetLocale(smRank.Name.Id);
            // Rows whose rank number is equal to or greater than the user's get the active colour;
            // smaller numbers are dimmed.
            rankName.color = smRank.Rank >= userRank ? activeColor : disabledColor;

            HandleRankStars();
            ClearUnlockedContainer();

            ShowUnlockedEquipment();
            ShowUnlockedTactics();
            HandleArena();

            if (entryData.IsUserEntry)
            {
                HighlightEntry();
            }
            else
            {
                RemoveHighlight();
            }

            rankUpEffect.SetActive(entryData.NewRank);
        }

        private void HandleRankStars()
        {
            // Rank 1 has no previous rank, so it shows no stars.
            if(smRank.Rank != 1)
            {
                SMRank prevSMRank = (SMRank)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", smRank.Rank - 1);
                // The span is the previous rank's points minus this rank's. Example: 1200 for the
                // previous rank and 1000 here gives a span of 200.
                int pointsFromPrevRank = prevSMRank.Points - smRank.Points;
                int userPointsFromCurrRank;

                // Rows numbered above the user's show a full span, the user's own row shows the
                // user's points beyond this rank's threshold, and rows below show zero.
                if (smRank.Rank > userRank)
                {
                    userPointsFromCurrRank = pointsFromPrevRank;
                }
                else if (smRank.Rank == userRank)
                {
                    userPointsFromCurrRank = Global.User.Fighter.RankPoints - smRank.Points;
                }
                else
                {
                    userPointsFromCurrRank = 0;
                }

                rankStarPanel.gameObject.SetActive(true);
                rankStarPanel.Initialize(pointsFromPrevRank, userPointsFromCurrRank);
            }
            else
            {
                rankStarPanel.gameObject.SetActive(false);
            }
        }

        private void ClearUnlockedContainer()
        {
            cardContainer.RemoveAllChildren();
        }

        private void ShowUnlockedTactics()
        {
            var staticModel = StaticModelManager.GetStaticModel<SMTactic>();
            var cards = new List<SMTactic>();

            var classStartTacticIds = new List<string> { };

            // At rank 11 the starting decks of the "fisherman" and "rogue" classes are collected
            // so that their tactics are left out of the unlock list.
            if(smRank.Rank == 11)
            {
                var smFighterClasses = StaticModelManager.GetStaticModel<SMFighterClass>();
                var fisherman = smFighterClasses["fisherman"];
                var rogue = smFighterClasses["rogue"];

                for(int t = 0; t < fisherman.StartDeck.Length; t++)
                {
                    classStartTacticIds.Add(fisherman.StartDeck[t].Id);
                }

                for (int t = 0; t < rogue.StartDeck.Length; t++)
                {
                    classStartTacticIds.Add(rogue.StartDeck[t].Id);
                }
            }

            foreach (SMTactic smTactic in staticModel.Values)
            {
                // Lists a tactic only if it is selectable, unlocks at exactly this rank and is not
                // excluded above.
                if (smTactic.Selectable && smTactic.UnlockRank == smRank.Rank && !classStartTacticIds.Contains(smTactic.Id))
                {
                    cards.Add(smTactic);
                }
            }

            foreach (SMTactic smTactic in cards)
            {
                AddUnlockedTactic(smTactic);
            }
        }

        private void AddUnlockedTactic(SMTactic smTactic)
        {
            var cardInfoDisplay = GameObjectUtils.InstantiatePrefab<TacticCardInfoDisplay>(tacticCardInfoPrefab, smTactic.Name.En, cardContainer);
            // A card is marked locked when the user's rank number is greater than the unlock rank
            // and the fighter does not own the tactic.
            var locked = userRank > smTactic.UnlockRank && !Global.User.Fighter.HasTactic(smTactic.Id);
            cardInfoDisplay.Init(smTactic, locked);
			cardInfoDisplay.RequestTacticInfo += this.OnRequestTacticInfo;
        }

        private void ShowUnlockedEquipment()
        {
            var staticModel = StaticModelManager.GetStaticModel<SMEquipment>();
            var cards = new List<SMEquipment>();
            var startingEquipmentIds = new List<string> { };
            bool hasNonStarting = false;

            foreach (SMEquipment smEquipment in staticModel.Values)
            {
                if (smEquipment.Rewardable)
                {
                    // Notes whether any rewardable equipment unlocks at a rank other than 11.
                    if (smEquipment.UnlockRank != 11)
                    {
                        hasNonStarting = true;
                    }

                    if (smEquipment.UnlockRank == smRank.Rank && !startingEquipmentIds.Contains(smEquipment.Id))
                    {
                        cards.Add(smEquipment);
                    }
                }
            }

            // If every rewardable item unlocks at rank 11, the row shows no equipment cards at
            // all.
            if (hasNonStarting)
            {
                foreach (SMEquipment smEquipment in cards)
                {
                    AddUnlockedEquipment(smEquipment);
                }
            }
        }

        private void AddUnlockedEquipment(SMEquipment smEquipment)
        {
            // The card is named after the English name of the first level and uses the same locked
            // rule as tactics.
            var cardInfoDisplay = GameObjectUtils.InstantiatePrefab<TacticCardInfoDisplay>(tacticCardInfoPrefab, smEquipment.Levels[0].Name.En, cardContainer);
            var locked = userRank > smEquipment.UnlockRank && !Global.User.Fighter.HasEquipment(smEquipment.Id);
            cardInfoDisplay.Init(smEquipment, locked);
            cardInfoDisplay.RequestEquipmentInfo += this.OnRequestEquipmentInfo;
        }

        void OnRequestEquipmentInfo(FighterEquipmentItem equipmentItem)
        {
            entryData.OnRequestEquipmentInfo(equipmentItem);
        }

        void OnRequestTacticInfo(GameObject source, TacticCard tacticCard)
        {
            entryData.OnRequestTacticInfo(source, tacticCard);
        }

        private void HandleArena()
        {
            var staticModel = StaticModelManager.GetStaticModel<SMArena>();

            // Only the first arena found with this unlock rank is shown; if none matches, the
            // arena section is hidden.
            foreach (SMArena smArena in staticModel.Values)
            {
                if (smArena.UnlockRank == smRank.Rank)
                {
                    ShowArena(smArena);
                    return;
                }
            }

            arenaContainer.SetActive(false);
        }

        private void ShowArena(SMArena smArena)
        {
            // Arenas unlocked at or above the user's rank number use the normal image and colour;
            // the others use the disabled image and colour.
            string arenaAssetId = smArena.UnlockRank >= userRank ? smArena.Image.Id : smArena.ImageDisabled.Id;
            arenaIcon.sprite = AssetManager.GetUnityAsset<Sprite>(arenaAssetId);
            arenaName.SetLocale(smArena.Name.Id);
            arenaName.color = smArena.UnlockRank >= userRank ? arenaColor : disabledColor;
            arenaContainer.SetActive(true);
        }

        public void HighlightEntry()
        {
            entryBackground.sprite = userBackgroundSprite;
        }

        private void RemoveHighlight()
        {
            entryBackground.sprite = entryBackgroundSprite;
        }
    }
}
