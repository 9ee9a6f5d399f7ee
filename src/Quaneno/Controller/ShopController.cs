/*
 * Runs the in-game shop screen: it builds the item cards from the shop model and the static reward
 * and tactic data, prices them against the user's gold and gems, and turns clicks into
 * confirmation popups and purchase requests. Purchases go out through NetworkManager or, for
 * real-money gem packs, IAPManager. Their results come back through events that the controller
 * subscribes to in Activate and drops in Deactivate. A result handler writes the server's new
 * balances and items into the user model, fires signals so other screens refresh, then re-enables
 * and reprices the cards through Update. State carried from a click to its result is held in
 * single fields such as lastSource, currentCapsule, currentBuyTacticXpAmount and
 * refreshOnPurchase, so each result is read against the most recent request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Zenject;
using Pellabex.Assets;
using Pellabex.Audio;
using Pellabex.IAP;
using Pellabex.Quaneno.Net;
using Pellabex.Signals;
using Pellabex.UI;
using Pellabex.Utils;

namespace Pellabex.Quaneno.Controller
{
    public class ShopController : ControllerBase<ShopView>
    {
        [Inject]
        private ChangeViewCommand changeViewCommand;

        [Inject]
        private BackgroundClickSignal.Trigger backgroundClickTrigger;

        [Inject]
        private User user;

        [Inject]
        private RefreshViewSignal.Trigger refreshViewSignal;

        [Inject]
        private ShopSnapSignal shopSnapSignal;

        [Inject]
        private PopupFactory popupFactory;

        [Inject]
        private BuyShopItemSignal buyShopItemSignal;

        [Inject]
        private BuyGoldAmountSignal buyGoldAmountSignal;

        [Inject]
        private BuyTacticSuccessSignal.Trigger buyTacticSuccessSignal;

        [Inject]
        private ShopItemsModel shopItemsModel;

        [Inject]
        private LoadShopItemsNetworkCommand loadShopItemsNetworkCommand;

        [Inject]
        private CameraController cameraController;

        [Inject]
        private UpdateSoftCurrencyDisplaySignal.Trigger updateSoftCurrencyDisplaySignal;

        [Inject]
        private UpdateHardCurrencyDisplaySignal.Trigger updateHardCurrencyDisplaySignal;

        [Inject]
        private SetPurchaseSourcePositionSignal.Trigger setPurchaseSourceTransformSignal;

        [Inject]
        private CapsuleOpenFailSignal.Trigger capsuleOpenFailTrigger;

        [Inject]
        private CapsuleOpenSuccessSignal.Trigger capsuleOpenSuccessTrigger;

        [Inject]
        private ClassTacticsWorkingModel classTacticsWorkingModel;

        [Inject]
        private CustomiseWorkingModel customiseWorkingModel;

        [Inject]
        private RefreshRoostersSignal.Trigger refreshRoostersTrigger;

        /// <summary>
        /// Card views created by ProcessGetShopCommand, one list per card kind. Each card's OnClick
        /// is wired to the matching handler. The lists are what Enable, Disable and Update walk,
        /// and they are emptied and refilled on every rebuild.
        /// </summary>
        private List<ShopItemView> tacticShopItemViews = new List<ShopItemView>();
        private List<ShopItemView> rewardShopItemViews = new List<ShopItemView>();
        private List<ShopItemView> softCurrencyShopItemViews = new List<ShopItemView>();
        private List<ShopItemView> hardCurrencyShopItemViews = new List<ShopItemView>();
        private List<ShopMultiSlotItemView> offerShopItemViews = new List<ShopMultiSlotItemView>();

        /// <summary>
        /// Cleared by the first activation that is not forced; that activation builds no cards.
        /// </summary>
        private bool firstActivation = true;

        /// <summary>
        /// Whether real-money gem packs are offered; it is fixed once in Initialise.
        /// </summary>
        private bool hardCurrencyItemEnabled;

        /// <summary>
        /// Number of tactic units asked for in the pending tactic purchase. OnBuyShopItemSignal
        /// sets it, and ProcessBuyTacticCommand adds it to the card's bought count and resets it to
        /// zero.
        /// </summary>
        private int currentBuyTacticXpAmount;
        /// <summary>
        /// Capsule or offer reward being bought. ShowCapsuleOpeningView reads it when the server
        /// answers.
        /// </summary>
        private SMReward currentCapsule;
        /// <summary>
        /// Section to scroll to once the cards are built. HandleSnapToSection consumes it.
        /// </summary>
        private string snapToPanelName;
        private ViewType callBackView;
        /// <summary>
        /// Guards AddEventHandlers and RemoveEventHandlers so each handler is attached at most
        /// once.
        /// </summary>
        private bool eventHandlersAdded;
        /// <summary>
        /// Set when an equipment reward is bought, so the next reward result reloads the shop list
        /// from the server instead of only repricing.
        /// </summary>
        private bool refreshOnPurchase;
        /// <summary>
        /// Card last clicked. Its screen position is the start point of the currency-update display
        /// fired after a gold purchase.
        /// </summary>
        private ShopItemView lastSource;

        /// <summary>
        /// Gem balance captured just before a real-money purchase starts, so the completion display
        /// can run from the old value to the new one.
        /// </summary>
        private int prePurchaseUserHardCurrency;

        public override void Initialise()
        {
            // Gem packs are enabled for everyone by this config flag. Otherwise they are enabled
            // only when both the configured user id and the configured device id match this user
            // and device.
            hardCurrencyItemEnabled = ConfigManager.GetConfig<bool>("android_iap_enabled");

            if (!hardCurrencyItemEnabled
                && (int) ConfigManager.GetConfig<int>("user_id_iap_enabled") == Global.User.Id
                && ConfigManager.GetConfig<string>("device_id_iap_enabled") == SystemInfo.deviceUniqueIdentifier)
            {
                hardCurrencyItemEnabled = true;
            }
            
            view.Initialise();

            // Background clicks are forwarded as a global signal rather than handled here.
            view.BackgroundClick += OnBackgroundClick;

            if (!hardCurrencyItemEnabled)
            {
                view.HideHardCurrency();
            }
        }

        private void OnBackgroundClick(ShopView source)
        {
            backgroundClickTrigger.Fire();
        }

        public override void Activate(object passthroughData, bool force)
        {
            // Raises the frame rate to the capped value while the shop is open; Deactivate
            // restores the normal target.
            Application.targetFrameRate = ConfigManager.GetConfig<int>("capped_frame_rate");

            AddEventHandlers();

            // Passthrough data, when given, must be an object array whose element 0 is the section
            // name string and element 1 a ViewType. A different layout makes these casts throw.
            if (passthroughData != null && passthroughData is object[])
            {
                snapToPanelName = (string)((object[])passthroughData)[0];
                callBackView = (ViewType)((object[])passthroughData)[1];
            }
            else
            {
                snapToPanelName = null;
                callBackView = ViewType.MainMenu;
            }

            // A first activation that is not a forced visit builds no shop list. Otherwise the list
            // is rebuilt, and the items are fetched from the server first when the model is empty.
            if (firstActivation && !force)
            {
                firstActivation = false;
            }
            else
            {
                if (shopItemsModel.IsEmpty)
                {
                    view.HideContent();
                    view.ShowLoading();

                    loadShopItemsNetworkCommand.Execute(delegate(object o)
                    {
                        ProcessGetShopCommand();
                    });
                }
                else
                {
                    ProcessGetShopCommand();
                }
            }

            // A forced visit also snapshots the main menu camera.
            if (force)
            {
                cameraController.GetCamera<MainMenuCamera>().CreateSnapshot();
            }
        }

        public override void Deactivate(bool force)
        {
            // Handlers are dropped first, so server and IAP results that arrive after the shop
            // closes are not processed by this controller.
            RemoveEventHandlers();

            Application.targetFrameRate = ConfigManager.GetConfig<int>("target_frame_rate");
        }

        private void OnShopSnapSignal(string sectionName)
        {
            view.SetSnapPanelName(sectionName);
        }

        /// <summary>
        /// Locks the whole shop while a request is in flight. Enable undoes it, and each result,
        /// error and IAP callback calls Enable.
        /// </summary>
        private void Disable()
        {
            view.Disable();

            foreach (ShopItemView shopItemView in tacticShopItemViews)
            {
                shopItemView.SetAvailable(false);
            }

            foreach (ShopItemView shopItemView in rewardShopItemViews)
            {
                shopItemView.SetAvailable(false);
            }

            foreach (ShopItemView shopItemView in softCurrencyShopItemViews)
            {
                shopItemView.SetAvailable(false);
            }

            foreach (ShopItemView shopItemView in hardCurrencyShopItemViews)
            {
                shopItemView.SetAvailable(false);
            }

            foreach (ShopMultiSlotItemView shopMultiSlotItemView in offerShopItemViews)
            {
                shopMultiSlotItemView.SetAvailable(false);
            }
        }

        private void Enable()
        {
            view.Enable();

            foreach (ShopItemView shopItemView in tacticShopItemViews)
            {
                shopItemView.SetAvailable(true);
            }

            foreach (ShopItemView shopItemView in rewardShopItemViews)
            {
                shopItemView.SetAvailable(true);
            }

            foreach (ShopItemView shopItemView in softCurrencyShopItemViews)
            {
                shopItemView.SetAvailable(true);
            }

            foreach (ShopItemView shopItemView in hardCurrencyShopItemViews)
            {
                shopItemView.SetAvailable(true);
            }

            foreach (ShopMultiSlotItemView shopMultiSlotItemView in offerShopItemViews)
            {
                shopMultiSlotItemView.SetAvailable(true);
            }
        }

        /// <summary>
        /// Reprices every card from the current balances and re-enables the view. Each card kind's
        /// update marks its cards available before applying its own limits, so Update also clears a
        /// Disable.
        /// </summary>
        private void Update()
        {
            UpdateShopItemTactics();
            UpdateShopItemRewards();
            UpdateShopItemGold();
            UpdateShopItemGems();
            UpdateOfferItems();

            view.Enable();
        }

        /// <summary>
        /// For each tactic card, looks up the tactic's rarity to get the daily cap and the cost of
        /// the next single unit. The label reads bought/cap, for example 2/5.
        /// </summary>
        private void UpdateShopItemTactics()
        {
            foreach (ShopItemView tacticShopItemView in tacticShopItemViews)
            {
                FighterShopTacticData fighterShopTacticData = tacticShopItemView.Data as FighterShopTacticData;

                Dictionary<string, SMTactic> tacticModels = StaticModelManager.GetStaticModel<SMTactic>();
                SMTactic tacticModel = tacticModels[fighterShopTacticData.id];

                int maxAmount = tacticModel.Rarity.MaxDailyPurchases;
                int nextAmount = fighterShopTacticData.amount + 1;
                
                tacticShopItemView.SetAmount(fighterShopTacticData.amount);

                tacticShopItemView.SetAmountText(fighterShopTacticData.amount + "/" + maxAmount);
                tacticShopItemView.SetMaxPurchases(maxAmount);

                // Price of one more unit is computed with the bought count and that count plus
                // one, the same formula OnBuyShopItemSignal uses for several units. For example,
                // base 100, increment 20 and a summatory of 3 give 100 + 20 × 3 = 160.
                int priceValue = GetTotalCost(fighterShopTacticData.amount, nextAmount, tacticModel.Rarity.BaseSoftCurrencyCost, tacticModel.Rarity.SoftCurrencyCostIncrement);
                tacticShopItemView.SetPriceValue(priceValue);
                tacticShopItemView.SetPriceText(LocalisationManager.GetFormattedLocale("price_label", priceValue.ToString("n0"), 1));
                tacticShopItemView.SetAvailable(true);
                
                // Red price when the user's gold is below the price. The card is still marked
                // available, so the popup's own check decides.
                if (user.SoftCurrency < priceValue)
                {
                    tacticShopItemView.SetNegativePriceColor();
                }
                else
                {
                    tacticShopItemView.SetDefaultPriceColor();
                }

                bool playerHasTactic = user.Fighter.HasTactic(fighterShopTacticData.id);

                if (playerHasTactic)
                {
                    // The lookup cannot miss here, because HasTactic was checked just above.
                    FighterTactic playerFighterTactic = user.Fighter.tactics.FirstOrDefault(t => t.Id == fighterShopTacticData.id);

                    if (playerFighterTactic.IsMaxLevel)
                    {
                        tacticShopItemView.SetLevelProgressMax();
                    }
                    else
                    {
                        int currentXp = playerFighterTactic.XpRelativeToLevel;
                        int maxXp = playerFighterTactic.MaxXpRelativeToLevel;
                        tacticShopItemView.SetLevelProgress(currentXp, maxXp);
                    }

                    // A card is closed and its price blanked once the daily cap is reached or the
                    // tactic is at max level. Both conditions apply only to owned tactics.
                    if (fighterShopTacticData.amount >= maxAmount || playerFighterTactic.IsMaxLevel)
                    {
                        tacticShopItemView.SetAvailable(false);
                        tacticShopItemView.SetPriceText(string.Empty);

                    }
                }
                else
                {
                    // An unowned tactic shows an empty bar against the XP needed for level 1,
                    // taken from LevelXp[1].
                    tacticShopItemView.SetLevelProgress(0, tacticModel.Rarity.LevelXp[1]);
                }
            }
        }

        /// <summary>
        /// Capsule cards are priced in gems. The colour only signals affordability and leaves the
        /// card clickable.
        /// </summary>
        private void UpdateShopItemRewards()
        {
            foreach (ShopItemView shopItemView in rewardShopItemViews)
            {
                shopItemView.SetAvailable(true);
                
                if (user.HardCurrency < StaticModelUtils.GetShopRewardHardCurrencyPrice((SMReward)shopItemView.Data))
                {
                    shopItemView.SetNegativePriceColor();
                }
                else
                {
                    shopItemView.SetDefaultPriceColor();
                }
            }
        }

        /// <summary>
        /// Gold packs cost gems, so affordability is checked against HardCurrency using the pack's
        /// hardCurrencyCost.
        /// </summary>
        private void UpdateShopItemGold()
        {
            foreach (ShopItemView shopItemView in softCurrencyShopItemViews)
            {
                shopItemView.SetAvailable(true);
                if (user.HardCurrency < ((IAPSoftCurrencyItemData)shopItemView.Data).hardCurrencyCost)
                {
                    shopItemView.SetNegativePriceColor();
                }
                else
                {
                    shopItemView.SetDefaultPriceColor();
                }
            }
        }

        /// <summary>
        /// Offer cards follow the same gem-price rule as capsule cards.
        /// </summary>
        void UpdateOfferItems()
        {
            foreach (ShopMultiSlotItemView shopMultiSlotItemView in offerShopItemViews)
            {
                shopMultiSlotItemView.SetAvailable(true);
                
                if (user.HardCurrency < StaticModelUtils.GetShopRewardHardCurrencyPrice((SMReward)shopMultiSlotItemView.Data))
                {
                    shopMultiSlotItemView.SetNegativePriceColor();
                }
                else
                {
                    shopMultiSlotItemView.SetDefaultPriceColor();
                }
            }
        }
        
        /// <summary>
        /// Real-money packs have no in-game price to compare, so they are only re-enabled.
        /// </summary>
        private void UpdateShopItemGems()
        {
            foreach (ShopItemView shopItemView in hardCurrencyShopItemViews)
            {
                shopItemView.SetAvailable(true);
            }
        }

        /// <summary>
        /// Price of moving from the bought count currentAmount to the count maxAmount: base cost
        /// plus increment times MathUtils.ArithmeticProgressionSummatory over that range. Callers
        /// pass the current count and the count after the purchase, for example 2 and 5 for three
        /// units.
        /// </summary>
        private int GetTotalCost(int currentAmount, int maxAmount, int baseCost, int costIncrement)
        {
            int priceValue = baseCost + costIncrement * MathUtils.ArithmeticProgressionSummatory(currentAmount, maxAmount);

            return priceValue;
        }

        /// <summary>
        /// Receives every server message while the shop is active. The buy sound plays for four
        /// command types; the switch then updates state for the buy results it knows. Enable and
        /// Update run after every message, including unrelated ones.
        /// </summary>
        private void NetworkManagerOnGameClientMessage(ServerCommand command, object data)
        {
            if (command == ServerCommand.BuyTactic ||
                command == ServerCommand.BuyReward ||
                command == ServerCommand.BuyHardCurrency ||
                command == ServerCommand.BuySoftCurrencyAmount)
            {
                AudioManager.TriggerAudioEvent("SFX_UI_Frontend_Shop_Buy");
            }

            switch (command)
            {
                case ServerCommand.BuyTactic:
                    ProcessBuyTacticCommand(data as BuyTacticMessage);
                    break;

                case ServerCommand.BuyReward:
                    ProcessBuyRewardCommand(data as BuyRewardMessage);
                    break;

                case ServerCommand.BuySoftCurrency:
                    ProcessBuySoftCurrencyCommand(data as BuySoftCurrencyMessage);
                    break;

                case ServerCommand.BuySoftCurrencyAmount:
                    ProcessBuySoftCurrencyAmountCommand(data as BuySoftCurrencyAmountMessage);
                    break;
            }

            Enable();
            Update();
        }

        /// <summary>
        /// Failed buy requests each show the generic shop error and unlock the shop. Tactic and
        /// reward failures also fire their fail signals so open popups can react. Errors for any
        /// other command are ignored.
        /// </summary>
        private void NetworkManagerOnGameClientErrorMessage(ServerError error, ClientCommand command)
        {
            switch (command)
            {
                case ClientCommand.BuyTactic:
                    buyTacticSuccessSignal.Fire(false);

                    popupFactory.CreatePopup(new ErrorPopupView.Data("error_generic_title", "error_shop_generic", "ok"));

                    Enable();
                    Update();
                    break;
                case ClientCommand.BuyReward:

                    capsuleOpenFailTrigger.Fire();

                    popupFactory.CreatePopup(new ErrorPopupView.Data("error_generic_title", "error_shop_generic", "ok"));

                    Enable();
                    Update();
                    break;

                case ClientCommand.BuySoftCurrency:
                case ClientCommand.BuySoftCurrencyAmount:

                    popupFactory.CreatePopup(new ErrorPopupView.Data("error_generic_title", "error_shop_generic", "ok"));

                    Enable();
                    Update();
                    break;
            }
        }

        /// <summary>
        /// Rebuilds every card from scratch. It runs after the shop items are loaded from the
        /// server, and again on activation when the model already holds data.
        /// </summary>
        private void ProcessGetShopCommand()
        {
            view.HideLoading();
            view.shopItemsContainer.HideOfferPanel();

            // Clear the item caches, events first.

            foreach (ShopItemView tacticShopItemView in tacticShopItemViews)
            {
                tacticShopItemView.OnClick -= TacticShopItemViewOnClick;
            }

            foreach (ShopItemView rewardShopItemView in rewardShopItemViews)
            {
                rewardShopItemView.OnClick -= RewardShopItemViewOnClick;
            }

            foreach (ShopItemView iapSoftCurrencyShopItemView in softCurrencyShopItemViews)
            {
                iapSoftCurrencyShopItemView.OnClick -= IAPSoftCurrencyShopItemViewOnClick;
            }

            foreach (ShopItemView iapHardCurrencyShopItemView in hardCurrencyShopItemViews)
            {
                iapHardCurrencyShopItemView.OnClick -= IAPHardCurrencyShopItemViewOnClick;
            }

            foreach (ShopMultiSlotItemView shopMultiSlotItemView in offerShopItemViews)
            {
                shopMultiSlotItemView.OnClick -= OnMultiSlotShopItemClick;
            }

            tacticShopItemViews.Clear();
            rewardShopItemViews.Clear();
            softCurrencyShopItemViews.Clear();
            hardCurrencyShopItemViews.Clear();
            offerShopItemViews.Clear();

            view.shopItemsContainer.Clear();

            Dictionary<string, SMReward> rewards = StaticModelManager.GetStaticModel<SMReward>();

            // Offers are rewards of type offer whose purchasable window contains the
            // server-adjusted UTC now, with both ends inclusive. DateTime.Parse throws if a date
            // string cannot be parsed.
            IEnumerable<KeyValuePair<string, SMReward>> offers = rewards.Where(delegate(KeyValuePair<string, SMReward> kvp)
                    {
                        SMReward reward = kvp.Value;

                        if (reward.Type != "offer")
                        {
                            return false;
                        }

                        DateTime start = DateTime.Parse(reward.PurchasableStartDate).ToUniversalTime();
                        DateTime end = DateTime.Parse(reward.PurchasableEndDate).ToUniversalTime();

                        DateTime now = DateUtils.GetUTCNowWithServerOffset();

                        bool isCurrentReward = now >= start && now <= end;
                        return isCurrentReward;
                    });

            foreach (KeyValuePair<string, SMReward> kvp in offers)
            {
                // The panel is shown once per matching offer; with no live offers it stays hidden
                // from the call at the start of this method.
                view.shopItemsContainer.ShowOfferPanel();
                SMReward reward = kvp.Value;

                int goldAmount = 0;
                int gemAmount = 0;
                // The displayed gem and gold amounts are picked by the player's rank, where rank 1
                // maps to index 0. Empty arrays leave both at zero.
                int rankIndex = Global.User.Fighter.Rank - 1;

                if (reward.MinHardCurrencies.Length > 0)
                {
                    gemAmount = reward.MinHardCurrencies.GetArrayElementAtIndexOrLast(rankIndex);
                }
                if (reward.MinSoftCurrencies.Length > 0)
                {
                    goldAmount = reward.MinSoftCurrencies.GetArrayElementAtIndexOrLast(rankIndex);
                }



                ShopMultiSlotItemView shopItemView = view.shopItemsContainer.AddOfferItem(reward, reward.Name.Id.ToLocale(), gemAmount, goldAmount, StaticModelUtils.GetShopRewardHardCurrencyPrice(reward));
                shopItemView.OnClick += OnMultiSlotShopItemClick;
                offerShopItemViews.Add(shopItemView);
            }

            Dictionary<string, SMTactic> tacticModels = StaticModelManager.GetStaticModel<SMTactic>();

            foreach (FighterShopTacticData fighterShopTacticData in shopItemsModel.fighterShopTactics)
            {
                SMTactic tacticModel = tacticModels[fighterShopTacticData.id];
                Sprite sprite = AssetManager.GetUnityAsset<Sprite>(tacticModel.Icon.Id);

                ShopItemView shopItemView = view.shopItemsContainer.AddTacticShopItem(fighterShopTacticData, LocalisationManager.GetLocale(tacticModel.Name.Id), sprite, tacticModel);
                shopItemView.OnClick += TacticShopItemViewOnClick;
                tacticShopItemViews.Add(shopItemView);
            }

            // Sort the rewards by price, ascending order.

            List<SMReward> listRewards = new List<SMReward>(rewards.Values);
            // The comparison returns the difference of gem prices, giving ascending order; equal
            // prices compare as 0.
            listRewards.Sort(delegate(SMReward a, SMReward b)
                               {
                                   return StaticModelUtils.GetShopRewardHardCurrencyPrice(a) - StaticModelUtils.GetShopRewardHardCurrencyPrice(b);
                               });

            // Running sibling position: the timed equipment reward, when present, goes first at
            // index 0, followed by purchasable default rewards in price order. Other card kinds
            // keep their default order in the container.
            int itemIndex = 0;

            if (shopItemsModel.equipmentReward != null)
            {
                SMReward equipmentReward = StaticModelManager.GetStaticModelObject<SMReward>(shopItemsModel.equipmentReward.id);

                // The timed card is passed whether it can still be bought (not yet purchased) and
                // its unlock time from the model.
                ShopItemView shopItemView = view.shopItemsContainer.AddTimedRewardShopItem(equipmentReward, LocalisationManager.GetLocale(equipmentReward.Name.Id),
                                                                                           StaticModelUtils.GetShopRewardHardCurrencyPrice(equipmentReward), !shopItemsModel.equipmentReward.purchased,
                                                                                           shopItemsModel.EquipmentRewardUnlockDateTime);
                shopItemView.OnClick += RewardShopItemViewOnClick;
                rewardShopItemViews.Add(shopItemView);
                shopItemView.transform.SetSiblingIndex(itemIndex++);
            }

            foreach (SMReward reward in listRewards)
            {
                // Only purchasable rewards of type default become plain capsule cards. Offers and
                // other types are shown elsewhere or skipped.
                if (reward.Purchasable && reward.Type == "default")
                {
                    ShopItemView shopItemView = view.shopItemsContainer.AddRewardShopItem(reward, LocalisationManager.GetLocale(reward.Name.Id), StaticModelUtils.GetShopRewardHardCurrencyPrice(reward));
                    shopItemView.OnClick += RewardShopItemViewOnClick;
                    rewardShopItemViews.Add(shopItemView);
                    shopItemView.transform.SetSiblingIndex(itemIndex++);
                }
            }

            foreach (IAPSoftCurrencyItemData iapItemData in shopItemsModel.iAPSoftCurrencyItems)
            {
                ShopItemView shopItemView = view.shopItemsContainer.AddIAPSoftCurrencyShopItem(iapItemData, 
                                                                LocalisationManager.GetLocale(iapItemData.name), iapItemData.hardCurrencyCost, iapItemData.softCurrency);
                shopItemView.OnClick += IAPSoftCurrencyShopItemViewOnClick;
                shopItemView.ShowIAPCard();
                softCurrencyShopItemViews.Add(shopItemView);
            }

            if (hardCurrencyItemEnabled)
            {
                foreach (IAPHardCurrencyItemData iapItemData in shopItemsModel.iAPHardCurrencyItems)
                {
                    // A gem pack gets a card only when the store has a matching product, because
                    // its price text and currency code come from the store metadata.
                    Product product = IAPManager.Instance.GetProductWithId(iapItemData.id);

                    if (product != null)
                    {
                        ShopItemView shopItemView = view.shopItemsContainer.AddIAPHardCurrencyShopItem(iapItemData, LocalisationManager.GetLocale(iapItemData.name), 
                                                        product.metadata.isoCurrencyCode, product.metadata.localizedPriceString, iapItemData.hardCurrency);
                        shopItemView.OnClick += IAPHardCurrencyShopItemViewOnClick;
                        shopItemView.ShowIAPCard();
                        hardCurrencyShopItemViews.Add(shopItemView);
                    }
                }
            }


            // The snap is applied before the cards are priced and shown.
            OnProcessGetShopCommandComplete();

            Update();

            view.ShowContent();
        }

        private void OnMultiSlotShopItemClick(ShopMultiSlotItemView source)
        {
            // An offer opens its confirmation only when the user has enough gems; the card
            // position is sent first as the start point for effects.
            if (user.HardCurrency >= StaticModelUtils.GetShopRewardHardCurrencyPrice((SMReward)source.Data))
            {
                setPurchaseSourceTransformSignal.Fire(source.transform.position);

                popupFactory.CreatePopup(new BuyShopItemPopupView.Data(source));
            }
            else
            {
                ShowOutOfGemsPopUp();
            }
        }

        private void OnProcessGetShopCommandComplete()
        {
            HandleSnapToSection();
        }

        /// <summary>
        /// The requested section is snapped to once, then forgotten, so later rebuilds keep the
        /// user's scroll position.
        /// </summary>
        private void HandleSnapToSection()
        {
            if (snapToPanelName != null)
            {
                view.SetSnapPanelName(snapToPanelName);
                snapToPanelName = null;
            }
        }

        /// <summary>
        /// Applies a successful tactic purchase. The matching card's bought count rises by the
        /// units requested, then the tactic's total XP is set from the server value, or a new
        /// tactic is created with that XP.
        /// </summary>
        private void ProcessBuyTacticCommand(BuyTacticMessage message)
        {
            foreach (ShopItemView tacticShopItemView in tacticShopItemViews)
            {
                FighterShopTacticData fighterShopTacticData = tacticShopItemView.Data as FighterShopTacticData;

                if (fighterShopTacticData.id == message.tacticId)
                {
                    fighterShopTacticData.amount += currentBuyTacticXpAmount;
                    currentBuyTacticXpAmount = 0;
                    break;
                }
            }

            if (user.Fighter.HasTactic(message.tacticId))
            {
                user.Fighter.GetTactic(message.tacticId).SetTotalXp(message.tacticXp);
            }
            else
            {
                FighterTactic newFighterTactic = new FighterTactic();
                newFighterTactic.InitNew(message.tacticId, message.tacticXp, user.Fighter.ClassIds.Length);
                user.Fighter.AddTactic(newFighterTactic);
            }

            classTacticsWorkingModel.SyncDataToUser(true);

            // The gold balance is taken from the server reply rather than subtracted locally.
            user.SetSoftCurrency(message.softCurrency);
            
            UpdateUserInfo();

            Update();

            // Listeners are told of success only after the user model and cards are updated.
            buyTacticSuccessSignal.Fire(true);

            refreshRoostersTrigger.Fire();
        }

        private void UpdateUserInfo()
        {
            refreshViewSignal.Fire();
        }

        /// <summary>
        /// Applies a capsule or offer purchase: items first, then the opening view, then the
        /// balances.
        /// </summary>
        private void ProcessBuyRewardCommand(BuyRewardMessage message)
        {
            UpdateOrAddTactic(message);
            UpdateOrAddEmote(message);
            UpdateOrAddDye(message);
            UpdateOrAddEquipment(message);

            // ShowCapsuleOpeningView records the balances in Global.User as the previous balance,
            // and it is called before the message's currencies are written to user.
            ShowCapsuleOpeningView(message);

            user.SetSoftCurrency(message.softCurrency);
            user.SetHardCurrency(message.hardCurrency);
            
            UpdateUserInfo();

            // After an equipment reward the shop list is reloaded from the server and rebuilt,
            // which also replaces the timed equipment card. Other rewards only reprice.
            if (refreshOnPurchase)
            {
                refreshOnPurchase = false;
                loadShopItemsNetworkCommand.Execute(delegate(object o)
                    {
                        ProcessGetShopCommand();
                    });
            }
            else
            {
                Update();
            }

            refreshRoostersTrigger.Fire();
        }

        /// <summary>
        /// A new tactic is added with its starting XP and flagged for the moves menu. An owned
        /// tactic has its total XP overwritten with the server value.
        /// </summary>
        private void UpdateOrAddTactic(BuyRewardMessage message)
        {
            foreach (FighterRewardTacticData fighterRewardTacticData in message.tactics)
            {
                if (fighterRewardTacticData.isNew)
                {
                    FighterTactic newFighterTactic = new FighterTactic();
                    newFighterTactic.InitNew(fighterRewardTacticData.id, fighterRewardTacticData.xp, user.Fighter.ClassIds.Length);
                    user.Fighter.AddTactic(newFighterTactic);
                    
                    RoosterManager.AddNewRooster(RoosterMenuType.MovesMenu, fighterRewardTacticData.id);
                }
                else
                {
                    user.Fighter.GetTactic(fighterRewardTacticData.id).SetTotalXp(fighterRewardTacticData.xp);
                }
            }

            classTacticsWorkingModel.SyncDataToUser(true);
        }

        /// <summary>
        /// Only emotes marked new are added, with -1 as the second constructor argument; repeats
        /// change nothing here. A null or empty list skips the loop, but the emote sync still runs.
        /// </summary>
        private void UpdateOrAddEmote(BuyRewardMessage message)
        {
            List<FighterEmote> playerEmotes = user.Fighter.Emotes;
            FighterRewardEmoteData[] rewardEmotes = message.emotes;
            Dictionary<string, SMEmote> emotes = StaticModelManager.GetStaticModel<SMEmote>();

            if (rewardEmotes != null && rewardEmotes.Length > 0)
            {
                foreach (FighterRewardEmoteData rewardEmoteData in rewardEmotes)
                {
                    if (rewardEmoteData.isNew)
                    {
                        FighterEmote newPlayerEmote = new FighterEmote(emotes[rewardEmoteData.id], -1);
                        playerEmotes.Add(newPlayerEmote);

                        RoosterManager.AddNewRooster(RoosterMenuType.EmotesMenu, rewardEmoteData.id);
                    }
                }
            }

            customiseWorkingModel.SyncEmotes(true);
        }

        /// <summary>
        /// New dyes are added and flagged for the dyes menu; dyes already owned are left as they
        /// are.
        /// </summary>
        private void UpdateOrAddDye(BuyRewardMessage message)
        {
            List<FighterDye> playerDyes = user.Fighter.Dyes;
            FighterRewardDyeData[] rewardDyes = message.dyes;
            Dictionary<string, SMDye> dyes = StaticModelManager.GetStaticModel<SMDye>();

            if (rewardDyes != null && rewardDyes.Length > 0)
            {
                foreach (FighterRewardDyeData rewardDyeData in rewardDyes)
                {
                    if (rewardDyeData.isNew)
                    {
                        FighterDye newPlayerDye = new FighterDye(dyes[rewardDyeData.id]);
                        playerDyes.Add(newPlayerDye);

                        RoosterManager.AddNewRooster(RoosterMenuType.DyesMenu, rewardDyeData.id);
                    }
                }
            }
        }

        private void UpdateOrAddEquipment(BuyRewardMessage message)
        {
            List<FighterEquipmentItem> playerEquipment = user.Fighter.EquipmentItems;
            FighterRewardEquipmentData[] rewardEquipment = message.equipments;
            Dictionary<string, SMEquipment> equipment = StaticModelManager.GetStaticModel<SMEquipment>();

            if (rewardEquipment != null && rewardEquipment.Length > 0)
            {
                foreach (FighterRewardEquipmentData rewardEquipmentData in rewardEquipment)
                {
                    if (rewardEquipmentData.isNew)
                    {
                        FighterEquipmentItem newFighterEquipment = new FighterEquipmentItem(rewardEquipmentData, equipment[rewardEquipmentData.id], user.Fighter.ClassIds.Length);
                        playerEquipment.Add(newFighterEquipment);

                        RoosterMenuType roosterMenuType;

                        // The equipment type picks the menu to flag: 0 is head, 1 is armour, and
                        // any other value is weapon.
                        switch (newFighterEquipment.EquipmentType)
                        {
                            case 0:
                                roosterMenuType = RoosterMenuType.HeadEquipMenu;
                                break;
                            case 1:
                                roosterMenuType = RoosterMenuType.ArmorEquipMenu;
                                break;
                            default:
                                roosterMenuType = RoosterMenuType.WeaponEquipMenu;
                                break;
                        }

                        RoosterManager.AddNewRooster(roosterMenuType, rewardEquipmentData.id);
                    }
                    else
                    {
                        // A repeat piece must already be owned; First throws
                        // InvalidOperationException if no item has that id.
                        FighterEquipmentItem incrementalEquipment = playerEquipment.First(t => t.Id == rewardEquipmentData.id);
                        incrementalEquipment.SetXp(rewardEquipmentData.xp);
                    }
                }
            }

            customiseWorkingModel.SyncEquipmentToUser(true);
        }

        /// <summary>
        /// Builds the reward summary from currentCapsule and the server reply, adding each item
        /// list only when it is present. It then opens the capsule popup and fires the success
        /// signal with the summary.
        /// </summary>
        private void ShowCapsuleOpeningView(BuyRewardMessage message)
        {
            RewardData rewardData = new RewardData();
            rewardData.SetSMReward(currentCapsule);
            rewardData.SetUserPreviousCurrencyBalance(Global.User.SoftCurrency, Global.User.HardCurrency);
            rewardData.SetCurrencyReward(message.rewardSoftCurrency, message.rewardHardCurrency);

            if (message.emotes != null)
            {
                rewardData.SetEmotes(message.emotes);
            }

            if (message.dyes != null)
            {
                rewardData.SetDyes(message.dyes);
            }

            if (message.tactics != null)
            {
                rewardData.SetTactics(message.tactics, user);
            }

            if (message.equipments != null)
            {
                rewardData.SetEquipment(message.equipments);
            }

            popupFactory.CreatePopup(new CapsuleData(null, currentCapsule, null));

            capsuleOpenSuccessTrigger.Fire(rewardData);
        }

        private void ProcessBuySoftCurrencyCommand(BuySoftCurrencyMessage message)
        {
            // The new gold from the server, the user's current gold and the new gems are sent for
            // display, starting at the clicked card. The user's balance itself is not set here.
            updateSoftCurrencyDisplaySignal.Fire(message.softCurrency, user.SoftCurrency, message.hardCurrency, lastSource.transform.position);

            Update();
        }

        private void ProcessBuySoftCurrencyAmountCommand(BuySoftCurrencyAmountMessage message)
        {
            updateSoftCurrencyDisplaySignal.Fire(message.softCurrency, user.SoftCurrency, message.hardCurrency, lastSource.transform.position);

            Update();
        }

        /// <summary>
        /// The clicked card is remembered before the popup opens, so the purchase result can use
        /// its position.
        /// </summary>
        private void TacticShopItemViewOnClick(ShopItemView source)
        {
            this.lastSource = source;
            ShowBuyTacticPopUp(source);
        }

        private void ShowBuyTacticPopUp(ShopItemView source)
        {
            popupFactory.CreatePopup(new BuyTacticItemPopupView.Data(source));
        }

        private void ShowBuyShopItemPopUp(ShopItemView source)
        {
            popupFactory.CreatePopup(new BuyShopItemPopupView.Data(source));
        }

        private void ShowNotEnoughGoldPopUp(int price)
        {
            // The popup is given the shortfall. For example, a price of 500 with 320 gold shows
            // 180.
            popupFactory.CreatePopup(new NotEnoughGoldPopupView.Data("gold", price - user.SoftCurrency));
        }

        private void ShowOutOfGemsPopUp()
        {
            popupFactory.CreatePopup(new OutOfCurrencyPopupView.Data("gems", true));
        }

        /// <summary>
        /// Handles a confirmed purchase from a popup. numShopItems is the unit count, used only for
        /// tactics.
        /// </summary>
        private void OnBuyShopItemSignal(IShopItemView source, int numShopItems)
        {
            int cost = 0;

            switch (source.GetShopItemType())
            {
                case ShopItemType.Tactic:
                    SMTactic tactic = StaticModelManager.GetStaticModelObject<SMTactic>(((FighterShopTacticData)source.Data).id);
                    int tacticAmount = ((FighterShopTacticData)source.Data).amount;
                    // Stored so ProcessBuyTacticCommand can add the same count to the card when
                    // the server confirms.
                    currentBuyTacticXpAmount = numShopItems;
                    // Cost runs from the current count to the count after buying. For example, 2
                    // bought plus 3 requested prices the range 2 to 5.
                    cost = GetTotalCost(tacticAmount, (tacticAmount + numShopItems), tactic.Rarity.BaseSoftCurrencyCost, tactic.Rarity.SoftCurrencyCostIncrement);

                    if (user.SoftCurrency >= cost)
                    {
                        NetworkManager.SendBuyTacticMessage(((FighterShopTacticData)source.Data).id, numShopItems);
                    }
                    else
                    {
                        ShowNotEnoughGoldPopUp(cost);
                    }
                    break;
                case ShopItemType.Capsule:
                case ShopItemType.Offer:

                    // The shop is locked before the request. The not-enough-gems branch unlocks it
                    // at once through Update, and the server result or error unlocks it otherwise.
                    Disable();

                    currentCapsule = (SMReward)source.Data;

                    if (user.HardCurrency >= StaticModelUtils.GetShopRewardHardCurrencyPrice((SMReward)source.Data))
                    {
                        if (((SMReward)source.Data).Type == "equipment")
                        {
                            // Marks the next reward result to reload the shop list, because an
                            // equipment purchase changes the timed equipment card.
                            refreshOnPurchase = true;
                        }
                        NetworkManager.SendBuyRewardMessage(currentCapsule.Id);
                    }
                    else
                    {
                        Update();
                        ShowOutOfGemsPopUp();
                    }
                    break;
                case ShopItemType.Gold:
                    // Gold packs are sent without a gem check here; the card's click handler
                    // checked affordability before the popup opened.
                    NetworkManager.SendBuySoftCurrencyMessage(((IAPSoftCurrencyItemData)source.Data).id);
                    break;
            }
        }

        /// <summary>
        /// Buying a custom gold amount is priced by the shop model and sent only when the user has
        /// enough gems.
        /// </summary>
        private void OnBuyGoldSignal(int amount)
        {
            if (user.HardCurrency >= GetGoldPrice(amount))
            {
                NetworkManager.SendBuySoftCurrencyAmountMessage(amount);
            }
            else
            {
                ShowOutOfGemsPopUp();
            }
        }

        private int GetGoldPrice(int amount)
        {
            return shopItemsModel.GetGoldPrice(amount);
        }

        private void RewardShopItemViewOnClick(ShopItemView source)
        {
            this.lastSource = source;

            ShowBuyShopItemPopUp(source);
        }

        /// <summary>
        /// Only an affordable gold pack opens a confirmation, and only then is the card recorded as
        /// lastSource.
        /// </summary>
        private void IAPSoftCurrencyShopItemViewOnClick(ShopItemView source)
        {
            if (user.HardCurrency >= ((IAPSoftCurrencyItemData)source.Data).hardCurrencyCost)
            {
                setPurchaseSourceTransformSignal.Fire(source.transform.position);        
                this.lastSource = source;    

                ShowBuyShopItemPopUp(source);
            }
            else
            {
                ShowOutOfGemsPopUp();
            }
        }

        /// <summary>
        /// Real-money gem purchase. It needs an initialised store, and the shop is locked only once
        /// the store accepts the purchase. The complete, deferred and error callbacks each unlock
        /// it.
        /// </summary>
        private void IAPHardCurrencyShopItemViewOnClick(ShopItemView source)
        {
            if (IAPManager.Instance.IsInitialised)
            {
                IAPHardCurrencyItemData iapProduct = (IAPHardCurrencyItemData)source.Data;

                // The pre-purchase balance falls back to 0 when there is no global user.
                prePurchaseUserHardCurrency = (Global.User != null) ? Global.User.HardCurrency : 0;

                // If the purchase can't be started, show a high-level error.
                if (IAPManager.Instance.Purchase(iapProduct.id))
                {
                    setPurchaseSourceTransformSignal.Fire(source.transform.position);
                    lastSource = source;
                    Disable();
                }
                else
                {
                    popupFactory.CreatePopup(new ErrorPopupView.Data("error_generic_title", "error_shop_generic", "ok"));
                }
            }
            else
            {
                popupFactory.CreatePopup(new ErrorPopupView.Data("error_generic_title", "error_shop_generic", "ok"));
            }
        }

        void IAPManagerOnPurchaseComplete(Product product, BuyHardCurrencyMessage message)
        {
            AudioManager.TriggerAudioEvent("SFX_UI_Frontend_Shop_Buy");

            // The display runs from the balance captured at click time to the new server value.
            // The user's balance is updated after this signal is fired.
            updateHardCurrencyDisplaySignal.Fire(message.hardCurrency, prePurchaseUserHardCurrency, Vector3.zero);
            
            user.SetHardCurrency(message.hardCurrency);

            UpdateUserInfo();

            Enable();

            Update();
        }

        /// <summary>
        /// A deferred purchase shows an information popup and unlocks the shop; no gems are granted
        /// here.
        /// </summary>
        void IAPManagerOnPurchaseDeferred(Product product)
        {
            popupFactory.CreatePopup(new ErrorPopupView.Data("shop_popup_title", "shop_deferred_purchase", "ok"));

            Enable();

            Update();
        }

        void IAPManagerOnPurchaseError(Product product, PurchaseFailureReason reason)
        {
            // Do not create pop up if purchase is cancelled
            if (reason != PurchaseFailureReason.UserCancelled)
            {
                Debug.LogWarning(string.Format("ShopController.IAPManagerOnPurchaseError purchase error {0}", reason.ToString()));
                popupFactory.CreatePopup(new ErrorPopupView.Data("error_generic_title", "error_shop_generic", "ok"));
            }

            Enable();

            Update();
        }

        /// <summary>
        /// Attaches all server, store and signal handlers. The NetworkManager and IAPManager events
        /// are reached through the type, so their subscriptions outlive the view unless
        /// RemoveEventHandlers runs.
        /// </summary>
        void AddEventHandlers()
        {
            if (!eventHandlersAdded)
            {
                eventHandlersAdded = true;
                NetworkManager.OnGameClientMessage += NetworkManagerOnGameClientMessage;
                NetworkManager.OnGameClientErrorMessage += NetworkManagerOnGameClientErrorMessage;
                IAPManager.OnPurchaseComplete += IAPManagerOnPurchaseComplete;
                IAPManager.OnPurchaseDeferred += IAPManagerOnPurchaseDeferred;
                IAPManager.OnPurchaseError += IAPManagerOnPurchaseError;
                shopSnapSignal.Event += OnShopSnapSignal;
                buyShopItemSignal.Event += OnBuyShopItemSignal;
                buyGoldAmountSignal.Event += OnBuyGoldSignal;
            }
        }

        /// <summary>
        /// Detaches the same set, only when it is attached, so Deactivate without a prior Activate
        /// does nothing.
        /// </summary>
        void RemoveEventHandlers()
        {
            if (eventHandlersAdded)
            {
                eventHandlersAdded = false;
                NetworkManager.OnGameClientMessage -= NetworkManagerOnGameClientMessage;
                NetworkManager.OnGameClientErrorMessage -= NetworkManagerOnGameClientErrorMessage;
                IAPManager.OnPurchaseComplete -= IAPManagerOnPurchaseComplete;
                IAPManager.OnPurchaseDeferred -= IAPManagerOnPurchaseDeferred;
                IAPManager.OnPurchaseError -= IAPManagerOnPurchaseError;
                shopSnapSignal.Event -= OnShopSnapSignal;
                buyShopItemSignal.Event -= OnBuyShopItemSignal;
                buyGoldAmountSignal.Event -= OnBuyGoldSignal;
            }
        }
    }
}
