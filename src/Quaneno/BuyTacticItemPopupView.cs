/*
 * Tactic-purchase popup that stays open across buys. Factory populates it and puts it on the popup
 * layer. Populate caches the tactic's rarity for pricing, and Refresh redraws the count, price and
 * XP from the shop card. OnBuyClick only fires the trigger; the view then waits for the success
 * signal, which it subscribes to in Start and drops in OnDestroy, to refresh or close.
 */
using Pellabex.Quaneno.Controller;
using Pellabex.Quaneno.Net;
using Pellabex.Signals;
using Pellabex.UI;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Buys a copy of a shop tactic for gold, up to the day's limit. Confirming fires
	/// BuyShopItemSignal for one; the popup stays open and refreshes from the card when the
	/// shop reports success (BuyTacticSuccessSignal), and closes once the limit is reached.
	/// </summary>
	public class BuyTacticItemPopupView : PopupViewBase<BuyTacticItemPopupView.Data>
	{
		public class Data
		{
			public Data(ShopItemView item)
			{
				Item = item;
			}

			public ShopItemView Item { get; private set; }
		}

		public class Factory : GameObjectFactory<BuyTacticItemPopupView>, IPopupViewFactory<Data>
		{
			[Inject("PopupLayer")]
			private IViewContainer popupLayerContainer;

			public void Create(Data data)
			{
				BuyTacticItemPopupView view = Create();
				view.Populate(data);
				popupLayerContainer.SetActiveView(view);
			}
		}

		[SerializeField] private TextMeshProUGUI titleText;
		[SerializeField] private Image itemImage;
		[SerializeField] private TextMeshProUGUI amountText;
		[SerializeField] private TextMeshProUGUI priceText;
		[SerializeField] private TextMeshProUGUI levelProgressText;

		[Inject] private BuyShopItemSignal.Trigger buyShopItemTrigger;
		[Inject] private BuyTacticSuccessSignal buyTacticSuccessSignal;

		private Data data;
		private SMTacticRarity rarity;

		/// <summary>
		/// E.g. MaxPurchases 5 and Amount 3 leave 2; at 0 the next success closes the popup.
		/// </summary>
		private int PurchasesLeft
		{
			get { return data.Item.MaxPurchases - data.Item.Amount; }
		}

		public override void Populate(Data data)
		{
			this.data = data;
			// The card's Data must be FighterShopTacticData; the rarity is looked up once here and
			// reused by every Refresh.
			rarity = StaticModelManager.GetStaticModelObject<SMTactic>(((FighterShopTacticData)data.Item.Data).id).Rarity;
			titleText.text = data.Item.Title;
			itemImage.sprite = data.Item.GetImage().sprite;
			Refresh();
		}

		private void Refresh()
		{
			int amount = data.Item.Amount;
			// The same cost as ShopController.GetTotalCost for buying one more today.
			int price = rarity.BaseSoftCurrencyCost + rarity.SoftCurrencyCostIncrement * MathUtils.ArithmeticProgressionSummatory(amount, amount + 1);

			// Shows bought so far over the limit, e.g. 3/5.
			amountText.text = amount + "/" + data.Item.MaxPurchases;
			priceText.text = LocalisationManager.GetFormattedLocale("price_label", price.ToString("n0"), 1);
			levelProgressText.text = data.Item.CurrentLevelXP + "/" + data.Item.CurrentLevelMaxXP;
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
			buyTacticSuccessSignal.Event += OnBuyTacticSuccess;
			BackButtonManager.Register(OnCloseClick, 3);
		}

		private void OnDestroy()
		{
			buyTacticSuccessSignal.Event -= OnBuyTacticSuccess;
			BackButtonManager.Unregister(OnCloseClick);
		}

		/// <summary>
		/// The handler gets only a success flag, so any reported tactic purchase refreshes or
		/// closes this popup, and a failure leaves it as it is.
		/// </summary>
		private void OnBuyTacticSuccess(bool success)
		{
			if (!success)
				return;

			// The count is read from the card, so it reflects whatever the shop has written there
			// by the time the signal arrives.
			if (PurchasesLeft <= 0)
			{
				Destroy(gameObject);
				return;
			}

			Refresh();
		}

		public void OnBuyClick()
		{
			// Unlike the gem popup, this does not close; the result comes back through
			// OnBuyTacticSuccess.
			buyShopItemTrigger.Fire(data.Item, 1);
		}

		public void OnCloseClick()
		{
			Destroy(gameObject);
		}
	}
}
