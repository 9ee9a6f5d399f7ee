using Pellabex.Quaneno.Controller;
using Pellabex.Signals;
using Pellabex.UI;
using TMPro;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Tells the player they lack gold or gems and offers the shop's section for that currency:
	/// opened from the shop itself it only scrolls there, from elsewhere it opens the shop.
	/// </summary>
	public class OutOfCurrencyPopupView : PopupViewBase<OutOfCurrencyPopupView.Data>
	{
		public class Data
		{
			/// <summary>
			/// currency is "gold" or "gems"; inShop is true when the shop is the screen behind.
			/// </summary>
			public Data(string currency, bool inShop = false)
			{
				Currency = currency;
				InShop = inShop;
			}

			public string Currency { get; private set; }
			public bool InShop { get; private set; }
		}

		public class Factory : GameObjectFactory<OutOfCurrencyPopupView>, IPopupViewFactory<Data>
		{
			[Inject("PopupLayer")]
			private IViewContainer popupLayerContainer;

			public void Create(Data data)
			{
				OutOfCurrencyPopupView view = Create();
				view.Populate(data);
				popupLayerContainer.SetActiveView(view);
			}
		}

		[SerializeField] private TextMeshProUGUI titleText;
		[SerializeField] private TextMeshProUGUI bodyText;
		[SerializeField] private TextMeshProUGUI shopButtonLabel;

		[Inject] private ChangeViewCommand changeViewCommand;
		[Inject] private ViewLauncher viewLauncher;
		[Inject] private ShopSnapSignal.Trigger shopSnapTrigger;

		private Data data;

		public override void Populate(Data data)
		{
			this.data = data;
			titleText.SetLocale("out_of_" + data.Currency + "_title", true);
			bodyText.SetLocale("out_of_" + data.Currency + "_body");
			shopButtonLabel.SetLocale("go_to_shop_label", true);
		}

		public override void Initialise()
		{
		}

		public override void Activate()
		{
		}

		public override void Deactivate()
		{
		}

		private void Start()
		{
			BackButtonManager.Register(OnCloseClick, 3);
		}

		private void OnDestroy()
		{
			BackButtonManager.Unregister(OnCloseClick);
		}

		public void OnShopClick()
		{
			string panelName = data.Currency == "gems" ? ShopItemsContainerView.GEMS_PANEL_NAME : ShopItemsContainerView.GOLD_PANEL_NAME;

			if (data.InShop)
			{
				shopSnapTrigger.Fire(panelName);
			}
			else
			{
				changeViewCommand.Execute(ViewType.ShopPanel, new object[] { panelName, viewLauncher.CurrentView }, true);
			}

			Destroy(gameObject);
		}

		public void OnCloseClick()
		{
			Destroy(gameObject);
		}
	}
}
