/*
 * Shows a profile card for the user held in Global.User: name, fight stats, fighter portrait,
 * guild badge, rank, public id and current deck. The Factory creates the view, populates it and
 * activates it in the popup layer. Populate sets the localised labels, stores the user, then
 * SetUserData fills the stats and badges and PopulateDeck fills the card slots. The deck is built
 * from the injected ClassTacticsWorkingModel's selected tactics, matched to the user's owned
 * tactics and to the static tactic and rarity tables.
 */
using Pellabex.Assets;
using Pellabex.Quaneno.Controller;
using Pellabex.UI;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Pellabex.Quaneno
{
    public class UserInfoCardView : PopupViewBase<UserInfoCardView.Data>
    {
        public class Factory : GameObjectFactory<UserInfoCardView>, IPopupViewFactory<Data>
        {
            [Inject("PopupLayer")]
            private IViewContainer popupLayerContainer;

            public void Create(Data data)
            {
                UserInfoCardView view = Create();
                view.Populate(data);

                popupLayerContainer.SetActiveView(view);
            }
        }

        public class Data
        {
            public Data(object data)
            {
                InfoCardData = data;
            }

            public object InfoCardData
            {
                get;
                private set;
            }
        }

        [SerializeField]
        TextMeshProUGUI titleText;
        [SerializeField]
        TextMeshProUGUI userNameText;
        [SerializeField]
        TextMeshProUGUI guildNameText;
        [SerializeField]
        GuildBadgeView guildBadgeView;
        [SerializeField]
        GameObject blankBadge;
        [SerializeField]
        TextMeshProUGUI fightStatsTitle;
        [SerializeField]
        TextMeshProUGUI deckTitle;
        [SerializeField]
        Image fighterIcon;
        [SerializeField]
        Image rankIcon;
        [SerializeField]
        TextMeshProUGUI rankNumber;
        [SerializeField]
        TextMeshProUGUI eloTitle;
        [SerializeField]
        TextMeshProUGUI eloText;
        [SerializeField]
        TextMeshProUGUI totalFightsTitle;
        [SerializeField]
        TextMeshProUGUI totalFightsText;
        [SerializeField]
        TextMeshProUGUI victoriesTitle;
        [SerializeField]
        TextMeshProUGUI victoriesText;
        [SerializeField]
        TextMeshProUGUI winRateTitle;
        [SerializeField]
        TextMeshProUGUI winRateText;
        [SerializeField]
        TextMeshProUGUI publicIdTitle;
        [SerializeField]
        TextMeshProUGUI publicIdText;
        
        [SerializeField]
        TacticCardInfoDisplay[] cardViews;

        /// <summary>
        /// Static tactic and rarity records keyed by id; PopulateDeck reads them with the indexer,
        /// so a missing id throws KeyNotFoundException.
        /// </summary>
        [Inject]
        Dictionary<string, SMTactic> smTactics;
        [Inject]
        Dictionary<string, SMTacticRarity> smTacticRarities;
        [Inject]
        ClassTacticsWorkingModel workingModel;

        /// <summary>
        /// Set in Populate; SetUserData and PopulateDeck read it, so they must run after it is
        /// assigned.
        /// </summary>
        User user;

        #region IView implementation
        public override void Activate()
        {
        }
        public override void Deactivate()
        {
        }
        public override void Initialise()
        {
        }
        public override void Populate(Data data)
        {
            titleText.SetLocale("player_profile_label", true);

            eloTitle.SetLocale("elo_label", true);
            totalFightsTitle.SetLocale("total_fights_label", true);
            victoriesTitle.SetLocale("victories_label", true);
            winRateTitle.SetLocale("win_rate_label", true);

            deckTitle.SetLocale("deck_label", false);
            fightStatsTitle.SetLocale("fight_stats_label", false);

            user = Global.User;
            SetUserData();
            PopulateDeck();
        }
        #endregion

        public void SetUserData()
        {
            userNameText.text = user.Name;

            victoriesText.text = user.Fighter.Victories.ToString();
            // The shown rate is 5 + round(victories / total fights × 95). For example, 3 victories
            // in 4 fights give 0.75 × 95 = 71.25, which rounds to 71, shown as "76%". With zero
            // victories "-" is shown and no division is done.
            winRateText.text = user.Fighter.Victories > 0 ? string.Format("{0}%", 5 + Mathf.RoundToInt((float)user.Fighter.Victories /
                (float)user.Fighter.TotalFights * 95)) : "-";

            eloText.text = user.Fighter.Elo.ToString();
            totalFightsText.text = user.Fighter.TotalFights.ToString();

            SMFighterClass fighterClass = StaticModelManager.GetStaticModelObject<SMFighterClass>(user.Fighter.ClassId);
            Sprite fighterClassSprite = AssetManager.GetUnityAsset<Sprite>(fighterClass.PortraitAsset.Id);
            fighterIcon.sprite = fighterClassSprite;

            Net.GuildData guild = user.Guild;
            // With a guild the blank badge is hidden and the badge view is set up but not switched
            // on here; without one the badge view is hidden and the blank badge is shown.
            if (guild != null)
            {
                guildNameText.text = user.Guild.name;
                guildBadgeView.Init(user.Guild.badgeBackground, user.Guild.badgeForeground,
                    user.Guild.badgeBackgroundDye0, user.Guild.badgeBackgroundDye1, user.Guild.badgeForegroundDye, false);
                blankBadge.SetActive(false);
            }
            else
            {
                guildNameText.SetLocale("no_guild_label", false);
                guildBadgeView.gameObject.SetActive(false);
                blankBadge.SetActive(true);
            }

            // The rank record comes from the fighter's rank id; its small icon and rank number
            // fill the rank display.
            SMRank smRank = StaticModelManager.GetStaticModelObject<SMRank>(user.Fighter.GetRankId());
            Sprite rankSprite = AssetManager.GetUnityAsset<Sprite>(smRank.IconSmall.Id);
            rankIcon.sprite = rankSprite;
            rankNumber.text = smRank.Rank.ToString();

            publicIdTitle.SetLocale("public_id_label", true);
            publicIdText.text = user.PublicID;
        }

        private void PopulateDeck()
        {
            // Only tactics marked selected for the model's current class index are kept, which
            // gives the deck for that class.
            List<WorkingTactic> workingTactics = workingModel.WorkingTactics.Where(t => t.IsSelected(workingModel.ClassIndex)).ToList();
            for (int i = 0; i < workingTactics.Count; i++)
            {
                WorkingTactic workingDeckTactic = workingTactics[i];

                // The user's fighter must own each selected tactic, since the result of Find is
                // used with no null check.
                FighterTactic tactic = user.Fighter.tactics.Find((FighterTactic t) => { return t.Id == workingDeckTactic.Id; });
                SMTactic smTactic = smTactics[tactic.Id];
                SMTacticRarity smRarity = smTacticRarities[smTactic.Rarity.Id];
                SMTacticParameters smParameters = TacticManager.GetTacticParameters(smTactic.Id, tactic.Level);

                // A tactic with no parameters for its owned level is skipped, so its slot keeps
                // whatever card it showed before.
                if (smParameters != null)
                {
                    TacticCard tacticCard = new TacticCard(workingDeckTactic, tactic, smTactic, smParameters, smRarity, true, user.SoftCurrency, workingModel.ClassIndex, false);

                    // The slot comes from the tactic's index for the current class, and it must
                    // lie within the cardViews array.
                    SetDeckCard(workingDeckTactic.Indices[workingModel.ClassIndex], tacticCard);
                }
            }
        }

        private void SetDeckCard(int index, TacticCard tacticCard)
        {
            cardViews[index].SetCard(tacticCard);
        }

        public void OnCloseClick()
        {
            // Destroys the whole popup object; this view registers no back-button handler, so
            // closing works only through this call.
            GameObject.Destroy(gameObject);
        }
    }
}
