/*
 * Builds and lays out the shop's horizontal scrolling list. Ordinary item views are leased from a
 * pool, set up for one item kind and parented under that kind's section. The timed reward and the
 * offer each use one view that is created on first use and reused on every later call. Initialise
 * must run before anything else, because it creates the pool and pre-warms it; Clear hands every
 * leased view back to the pool. Scrolling to a section tweens the content panel's x position, and
 * a section that cannot be found yet is stored and retried from LateUpdate.
 */
using Pellabex.Assets;
using Pellabex.Quaneno.Net;
using Pellabex.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class ShopItemsContainerView : MonoBehaviour
    {
        /// <summary>
        /// Names that SnapToSection and SetSnapPanelName look up with GameObject.Find, so they must
        /// match the scene objects' names exactly.
        /// </summary>
        public const string CARD_PANEL_NAME = "CardsPanel";
        public const string CAPSULES_PANEL_NAME = "CapsulesPanel";
        public const string GEMS_PANEL_NAME = "GemsPanel";
        public const string GOLD_PANEL_NAME = "GoldPanel";

        [SerializeField]
        private ScrollRect scrollRect;
        [SerializeField]
        private RectTransform contentPanel;
        [SerializeField]
        private GameObject offerPanel;
        [SerializeField]
        private RectTransform offerParent;
        [SerializeField]
        private Transform tacticParent;
        [SerializeField]
        private Transform capsuleParent;
        [SerializeField]
        private Transform goldParent;
        [SerializeField]
        private Transform gemsParent;

        /// <summary>
        /// Pending snap target. It is non-null only while a snap waits for its panel, and
        /// SnapToSection clears it once the tween starts.
        /// </summary>
        private string snapToPanelName;
        /// <summary>
        /// LateUpdate treats a content panel at or below this width as not yet laid out, and does
        /// not try a pending snap until the width exceeds it.
        /// </summary>
        private const float CONTENT_PANEL_MIN_WIDTH = 225;

        /// <summary>
        /// Created in Initialise, so every Add method that leases from it, and Clear, needs
        /// Initialise to have run first.
        /// </summary>
        private GameObjectPool shopItemPool;

        /// <summary>
        /// Every pooled view handed out since the last Clear, so Clear can return them all. The
        /// timed and offer views are never added here and stay alive across Clear.
        /// </summary>
        private List<ShopItemView> leasedShopItems = new List<ShopItemView>();

        /// <summary>
        /// Single timed-reward view, instantiated on the first AddTimedRewardShopItem call; later
        /// calls re-initialise and re-parent the same object.
        /// </summary>
        private ShopItemView equipmentShopItemView;
        /// <summary>
        /// Single offer view, instantiated on the first AddOfferItem call and reused afterwards.
        /// </summary>
        private ShopMultiSlotItemView offerShopItemView;

        public void Initialise()
        {
            shopItemPool = new GameObjectPool(new ShopItemFactory("Prefabs/Meta/ShopItemView"));

            // Resets the horizontal scroll so the list starts at its left end and keeps the
            // current vertical offset.
            contentPanel.localPosition = new Vector3(0, contentPanel.localPosition.y);

            // Runs last because it leases through the pool created above.
            PreloadShopItems();
        }

        /// <summary>
        /// Each time the object is enabled, both the local and the anchored x are zeroed, so the
        /// list reopens at its start whatever scroll was left from before.
        /// </summary>
        public void OnEnable()
        {
            contentPanel.localPosition = new Vector3(0, contentPanel.localPosition.y);
            contentPanel.anchoredPosition = new Vector2(0, contentPanel.anchoredPosition.y);
        }

        //wait for resize to complete
        private void LateUpdate()
        {
            // Retries a deferred SnapToSection each frame after layout has run. If the panel is
            // still missing, SnapToSection stores the name again and the retry repeats next frame.
            if (snapToPanelName != null)
            {
                // For example, a content width of 200 skips the attempt, and 300 lets it proceed.
                if (contentPanel.rect.width > CONTENT_PANEL_MIN_WIDTH)
                {
                    SnapToSection(snapToPanelName);
                }
            }
        }

        /// <summary>
        /// GameObject.Find searches the whole scene and matches only active objects, so an inactive
        /// or not-yet-created section returns null here.
        /// </summary>
        private RectTransform FindPanel(string panelName)
        {
            GameObject go = GameObject.Find(panelName);

            if (go == null)
            {
                return null;
            }

            return go.GetComponent<RectTransform>();
        }

        public void SetSnapPanelName(string snapToPanelName)
        {
            this.snapToPanelName = snapToPanelName;
        }

        /// <summary>
        /// Computes a target x from the section's anchored x and the two widths, then tweens the
        /// content panel there over one second. A missing section defers the call through
        /// snapToPanelName and LateUpdate.
        /// </summary>
        public void SnapToSection(string panelName)
        {
            var panel = FindPanel(panelName);

            if (panel == null)
            {
                //wait for resize
                SetSnapPanelName(panelName);
                return;
            }

            // Forces pending layout so that the rect widths and the anchored position read below
            // are current.
            Canvas.ForceUpdateCanvases();

            // Convert the RectTransform to Local space of the viewport.
            float scrollMaxWidth = scrollRect.GetComponent<RectTransform>().rect.width;
            float panelWidth = panel.rect.width;
            
            var middleOfScrollWindow = scrollMaxWidth / 2;
            var middleOfPanel = panelWidth / 2;
            var item_xpos = panel.anchoredPosition.x;

            // Worked example: viewport 800, section 200 wide at anchored x 1000 gives 1000 + 400 -
            // 100 = 1300.
            float xpos = item_xpos + middleOfScrollWindow - middleOfPanel;

            // The 'width' of the contentPanel is considered to start at zero at the left edge of the
            // scroll area.  It will norammly run off to the left, with negative X coordinates.
            // Therefore, 'xpos' is actually going to come out negative. We must correct for this.

            if ((xpos + panelWidth) > contentPanel.rect.width)
            {
                // We are too close to the edge.  The start of this item plus the width of the scroll view
                // would mean we would display beyond the spacer we are using at the end of the content
                // panel.  This cannot be allowed.  We must instead go to the edge, and use the item position
                // to modify the offset.

                float totalMoveWidth = scrollMaxWidth - panelWidth;

                // Continuing the example with a content width of 1400: 1300 + 200 exceeds it, so
                // xpos becomes 1300 - (800 - 200) = 700 and the tween target is -700.
                xpos = xpos - totalMoveWidth;
            }

            //compensate for anchor change
            Vector2 newPos = new Vector2(-xpos, panel.position.y);

            // Only x changes; the current local y and z are passed back unchanged, so vertical
            // scroll is kept.
            GoTween tween = contentPanel.localPositionTo(1.0f, new Vector3(newPos.x, contentPanel.localPosition.y, contentPanel.localPosition.z));
            tween.easeType = GoEaseType.CubicOut;

            // Clearing after the tween starts stops LateUpdate from starting the same snap again.
            snapToPanelName = null;
        }

        /// <summary>
        /// Every pooled view goes through here so it is recorded in leasedShopItems. Because
        /// SetParent is given worldPositionStays false, the unit scale and zero position set just
        /// before are kept as local values under the new parent.
        /// </summary>
        private ShopItemView AddShopItem(Transform parent, object data)
        {
            var shopItemView = shopItemPool.Get<ShopItemView>();
            shopItemView.Init(data);
            shopItemView.transform.localScale = Vector3.one;
            shopItemView.transform.localPosition = Vector3.zero;
            shopItemView.transform.SetParent(parent, false);
            leasedShopItems.Add(shopItemView);

            return shopItemView;
        }

        /// <summary>
        /// The tactic is shown as a card with a rarity-coloured slot and frame. Only the first
        /// entry of FighterClass sets the class lock image.
        /// </summary>
        public ShopItemView AddTacticShopItem(object data, string name, Sprite image, SMTactic sMTactic)
        {
            var shopItemView = AddShopItem(tacticParent, data);
            shopItemView.SetTitle(name);
            shopItemView.SetImage(image);
            shopItemView.SetShopItemType(ShopItemType.Tactic);
            shopItemView.ShowCardSlot(sMTactic.Rarity.RarityColor);
            shopItemView.SetRarity(sMTactic.Rarity);
            shopItemView.SetAmountTextColour(Color.white);
            shopItemView.HideCapsuleIcon();
            shopItemView.HideIAPCard();
            shopItemView.ShowCardFrame(true);
            shopItemView.HideTimer();

            if (sMTactic.FighterClass != null)
            {
                shopItemView.ShowClassLockImage(sMTactic.FighterClass[0]);
            }

            return shopItemView;
        }

        /// <summary>
        /// Builds the shared timed view under the capsule section. Because it is not pooled, a
        /// second call moves the same object instead of adding another.
        /// </summary>
        public ShopItemView AddTimedRewardShopItem(object data, string name, int hardCurrencyPrice, bool isPurchasable, DateTime unlockDateTime)
        {
            if (equipmentShopItemView == null)
            {
                var go = Instantiate(Resources.Load("Prefabs/Meta/ShopTimedItemView")) as GameObject;
                equipmentShopItemView = go.GetComponent<ShopItemView>();
            }

            equipmentShopItemView.Init(data);
            equipmentShopItemView.transform.localScale = Vector3.one;
            equipmentShopItemView.transform.localPosition = Vector3.zero;
            equipmentShopItemView.transform.SetParent(capsuleParent, false);

            equipmentShopItemView.SetTitle(name);
            // data must be an SMReward; any other type throws InvalidCastException here, after
            // Init has already been given it.
            SMReward reward = (SMReward)data;
            equipmentShopItemView.SetCapsuleImage(reward);
            equipmentShopItemView.SetAmountText(String.Empty);
            equipmentShopItemView.SetPriceValue(hardCurrencyPrice);
            // The price is formatted with "n0", which adds group separators and no decimals in the
            // current culture; 1500 becomes "1,500" with English settings.
            equipmentShopItemView.SetPriceText(LocalisationManager.GetFormattedLocale("price_label", hardCurrencyPrice.ToString("n0"), 0));
            equipmentShopItemView.SetShopItemType(ShopItemType.Capsule);
            equipmentShopItemView.ShowCardFrame(false);
            equipmentShopItemView.HideLevelProgress();
            equipmentShopItemView.HideRarity();
            equipmentShopItemView.HideIAPCard();

            equipmentShopItemView.HideImage();
            equipmentShopItemView.HideCardSlot();
            equipmentShopItemView.HideClassLockImage();

            // A purchasable reward hides the countdown; otherwise the timer counts down to
            // unlockDateTime.
            if (isPurchasable)
            {
                equipmentShopItemView.HideTimer();
            }
            else
            {
                equipmentShopItemView.ShowTimer();
                equipmentShopItemView.SetTimeRemaining(unlockDateTime);
            }

            return equipmentShopItemView;
        }

        /// <summary>
        /// Same setup as the timed reward, but leased from the pool and always without a timer.
        /// </summary>
        public ShopItemView AddRewardShopItem(object data, string name, int hardCurrencyPrice)
        {
            var shopItemView = AddShopItem(capsuleParent, data);

            shopItemView.SetTitle(name);
            // This cast runs after the view is leased and recorded, so a wrong data type throws
            // while the view is still in leasedShopItems, and Clear still returns it.
            SMReward reward = (SMReward)data;
            shopItemView.SetCapsuleImage(reward);
            shopItemView.SetAmountText(String.Empty);
            shopItemView.SetPriceValue(hardCurrencyPrice);
            shopItemView.SetPriceText(LocalisationManager.GetFormattedLocale("price_label", hardCurrencyPrice.ToString("n0"), 0));
            shopItemView.SetShopItemType(ShopItemType.Capsule);
            shopItemView.ShowCardFrame(false);
            shopItemView.HideLevelProgress();
            shopItemView.HideRarity();
            shopItemView.HideIAPCard();

            shopItemView.HideImage();
            shopItemView.HideCardSlot();
            shopItemView.HideClassLockImage();
            shopItemView.HideTimer();

            return shopItemView;
        }

        public ShopItemView AddIAPSoftCurrencyShopItem(object data, string name, int hardCurrencyPrice, int softCurrency)
        {
            // The cast comes before leasing, so wrong data throws before any view leaves the pool.
            var iapSCData = (IAPSoftCurrencyItemData)data;

            var shopItemView = AddShopItem(goldParent, data);

            shopItemView.SetTitle(name);
            shopItemView.SetAmount(softCurrency);
            shopItemView.SetAmountText(softCurrency.ToString("n0"));
            shopItemView.SetAmountTextColour(new Color(1, 253f / 255f, 119f / 255f));
            shopItemView.SetPriceValue(hardCurrencyPrice);
            shopItemView.SetPriceText(LocalisationManager.GetFormattedLocale("price_label", hardCurrencyPrice.ToString("n0"), 0));
            shopItemView.SetShopItemType(ShopItemType.Gold);
            shopItemView.SetImage(AssetManager.GetUnityAsset<Sprite>(iapSCData.image));

            shopItemView.ShowCardFrame(false);
            shopItemView.HideLevelProgress();
            shopItemView.HideCapsuleIcon();
            shopItemView.HideRarity();
            shopItemView.HideCardSlot();
            shopItemView.HideClassLockImage();
            shopItemView.HideTimer();

            return shopItemView;
        }

        /// <summary>
        /// Real-money gem pack: the price arrives as a ready-made string, so no numeric price value
        /// is set and the price colour is reset to its default.
        /// </summary>
        public ShopItemView AddIAPHardCurrencyShopItem(object data, string name, string currencyCode, string price, int hardCurrency)
        {
            var iapHCData = (IAPHardCurrencyItemData)data;

            var shopItemView = AddShopItem(gemsParent, data);

            shopItemView.SetTitle(name);
            shopItemView.SetAmount(hardCurrency);
            shopItemView.SetAmountTextColour(new Color(1, 128f / 255f, 234f / 255f));
            shopItemView.SetAmountText(hardCurrency.ToString("n0"));
            shopItemView.SetPriceText(price);
            shopItemView.SetImage(AssetManager.GetUnityAsset<Sprite>(iapHCData.image));

            shopItemView.ShowCardFrame(false);
            shopItemView.HideLevelProgress();
            shopItemView.HideCapsuleIcon();
            shopItemView.SetDefaultPriceColor();
            shopItemView.HideRarity();
            shopItemView.HideCardSlot();
            shopItemView.HideClassLockImage();
            shopItemView.HideTimer();

            return shopItemView;
        }

        /// <summary>
        /// Rebuilds the shared offer view under offerParent. It adds one slot per offer item, then
        /// optional currency slots, and returns the same instance on every call.
        /// </summary>
        public ShopMultiSlotItemView AddOfferItem(SMReward smReward, string name, int hardCurrencyAmount, int softCurrencyAmount, int hardCurrencyPrice)
        {
            // One shared offer view; Init below removes the slots of the previous call.
            if (offerShopItemView == null)
            {
                var go = Instantiate(Resources.Load("Prefabs/Meta/ShopOfferItemView")) as GameObject;
                offerShopItemView = go.GetComponent<ShopMultiSlotItemView>();
            }

            offerShopItemView.transform.localScale = Vector3.one;
            offerShopItemView.transform.localPosition = Vector3.zero;
            offerShopItemView.transform.SetParent(offerParent, false);

            offerShopItemView.SetTitle(name);
            offerShopItemView.Init(smReward);

            offerShopItemView.SetPriceValue(hardCurrencyPrice);
            offerShopItemView.SetPriceText(LocalisationManager.GetFormattedLocale("price_label", hardCurrencyPrice.ToString("n0"), 0));
            offerShopItemView.SetShopItemType(ShopItemType.Offer);
            offerShopItemView.HideRarity();

            // The loop runs over the length of OfferItemTitles, so OfferItemImages and
            // OfferItemAmounts need at least that many entries.
            for (int i = 0; i < smReward.OfferItemTitles.Length; i++)
            {
                SMLocale title = smReward.OfferItemTitles[i];
                SMAsset image = smReward.OfferItemImages[i];
                SMLocale amount = smReward.OfferItemAmounts[i];

                offerShopItemView.AddOfferItemSlot(title, image, amount); 
            }

            // Currency slots are added only for positive amounts; zero or a negative amount leaves
            // them out.
            if (hardCurrencyAmount > 0)
            {
                offerShopItemView.AddHardCurrencySlot(hardCurrencyAmount, smReward.OfferHardImage.Id);
            }

            if (softCurrencyAmount > 0)
            {
                offerShopItemView.AddSoftCurrencySlot(softCurrencyAmount, smReward.OfferSoftImage.Id);
            }

            return offerShopItemView;
        }

        /// <summary>
        /// Hides the whole gems section by deactivating the gems parent's own parent, not just the
        /// items in it.
        /// </summary>
        public void HideHardCurrency()
        {
            gemsParent.parent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns every leased view to the pool, which deactivates it through ShopItemFactory,
        /// then empties the list so no view is returned twice.
        /// </summary>
        public void Clear()
        {
            foreach (var leasedItem in leasedShopItems)
            {
                shopItemPool.Return(leasedItem.gameObject);
            }

            leasedShopItems.Clear();
        }

        public void HideContent()
        {
            contentPanel.gameObject.SetActive(false);
        }

        public void ShowContent()
        {
            contentPanel.gameObject.SetActive(true);
        }

        /// <summary>
        /// Pre-warms the pool by leasing sixteen views under this object and returning them at
        /// once. The index loop assumes leasedShopItems was empty beforehand, as it is when
        /// Initialise calls this.
        /// </summary>
        public void PreloadShopItems()
        {
            for (int i = 0; i < 16; i++)
            {
                AddShopItem(transform, null);
            }

            for (int i = 0; i < 16; i++)
            {
                shopItemPool.Return(leasedShopItems[i].gameObject);
            }

            leasedShopItems.Clear();
        }

        public void HideOfferPanel()
        {
            offerPanel.SetActive(false);
        }

        public void ShowOfferPanel()
        {
            offerPanel.SetActive(true);
        }

        /// <summary>
        /// Factory for the pool. Leasing activates the GameObject and returning deactivates it, so
        /// views are hidden rather than destroyed.
        /// </summary>
        private class ShopItemFactory : GameObjectFactory
        {
            public ShopItemFactory(string prefabPath) : base(prefabPath)
            {
            }

            public ShopItemFactory(GameObject prefab) : base(prefab)
            {
            }

            public override void Return(GameObject item)
            {
                item.SetActive(false);
            }

            public override void Get(GameObject item)
            {
                item.SetActive(true);
            }
        }
    }
}
