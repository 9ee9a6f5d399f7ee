/*
 * Factory.Create builds the popup, fills it through Populate and only then hands it to the popup
 * layer, so the texts and the stored Data are ready before it shows. Populate turns the currency
 * into locale keys and asks the shop model for the gem price of the missing amount. The buy button
 * passes that same missing amount on through BuyGoldAmountSignal and closes the popup. Closing and
 * the back button only destroy it.
 */
using Pellabex.Quaneno.Controller;
using Pellabex.Signals;
using Pellabex.UI;
using TMPro;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Shown when a shop purchase lacks gold: offers to buy the missing gold with gems
	/// (BuyGoldAmountSignal; the shop checks the gems and sends the request).
	/// </summary>
	public class NotEnoughGoldPopupView : PopupViewBase<NotEnoughGoldPopupView.Data>
	{
		public class Data
		{
			public Data(string currency, int missingAmount)
			{
				Currency = currency;
				MissingAmount = missingAmount;
			}

			public string Currency { get; private set; }
			public int MissingAmount { get; private set; }
		}

		public class Factory : GameObjectFactory<NotEnoughGoldPopupView>, IPopupViewFactory<Data>
		{
			[Inject("PopupLayer")]
			private IViewContainer popupLayerContainer;

			/// <summary>
			/// Populate has to run before OnBuyClick, which reads the stored data, and this method
			/// keeps that order.
			/// </summary>
			public void Create(Data data)
			{
				NotEnoughGoldPopupView view = Create();
				view.Populate(data);
				popupLayerContainer.SetActiveView(view);
			}
		}

		[SerializeField] private TextMeshProUGUI titleText;
		[SerializeField] private TextMeshProUGUI bodyText;
		[SerializeField] private TextMeshProUGUI priceText;

		[Inject] private BuyGoldAmountSignal.Trigger buyGoldAmountTrigger;
		[Inject] private ShopItemsModel shopItemsModel;

		private Data data;

		public override void Populate(Data data)
		{
			this.data = data;
			// The keys are built from the currency string, so with Currency "gold" they are
			// "not_enough_gold_title" and "not_enough_gold_body".
			titleText.SetLocale("not_enough_" + data.Currency + "_title", true);
			bodyText.SetLocale("not_enough_" + data.Currency + "_body", false, new LocaleParam(data.MissingAmount.ToString("n0")));

			// The price is worked out each time Populate runs. The buy button fires only the
			// missing amount, not this price.
			int gemPrice = shopItemsModel.GetGoldPrice(data.MissingAmount);
			priceText.text = LocalisationManager.GetFormattedLocale("price_label", gemPrice.ToString("n0"), 0);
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

		/// <summary>
		/// This pairs with the Unregister in OnDestroy, so a destroyed popup leaves no back button
		/// handler behind.
		/// </summary>
		private void Start()
		{
			BackButtonManager.Register(OnCloseClick, 3);
		}

		private void OnDestroy()
		{
			BackButtonManager.Unregister(OnCloseClick);
		}

		public void OnBuyClick()
		{
			buyGoldAmountTrigger.Fire(data.MissingAmount);
			Destroy(gameObject);
		}

		public void OnCloseClick()
		{
			Destroy(gameObject);
		}
	}
}
