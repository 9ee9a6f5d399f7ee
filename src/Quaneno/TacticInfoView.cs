/*
 * Shows a popup describing one tactic card: a card preview, the localised name and description,
 * rarity, tactic type, stats, and use and upgrade buttons. A caller builds it through the nested
 * Factory, which places it on the popup layer, and then calls SetCard with a TacticCard. SetCard
 * creates the card preview on its first call and refreshes every label on each call. Presses on
 * the use and upgrade buttons are passed on as UseButtonClick and UpgradeButtonClick events that
 * carry the view. The close button and the back button both destroy the view, and Activate and
 * Deactivate add and remove the back-button handler as a pair.
 */
using System;
using Pellabex.Assets;
using Pellabex.Extensions;
using Pellabex.UI;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Pellabex.Quaneno.Controller;

namespace Pellabex.Quaneno
{
    public class TacticInfoView : ViewBase
    {
        /// <summary>
        /// Handlers receive the view that raised the event, so one subscriber can tell several
        /// popups apart.
        /// </summary>
        public delegate void UseButtonClickEventHandler(TacticInfoView source);

        public delegate void UpgradeButtonClickEventHandler(TacticInfoView source);

        [SerializeField]
        private Transform tacticCardHolder;

        [SerializeField]
        private Button useButton;

        [SerializeField]
        private Button upgradeButton;
        
        [SerializeField]
        private TextMeshProUGUI tacticNameText;

        [SerializeField]
        private TextMeshProUGUI tacticDescriptionText;

        [SerializeField]
        private TextMeshProUGUI useButtonText;

        [SerializeField]
        private TextMeshProUGUI upgradeButtonText;

        [SerializeField]
        private TextMeshProUGUI moveNotFoundText;

        [SerializeField]
        private TextMeshProUGUI rarityTitleText;

        [SerializeField]
        private TextMeshProUGUI rarityText;

        [SerializeField]
        private TextMeshProUGUI tacticTypeTitleText;

        [SerializeField]
        private TextMeshProUGUI tacticTypeText;

        [SerializeField]
        private TacticInfoStatsView tacticStats;

        /// <summary>
        /// Built on the first SetCard call and reused after that, so calling SetCard again updates
        /// one preview instead of stacking new ones.
        /// </summary>
        private TacticCardView tacticCardView;

        public override ViewType ViewType
        {
            get
            {
                return Pellabex.UI.ViewType.TacticInfo;
            }
        }

        public event UseButtonClickEventHandler UseButtonClick;

        public event UpgradeButtonClickEventHandler UpgradeButtonClick;

        /// <summary>
        /// Does nothing when no handler is subscribed; OnUpgradeClick below works the same way.
        /// </summary>
        public void OnUseClick()
        {
            if (UseButtonClick != null)
            {
                UseButtonClick.Invoke(this);
            }
        }

        public void OnUpgradeClick()
        {
            if (UpgradeButtonClick != null)
            {
                UpgradeButtonClick.Invoke(this);
            }
        }

        public void OnCloseClick()
        {
            Hide();
        }

        /// <summary>
        /// Destroys the whole GameObject rather than deactivating it, so showing a card again needs
        /// a new view from Factory.
        /// </summary>
        public void Hide()
        {
            UnityEngine.Object.Destroy(gameObject);
        }

        public void SetCard(TacticCard data)
        {
            if (tacticCardView == null)
            {
                // Instantiates the card prefab as a child of tacticCardHolder, so the preview
                // takes that holder's place in the layout.
                GameObject tacticCardGo = GameObjectUtils.InstantiatePrefab("Meta/TacticCardView", "TacticCardView", tacticCardHolder);

                tacticCardView = tacticCardGo.GetComponent<TacticCardView>();
            }

            tacticCardView.SetCard(data, false, false);

            tacticNameText.SetLocale(data.TacticNameKey);
            tacticDescriptionText.SetLocale(data.TacticDescriptionKey);

            // Two layouts: an interactive one with the buttons and no not-found notice, and an
            // info-only one where both buttons are hidden and the notice appears only for cards
            // that have not been found.
            if (!data.InfoDisplayOnly)
            {
                useButtonText.SetLocale("use_button_label", true);
                // The upgrade label takes two parameters, a sprite tag and the cost as text, so an
                // UpgradeCost of 250 is passed as "250".
                upgradeButtonText.SetLocale("upgrade_button_label", true, new LocaleParam("  <sprite=1>"), new LocaleParam(data.UpgradeCost.ToString()));

                // A card that cannot be upgraded hides the button entirely instead of greying it
                // out.
                upgradeButton.gameObject.SetActive(data.CanUpgrade);

                // The use button stays visible but is inactive unless the card is found and not
                // already in the deck; a found card already in the deck gets a greyed button.
                useButton.interactable = data.IsFound && !data.InDeck;
                moveNotFoundText.gameObject.SetActive(false);
            }
            else
            {
                upgradeButton.gameObject.SetActive(false);
                useButton.gameObject.SetActive(false);
                moveNotFoundText.SetLocale("move_not_found");
                moveNotFoundText.gameObject.SetActive(!data.IsFound);
            }

            SetMoveStatsText(data);
        }

        private void SetMoveStatsText(TacticCard data)
        {
            string tacticType = data.smTactic.Type;
            tacticTypeTitleText.SetLocale("tactic_type_label");
            tacticTypeText.text = GetShownTacticType(tacticType);

            // The rarity name is looked up through its localisation id, and the first three
            // entries of RarityColor are read as red, green and blue, with alpha left at 1 by the
            // three-argument Color constructor.
            string rarityName = LocalisationManager.GetLocale(data.smTactic.Rarity.Name.Id);
            rarityTitleText.SetLocale("rarity_label");
            rarityText.text = rarityName.ToString();
            var rarityRGB = data.smTactic.Rarity.RarityColor;
            rarityText.color = new Color(rarityRGB[0], rarityRGB[1], rarityRGB[2]);
            tacticStats.Init(data);
        }

        /// <summary>
        /// Reduces the internal type string to one of three localised categories: "SetFlag" gives
        /// the passive text, "DoMoves" gives the immediate text, and any other string, unknown ones
        /// included, gives the strategic text.
        /// </summary>
        private string GetShownTacticType(string tacticType)
        {
            string shownType;
            switch (tacticType)
            {
                case "DoMoves":
                case "DoBreakingMove":
                    shownType = LocalisationManager.GetLocale("shown_tactic_type_immediate");
                    break;

                case "Counterattack":
                case "SetFlag":
                case "DeployBot":
                    shownType = LocalisationManager.GetLocale("shown_tactic_type_passive");
                    break;

                default:
                    shownType = LocalisationManager.GetLocale("shown_tactic_type_strategic");
                    break;
            }

            return shownType;
        }

        public override void Initialise()
        {
        }

        /// <summary>
        /// Registers at overlay level while the view is active; Deactivate must remove the same
        /// delegate so that a destroyed view is not called back.
        /// </summary>
        public override void Activate()
        {
            BackButtonManager.Register(OnBackButton, BackPressLevel.Overlay);
        }

        public override void Deactivate()
        {
            BackButtonManager.Unregister(OnBackButton);
        }

        private void OnBackButton()
        {
            Hide();
        }

        /// <summary>
        /// Create builds the view through the base factory and then makes it the active view of the
        /// injected popup layer; Build exposes that same path through IViewFactory.
        /// </summary>
        public class Factory : GameObjectFactory<TacticInfoView>, IViewFactory
        {
            [Inject("PopupLayer")]
            private IViewContainer popupLayerContainer;

            public override TacticInfoView Create()
            {
                var view = base.Create();

                popupLayerContainer.SetActiveView(view);

                return view;
            }

            public IView Build()
            {
                return Create();
            }
        }

        /// <summary>
        /// Bundles a card with a source position and a horizontal scroll offset; the setters are
        /// private, so the values are fixed once the object is built.
        /// </summary>
        public class Data
        {
            public Data(Vector3 sourcePosition, float scrollXPosition, TacticCard tacticCard)
            {
                TacticCard = tacticCard;
                SourcePosition = sourcePosition;
                ScrollXPosition = scrollXPosition;
            }

            public Vector3 SourcePosition
            {
                get;
                private set;
            }

            public float ScrollXPosition
            {
                get;
                private set;
            }

            public TacticCard TacticCard
            {
                get;
                private set;
            }
        }
    }
}
