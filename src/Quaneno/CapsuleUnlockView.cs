/*
 * Shows a popup for one capsule: its art tinted with the reward's colours, the rewards it can
 * hold, and the buttons that fit its lock state. Populate stores the capsule and the full list of
 * fighter rewards, sets the fixed labels, lines the panel up with the capsule's slot, renders
 * once, and then fills the reward rows. Those rows come either from fixed override values or from
 * ranges picked by the player's rank. Render is subscribed to a one-second tick in Awake and
 * removed in OnDestroy, so the time text and buttons refresh every second. Open and open-now
 * clicks are passed to listeners as events, and a background click destroys the view.
 */
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Utils;
using Pellabex.Assets;
using System.Linq;
using Zenject;
using Pellabex.UI;
using Pellabex.Utils.Extensions;
using TimeSpanUtils = Pellabex.Utils.Extensions.TimeSpanExtensions;
using Pellabex.Quaneno.Net;
using Pellabex.Quaneno.Controller;
using System.Collections.Generic;
using TMPro;

namespace Pellabex.Quaneno
{
    public class CapsuleUnlockView : ViewBase
    {
        public override ViewType ViewType { get { return ViewType.CapsuleUnlockView; } }
        [SerializeField] private ImageColoriser capsuleImage;
        [SerializeField] private TextMeshProUGUI capsuleTypeText;
        [SerializeField] private TextMeshProUGUI unlockStatusText;
        [SerializeField] private GameObject unlockTime;
        [SerializeField] private TextMeshProUGUI unlockTimeText;
        [SerializeField] private TextMeshProUGUI unlockTimeTitle;
        [SerializeField] private Button unlockButton;
        [SerializeField] private TextMeshProUGUI unlockButtonText;
        [SerializeField] private Button openNowButton;
        [SerializeField] private TextMeshProUGUI openNowButtonText;
        [SerializeField] private Button openButton;
        [SerializeField] private TextMeshProUGUI openButtonText;
        [SerializeField] private GameObject gemCost;
        [SerializeField] private TextMeshProUGUI openNowCost;
        [SerializeField] private Transform caretTransform;
        [SerializeField] private Transform innerPanelTransform;
        [SerializeField] private GameObject goldReward;
        [SerializeField] private TextMeshProUGUI goldRewardTitle;
		[SerializeField] private TextMeshProUGUI goldRewardText;
        [SerializeField] private GameObject gemReward;
        [SerializeField] private TextMeshProUGUI gemRewardTitle;
		[SerializeField] private TextMeshProUGUI gemRewardText;
        [SerializeField] private GameObject moveReward;
        [SerializeField] private TextMeshProUGUI moveRewardTitle;
		[SerializeField] private TextMeshProUGUI moveRewardText;
        [SerializeField] private GameObject xpReward;
        [SerializeField] private TextMeshProUGUI xpRewardTitle;
		[SerializeField] private TextMeshProUGUI xpRewardText;
        [SerializeField] private GameObject emojiReward;
        [SerializeField] private TextMeshProUGUI emojiRewardTitle;
		[SerializeField] private TextMeshProUGUI emojiRewardText;
		[SerializeField] private GameObject dyeReward;
		[SerializeField] private TextMeshProUGUI dyeRewardTitle;
		[SerializeField] private TextMeshProUGUI dyeRewardText;
		[SerializeField] private GameObject equipmentReward;
		[SerializeField] private TextMeshProUGUI equipmentRewardTitle;
		[SerializeField] private TextMeshProUGUI equipmentRewardText;
		[Inject("PopupLayer")]
        private IViewContainer parent = null;
        private CapsuleUnlockData capsuleUnlockData = null;
        /// <summary>
        /// Tracks the last state Render applied. It starts as Locked, so the first Render that sees
        /// an unlocked capsule still runs the one-time open-button set-up.
        /// </summary>
        private CapsuleState state = CapsuleState.Locked;
        private List<FighterRewardData> fighterRewardDatas;

        private const float CARAT_OFFSET = 100;

        /// <summary>
        /// Mirrors the three flags Render checks on CapsuleData: IsLocked, IsUnlocking and
        /// IsUnlocked.
        /// </summary>
        private enum CapsuleState
        {
            Locked,
            Unlocking,
            Unlocked
        };
        private SMReward smReward;

        /// <summary>
        /// Raised by OnOpenClick with this view as the source, so a listener can tell which popup
        /// was clicked.
        /// </summary>
        public delegate void OpenClickEventHandler(CapsuleUnlockView source);
        public event OpenClickEventHandler OpenClick;

        public delegate void OpenNowClickEventHandler(CapsuleUnlockView source);
        public event OpenNowClickEventHandler OpenNowClick;

        /// <summary>
        /// True when any other reward in the list is unlocking. The shown capsule is left out by
        /// comparing ids. This throws if read before Populate has set fighterRewardDatas and
        /// capsuleUnlockData.
        /// </summary>
        bool AnyOtherRewardsUnlocking { get { return fighterRewardDatas.Any(f => f.IsUnlocking && !(f.id == capsuleUnlockData.CapsuleData.Id)); } }

        /// <summary>
        /// Subscribing here means Render can fire on a tick before Populate runs, and Render
        /// dereferences capsuleUnlockData. Populate therefore needs to follow creation before the
        /// first tick arrives.
        /// </summary>
        private void Awake()
        {
            TimeManager.Instance.OnOneSecondTick += Render;
        }

        /// <summary>
        /// The list and data are stored as the caller's references. Render reads them again on
        /// every tick, so later changes to them show up within a second.
        /// </summary>
        public void Populate(CapsuleUnlockData capsuleUnlockData, List<FighterRewardData> fighterRewardDatas)
        {
            this.fighterRewardDatas = fighterRewardDatas;
            this.capsuleUnlockData = capsuleUnlockData;
            this.gameObject.SetActive(true);

            smReward = capsuleUnlockData.CapsuleData.SmReward;

            // The sprite is chosen by reward and rank. SetNativeSize then resizes the image to
            // that sprite's pixel size.
            this.capsuleImage.GetComponent<Image>().sprite = CrateAssetBuilder.GetLargeSprite(capsuleUnlockData.CapsuleData.SmReward, capsuleUnlockData.CapsuleData.RewardData.rank);
            this.capsuleImage.GetComponent<Image>().SetNativeSize();

            var largeMap = AssetManager.GetUnityAsset<Texture>(smReward.ColorMapLarge.Id);

            // The same large colour map is passed for both map slots of the coloriser.
            capsuleImage.SetMaps(largeMap, largeMap);

            // The first three entries of each colour array are used as red, green and blue, with
            // alpha left at Unity's default of 1. Each array needs at least three entries. c1
            // fills the first, third and fourth colour slots.
            var c1 = new Color(smReward.ColorPrimary0[0], smReward.ColorPrimary0[1], smReward.ColorPrimary0[2]);
            var c2 = new Color(smReward.ColorPrimary1[0], smReward.ColorPrimary1[1], smReward.ColorPrimary1[2]);
            capsuleImage.SetColors(c1, c2, c1, c1);

            unlockTimeTitle.SetLocale("capsule_unlock_time", false, new LocaleParam(string.Empty));

            unlockButtonText.SetLocale("capsule_start_unlock");
            openNowButtonText.SetLocale("capsule_open_now");
            openButtonText.SetLocale("capsule_open");

            dyeRewardTitle.SetLocale("dyes_label", false);
            moveRewardTitle.SetLocale("moves_tab_label", false);
            xpRewardTitle.SetLocale("xp", false);
            goldRewardTitle.SetLocale("gold", false);
            gemRewardTitle.SetLocale("gems", false);
            emojiRewardTitle.SetLocale("emojis_label", false);
            equipmentRewardTitle.SetLocale("equipment_label", false);


            // Sets the status text to the "another unlock in progress" message up front. The
            // Render call just below either keeps that message or hides the text.
            unlockStatusText.SetLocale("capsule_another_unlock_in_progress", false);

            SetCaretPosition();
            Render();

            capsuleTypeText.SetLocale(smReward.Name.Id);

            // OverrideContents chooses between fixed reward values and rank-based min/max ranges.
            // Each path only hides rows and never shows them again.
            if (smReward.OverrideContents)
            {
                PopulateOverriddenContents();
            }
            else
            {
                PopulateContents();
            }
        }

        /// <summary>
        /// Each reward row shows one number or has its GameObject hidden. Currencies are shown by
        /// value. Emotes, dyes and equipment are shown as a count of override entries, so null and
        /// empty arrays both hide their row.
        /// </summary>
        void PopulateOverriddenContents()
        {
            var goldValue = smReward.OverrideSoftCurrency;
            if (goldValue > 0)
            {
                goldRewardText.text = goldValue.ToString();
            }
            else
            {
                goldReward.SetActive(false);
            }

            var cratValue = smReward.OverrideHardCurrency;
            if (cratValue > 0)
            {
                gemRewardText.text = cratValue.ToString();
            }
            else
            {
                gemReward.SetActive(false);
            }

            // The XP row is always hidden. All tactic XP entries are summed into the move row
            // instead, so {10, 20, 5} shows "35", and a null or empty array hides the move row.
            var tacticXpArray = smReward.OverrideTacticXp != null ? smReward.OverrideTacticXp.Length : 0;
            xpReward.SetActive(false);
            if (tacticXpArray > 0)
            {
                var xp = 0;
                for (int i = 0; i < tacticXpArray; i++)
                {
                    xp += smReward.OverrideTacticXp[i];
                }
                moveRewardText.text = xp.ToString();
            }
            else
            {
                moveReward.SetActive(false);
            }

            var emojiValue = smReward.OverrideEmotes != null ? smReward.OverrideEmotes.Length : 0;
            if (emojiValue > 0)
            {
                emojiRewardText.text = emojiValue.ToString();
            }
            else
            {
                emojiReward.SetActive(false);
            }

            var dyesValue = smReward.OverrideDyes != null ? smReward.OverrideDyes.Length : 0;
            if (dyesValue > 0)
            {
                dyeRewardText.text = dyesValue.ToString();
            }
            else
            {
                dyeReward.SetActive(false);
            }


            var equipmentValue = smReward.OverrideEquipments != null ? smReward.OverrideEquipments.Length : 0;
            if (equipmentValue > 0)
            {
                equipmentRewardText.text = equipmentValue.ToString();
            }
            else
            {
                equipmentReward.SetActive(false);
            }
        }

        /// <summary>
        /// Rank 1 maps to index 0 of every per-rank array. Each row hides only when its max is 0 or
        /// less, so a positive max with a min of 0 still shows as a range.
        /// </summary>
        void PopulateContents()
        {
            var fighterRank = Global.User.Fighter.Rank;
            var rankIndex = fighterRank - 1;

            var minGold = ArrayUtils.GetIntArrayElementAtIndexOrLast(smReward.MinSoftCurrencies, rankIndex);
            var maxGold = ArrayUtils.GetIntArrayElementAtIndexOrLast(smReward.MaxSoftCurrencies, rankIndex);
            if (maxGold > 0)
            {
                // When min equals max only one number is shown. For example, min 80 and max 80
                // gives "80", while min 50 and max 120 gives "50-120".
                goldRewardText.text = minGold == maxGold ? maxGold.ToString() : minGold + "-" + maxGold;
            }
            else
            {
                goldReward.SetActive(false);
            }

            var minCrat = ArrayUtils.GetIntArrayElementAtIndexOrLast(smReward.MinHardCurrencies, rankIndex);
            var maxCrat = ArrayUtils.GetIntArrayElementAtIndexOrLast(smReward.MaxHardCurrencies, rankIndex);
            
            if (maxCrat > 0)
            {
                gemRewardText.text = minCrat == maxCrat ? maxCrat.ToString() : minCrat + "-" + maxCrat;
            }
            else
            {
                gemReward.SetActive(false);
            }

            // As in the override path, tactic XP goes into the move row and the XP row stays
            // hidden.
            var tacticXp = ArrayUtils.GetIntArrayElementAtIndexOrLast(smReward.RankTacticXp, rankIndex);
            xpReward.SetActive(false);
            if (tacticXp > 0)
            {
                moveRewardText.text = tacticXp.ToString();
            }
            else
            {
                moveReward.SetActive(false);
            }
            
            var maxEmojis = ArrayUtils.GetIntArrayElementAtIndexOrLast(smReward.MaxEmotes, rankIndex);
            var minEmojis = ArrayUtils.GetIntArrayElementAtIndexOrLast(smReward.MinEmotes, rankIndex);
            if (maxEmojis > 0)
            {
                emojiRewardText.text = minEmojis == maxEmojis ? maxEmojis.ToString() : minEmojis + "-" + maxEmojis;
            }
            else
            {
                emojiReward.SetActive(false);
            }

            var maxDyes = ArrayUtils.GetIntArrayElementAtIndexOrLast(smReward.MaxDyes, rankIndex);
            var minDyes = ArrayUtils.GetIntArrayElementAtIndexOrLast(smReward.MinDyes, rankIndex);
            if (maxDyes > 0)
            {
                dyeRewardText.text = minDyes == maxDyes ? maxDyes.ToString() : minDyes + "-" + maxDyes;
            }
            else
            {
                dyeReward.SetActive(false);
            }


            var maxEquipments = ArrayUtils.GetIntArrayElementAtIndexOrLast(smReward.MaxEquipments, rankIndex);
            var minEquipments = ArrayUtils.GetIntArrayElementAtIndexOrLast(smReward.MinEquipments, rankIndex);
            if (maxEquipments > 0)
            {
                equipmentRewardText.text = minEquipments == maxEquipments ? maxEquipments.ToString() : minEquipments + "-" + maxEquipments;
            }
            else
            {
                equipmentReward.SetActive(false);
            }
        }

        /// <summary>
        /// Moves the caret and inner panel to the slot's world y. It then clamps the panel's
        /// anchored y to stay at least half its height plus 10 away from both ends of the
        /// CanvasScaler's reference height. For example, a 400-high panel with a reference of 1920
        /// is held between 210 and 1710. It needs a CanvasScaler in a parent.
        /// </summary>
        private void SetCaretPosition()
        {
            var slotPosition = capsuleUnlockData.SlotTransform.position;

            var p = caretTransform.position;
            caretTransform.position = new Vector3(p.x, slotPosition.y, p.z);

            innerPanelTransform.position = new Vector3(innerPanelTransform.position.x, slotPosition.y, innerPanelTransform.position.z);

            var innerPanelRectTransform = innerPanelTransform.GetComponent<RectTransform>();

            var minHeight = (innerPanelRectTransform.rect.height / 2) + 10;
            var refHeight = GetComponentInParent<CanvasScaler>().referenceResolution.y - minHeight;

            if (innerPanelRectTransform.anchoredPosition.y < minHeight)
            {
                innerPanelRectTransform.anchoredPosition = new Vector2(innerPanelRectTransform.anchoredPosition.x, minHeight);
            }
            else if (innerPanelRectTransform.anchoredPosition.y > refHeight)
            {
                innerPanelRectTransform.anchoredPosition = new Vector2(innerPanelRectTransform.anchoredPosition.x, refHeight);
            }
        }

        /// <summary>
        /// Picks the UI from the capsule's flags, checked in order: locked, then unlocking, then
        /// unlocked. The locked and unlocking branches rebuild text and buttons on every tick. The
        /// unlocked branch runs once per transition.
        /// </summary>
        private void Render()
        {
            if (capsuleUnlockData.CapsuleData.IsLocked)
            {
                state = CapsuleState.Locked;

                // While another reward is unlocking, this capsule can only be opened by paying, so
                // the open-now button with its cost replaces the unlock button.
                if (AnyOtherRewardsUnlocking)
                {
                    unlockStatusText.SetLocale("capsule_another_unlock_in_progress", false);
                    unlockTime.SetActive(false);
                    SetUpOpenNowButton(capsuleUnlockData.CapsuleData.OpenNowCost);
                }
                else
                {
                    unlockStatusText.gameObject.SetActive(false);
                    unlockTime.SetActive(true);
                    var unlockDuration = capsuleUnlockData.CapsuleData.UnlockingDuration;
                    // A duration of zero or less shows "0sec" and skips the short formatter.
                    unlockTimeText.text = unlockDuration.TotalSeconds <= 0d ? "0sec" : unlockDuration.ToShortFormat(1, true).ToString();

                    // Hides the gemCost object. SetUpUnlockButton then writes the cost into
                    // openNowCost and turns that text on.
                    gemCost.SetActive(false);

                    SetUpUnlockButton(capsuleUnlockData.CapsuleData.OpenNowCost);
                }
            }
            else if (capsuleUnlockData.CapsuleData.IsUnlocking)
            {
                state = CapsuleState.Unlocking;

                unlockStatusText.gameObject.SetActive(false);
                unlockTime.SetActive(true);
                unlockTimeText.text = capsuleUnlockData.CapsuleData.UnlockingTimeRemaining.ToShortFormat(2, true).ToString();
                SetUpOpenNowButton(capsuleUnlockData.CapsuleData.OpenNowCost);
            }
            else if (capsuleUnlockData.CapsuleData.IsUnlocked)
            {
                // The state guard keeps the open-button set-up from running again on each tick
                // once the capsule stays unlocked.
                if (state != CapsuleState.Unlocked)
                {
                    state = CapsuleState.Unlocked;
                    unlockStatusText.text = string.Empty;
                    unlockTime.gameObject.SetActive(false);
                    gemCost.SetActive(false);
                    SetUpOpenButton();
                }
            }
        }

        /// <summary>
        /// Destroying the GameObject triggers OnDestroy, which removes the tick subscription.
        /// </summary>
        public void Close()
        {
            GameObject.Destroy(this.gameObject);
        }

        /// <summary>
        /// Creates the view and hands it to the injected "PopupLayer" container as its active view.
        /// Build satisfies IViewFactory by returning Create's result.
        /// </summary>
        public class Factory : GameObjectFactory<CapsuleUnlockView>, IViewFactory
        {
            [Inject("PopupLayer")]
            private IViewContainer parent = null;

            public override CapsuleUnlockView Create()
            {
                var view = base.Create();
                parent.SetActiveView(view);
                return view;
            }

            public IView Build()
            {
                return Create();
            }
        }

        /// <summary>
        /// Shows the unlock button in place of open-now. The cost text is still filled in and
        /// turned on. The open button is left as it is.
        /// </summary>
        private void SetUpUnlockButton(int cost)
        {
            unlockButton.gameObject.SetActive(true);
            openNowButton.gameObject.SetActive(false);
            openNowCost.text = cost.ToString();
            openNowCost.gameObject.SetActive(true);
        }

        private void SetUpOpenButton()
        {
            unlockButton.gameObject.SetActive(false);
            openNowButton.gameObject.SetActive(false);
            openButton.gameObject.SetActive(true);
        }

        private void SetUpOpenNowButton(int cost)
        {
            unlockButton.gameObject.SetActive(false);
            openNowButton.gameObject.SetActive(true);
            openNowCost.text = cost.ToString();
            openNowCost.gameObject.SetActive(true);
        }

        /// <summary>
        /// Both pulse methods need a GumPulse component on the unlock button, or GetComponent
        /// returns null and throws.
        /// </summary>
        public void EnableUnlockButtonPulse()
        {
            unlockButton.GetComponent<GumPulse>().enabled = true;
        }

        public void DisableUnlockButtonPulse()
        {
            unlockButton.GetComponent<GumPulse>().enabled = false;
        }

        /// <summary>
        /// Without this, TimeManager.Instance would keep calling Render on a destroyed view every
        /// second.
        /// </summary>
        protected override void OnDestroy()
        {
            TimeManager.Instance.OnOneSecondTick -= Render;
            base.OnDestroy();
        }

        public void OnBackgroundClick()
        {
            Close();
        }

        /// <summary>
        /// The null check stops a click from throwing when nothing has subscribed.
        /// </summary>
        public void OnOpenClick()
        {
            if (OpenClick != null)
            {
                OpenClick(this);
            }
        }

        public void OnOpenNowClick()
        {
            if (OpenNowClick != null)
            {
                OpenNowClick(this);
            }
        }
    }
}
