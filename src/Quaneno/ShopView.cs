/*
 * Drives the shop panel: Activate sets localised titles for the shop and its sections, and nearly
 * every other public method passes straight through to shopItemsContainer, which owns snapping
 * between sections, hiding and showing content and hiding hard currency. A loading spinner can be
 * shown or hidden on its own, and a background click is raised as an event for a controller to
 * handle. Initialise must reach the container before it is used.
 */
using Pellabex.UI;
using TMPro;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	public class ShopView : ViewBase
	{
        [SerializeField] private LoadingSpinnerView loadingSpinner;

        [SerializeField] private TextMeshProUGUI             shopTitle;
        [SerializeField] public  ShopItemsContainerView       shopItemsContainer;
        [SerializeField] public  TextMeshProUGUI     tacticsTitle;
        [SerializeField] public  TextMeshProUGUI     cratesTitle;
        [SerializeField] public  TextMeshProUGUI     gemsTitle;
        [SerializeField] public  TextMeshProUGUI     goldTitle;
        [SerializeField] public  TextMeshProUGUI     offerTitle;

        public override ViewType ViewType
        {
            get { return ViewType.ShopPanel; }
        }

        public event BackgroundClickEventHandler<ShopView>       BackgroundClick;

        /// <summary>
        /// Passes initialisation on to the items container; without this the container is never
        /// initialised by this view.
        /// </summary>
        public override void Initialise()
        {
            shopItemsContainer.Initialise();
        }

        public override void Activate()
        {
            this.shopTitle.SetLocale("shop_label", true);
            this.tacticsTitle.SetLocale("dojo_label", true);
            this.cratesTitle.SetLocale("capsules_label", true);
            this.gemsTitle.SetLocale("gems", true);
            this.goldTitle.SetLocale("gold", true);
            this.offerTitle.SetLocale("offer", true);
        }

        public void OnBackgroundClick()
        {
            if (this.BackgroundClick != null) this.BackgroundClick(this);
        }

        /// <summary>
        /// Both currency add buttons scroll the shop to a fixed section name, "GoldPanel" for soft
        /// currency and "GemsPanel" for hard currency.
        /// </summary>
        public void OnSoftCurrencyAddClick()
        {
            SnapToSection("GoldPanel");
        }

        public void OnHardCurrencyAddClick()
        {
            SnapToSection("GemsPanel");
        }

        public void SnapToSection(string sectionName)
        {
            shopItemsContainer.SnapToSection(sectionName);
        }

        public void SetSnapPanelName(string panelName)
        {
            shopItemsContainer.SetSnapPanelName(panelName);
        }

        public void Disable()
        {
        }

        public void Enable()
        {
        }

        public void OnShopCardsInfoClick(RectTransform source)
        {
            ViewUtils.ShowInfoPopup(source, "shop_cards_info", PopupOrientation.Down, false);
        }

        /// <summary>
        /// Only toggles the spinner object; shop content stays as it is unless HideContent or
        /// ShowContent is also called.
        /// </summary>
        public void ShowLoading()
        {
            this.loadingSpinner.gameObject.SetActive(true);
        }

        public void HideLoading()
        {
            this.loadingSpinner.gameObject.SetActive(false);
        }

        public void HideContent()
        {
            shopItemsContainer.HideContent();
        }

        public void ShowContent()
        {
            shopItemsContainer.ShowContent();
        }

        public void HideHardCurrency()
        {
            shopItemsContainer.HideHardCurrency();
        }

        public class Factory : GameObjectFactory<ShopView>, IViewFactory
        {
            /// <summary>
            /// Create is not overridden here, so unlike SettingsView.Factory this factory does not
            /// hand the new view to any view container.
            /// </summary>
            public IView Build()
            {
                return Create();
            }
        }
    }

}
