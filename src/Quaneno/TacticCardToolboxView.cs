/*
 * Shows a popup for one tactic card, placed beside the UI element it was opened from, with use,
 * upgrade and info buttons. Populate stores the data, creates the card view once under
 * tacticCardHolder and fills the card and buttons. Show then activates the panel. While data is
 * set and has a source transform, LateUpdate moves the panel to that source each frame. The button
 * handlers raise events carrying the current card, and Hide clears the data so the tracking stops.
 */
using Pellabex;
using Pellabex.Utils;
using Pellabex.Assets;
using Pellabex.DLS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class TacticCardToolboxView : MonoBehaviour
    {
        /// <summary>
        /// Moved onto the source position each frame; its pivot flips between bottom and centre
        /// depending on where the source is.
        /// </summary>
        [SerializeField] private Transform targetTransform;
        /// <summary>
        /// Inner panel whose pivot and anchored offset follow targetTransform's pivot choice in
        /// UpdatePosition.
        /// </summary>
        [SerializeField] private RectTransform toolboxTransform;
        [SerializeField] private Transform tacticCardHolder;
        [SerializeField] private Button useButton;
        [SerializeField] private Button upgradeButton;
        [SerializeField] private Button infoButton;
        [SerializeField] private TextMeshProUGUI useButtonText;
        [SerializeField] private TextMeshProUGUI upgradeButtonText;
        [SerializeField] private TextMeshProUGUI infoButtonText;
        [SerializeField] private TextMeshProUGUI upgradeCostText;

        /// <summary>
        /// Created on the first Populate and reused afterwards, so repeated Populate calls never
        /// add a second card view.
        /// </summary>
        private TacticCardView tacticCardView;
        /// <summary>
        /// Null while hidden; LateUpdate, Start and the click handlers all read the card through
        /// this field.
        /// </summary>
        private TacticCardToolboxData data;

        /// <summary>
        /// Upward offset of the toolbox when the source sits at or above world y 0.
        /// </summary>
        private const float Y_OFFSET = 80;
        private Vector2 CENTERED_PIVOT = new Vector2(0.5f, 0.5f);
        private Vector2 BOTTOM_PIVOT = new Vector2(0.5f, 0f);

        public delegate void UpgradeButtonClickEventHandler (TacticCardToolboxView source, TacticCard tacticCard);
        public event UpgradeButtonClickEventHandler UpgradeButtonClick;

        public delegate void InfoButtonClickEventHandler (TacticCardToolboxView source, TacticCard tacticCard);
        public event InfoButtonClickEventHandler InfoButtonClick;

        public event UseButtonClickEventHandler<TacticCardToolboxView> UseButtonClick;

        public void Populate (TacticCardToolboxData data)
        {
            this.data = data;

            if (tacticCardView == null)
            {
                // Loads the card prefab into the holder and keeps its TacticCardView component.
                tacticCardView = GameObjectUtils.InstantiatePrefab("Meta/TacticCardView", "TacticCardView", tacticCardHolder).GetComponent<TacticCardView>();
            }

            SetData();
        }

        public void Show()
        {
            gameObject.SetActive(true);

            // While the tutorial is unfinished, opening the toolbox dispatches a named event for
            // the tutorial system.
            if(!Global.TutorialComplete){
                DLSManager.DispatchEvent("ON_TACTIC_TOOLBOX");
            }
        }

        public void Hide()
        {
            // Clearing data stops LateUpdate from repositioning the hidden panel.
            data = null;
            gameObject.SetActive(false);
        }

        private void Start()
        {
            // Populate may run before Start, so SetData is applied again here once the component
            // starts.
            if (data != null)
            {
                SetData();
            }
        }

        private void LateUpdate()
        {
            // A toolbox opened without a source transform keeps its last position.
            if (data != null && data.SourceTransform != null)
            {
                UpdatePosition();
            }
        }

        private void UpdatePosition()
        {
            Vector3 position = data.SourceTransform.position;
            RectTransform sourceRectTransform = data.SourceTransform.GetComponent<RectTransform>();
            RectTransform rectTransform = targetTransform.GetComponent<RectTransform>();

            // A source below world y 0 gets bottom pivots and no extra offset; otherwise the
            // pivots are centred and the toolbox is raised by Y_OFFSET.
            if (position.y < 0)
            {
                targetTransform.GetComponent<RectTransform>().pivot = BOTTOM_PIVOT;
                toolboxTransform.pivot = BOTTOM_PIVOT;
                toolboxTransform.anchoredPosition = new Vector2(0, 0);
            }
            else
            {
                targetTransform.GetComponent<RectTransform>().pivot = CENTERED_PIVOT;
                toolboxTransform.pivot = CENTERED_PIVOT;
                toolboxTransform.anchoredPosition = new Vector2(0, Y_OFFSET);
            }

            // The target takes the source's world position first, then its anchored y is lowered
            // by half the source height. For a source 200 tall, that is 100 units lower.
            targetTransform.position = new Vector3(position.x, position.y, position.z);
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.anchoredPosition.y - sourceRectTransform.rect.height / 2);
        }

        private void SetData()
        {
            // Positions the panel right away rather than waiting for the next LateUpdate.
            if (data.SourceTransform != null)
            {
                UpdatePosition();
            }
            // Uses false for the second argument, so the card inside the toolbox gets no
            // GumPressable added.
            tacticCardView.SetCard(data.TacticCard, false);

            // Use shows only for a found card that is not in the deck, info for any found card,
            // and upgrade whenever CanUpgrade is true.
            useButton.gameObject.SetActive(data.TacticCard.IsFound && !data.TacticCard.InDeck);
            infoButton.gameObject.SetActive(data.TacticCard.IsFound);
            upgradeButton.gameObject.SetActive(data.TacticCard.CanUpgrade);
            useButtonText.SetLocale("use_button_label");
            // The upgrade label takes two empty parameters.
            upgradeButtonText.SetLocale("upgrade_button_label", true, new LocaleParam (string.Empty), new LocaleParam (string.Empty));
            infoButtonText.SetLocale("info_button_label");
            upgradeCostText.text = data.TacticCard.UpgradeCost.ToString();
        }

        public void OnBackgroundClick()
        {
            Hide();
        }

        public void OnUseButtonClick()
        {
            // Each handler raises its event only when something is subscribed, passing the card
            // taken from data at click time.
            if (UseButtonClick != null)
            {
                UseButtonClick(this, data.TacticCard);
            }
        }

        public void OnUpgradeButtonClick()
        {
            if (UpgradeButtonClick != null)
            {
                UpgradeButtonClick(this, data.TacticCard);
            }
        }

        public void OnInfoButtonClick()
        {
            if (InfoButtonClick != null)
            {
                InfoButtonClick(this, data.TacticCard);
            }
        }
    }

    /// <summary>
    /// Pairs a card with the transform the toolbox should follow; both are set once in the
    /// constructor. A null SourceTransform leaves the panel unpositioned.
    /// </summary>
    public class TacticCardToolboxData
    {
        public Transform SourceTransform { get; private set; }
        public TacticCard TacticCard { get; private set; }

        public TacticCardToolboxData (TacticCard tacticCard, Transform sourceTransform)
        {
            TacticCard = tacticCard;
            SourceTransform = sourceTransform;
        }
    }
}
