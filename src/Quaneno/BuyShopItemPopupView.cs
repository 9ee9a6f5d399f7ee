/*
 * Gem-purchase confirmation popup. Factory creates the view and fills it with Populate, and only
 * then hands it to the popup layer, so the texts are set before it shows. While alive, the view
 * holds a back-button handler. Buying and closing both destroy it, and OnDestroy then removes that
 * handler.
 */
using Pellabex.Quaneno.Controller;
using Pellabex.Signals;
using Pellabex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Confirms buying one crate, offer or gold pack for gems. Confirming fires BuyShopItemSignal
	/// with a count of 1; the shop does the rest.
	/// </summary>
	public class BuyShopItemPopupView : PopupViewBase<BuyShopItemPopupView.Data>
	{
		public class Data
		{
			public Data(IShopItemView item)
			{
				Item = item;
			}

			public IShopItemView Item { get; private set; }
		}

		public class Factory : GameObjectFactory<BuyShopItemPopupView>, IPopupViewFactory<Data>
		{
			[Inject("PopupLayer")]
			private IViewContainer popupLayerContainer;

			public void Create(Data data)
			{
				BuyShopItemPopupView view = Create();
				// Populate must run before any click, because OnBuyClick reads the stored data.
				view.Populate(data);
				popupLayerContainer.SetActiveView(view);
			}
		}

		[SerializeField] private TextMeshProUGUI titleText;
		[SerializeField] private Image itemImage;
		[SerializeField] private TextMeshProUGUI priceText;

		[Inject] private BuyShopItemSignal.Trigger buyShopItemTrigger;

		private Data data;

		public override void Populate(Data data)
		{
			this.data = data;
			titleText.text = data.Item.Title;
			// n0 gives a whole number with group separators, e.g. 12500 becomes 12,500 in an
			// English culture.
			priceText.text = LocalisationManager.GetFormattedLocale("price_label", data.Item.Price.ToString("n0"), 0);

			Image sourceImage = data.Item.GetImage();
			// When the item gives no image, the sprite set on the prefab stays.
			if (sourceImage != null)
			{
				itemImage.sprite = sourceImage.sprite;
			}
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
			// Priority 3 is above BackPressLevel.Overlay, so this popup takes the back press
			// first.
			BackButtonManager.Register(OnCloseClick, 3);
		}

		private void OnDestroy()
		{
			BackButtonManager.Unregister(OnCloseClick);
		}

		public void OnBuyClick()
		{
			buyShopItemTrigger.Fire(data.Item, 1);
			// The popup closes at once and does not wait for the purchase result.
			Destroy(gameObject);
		}

		public void OnCloseClick()
		{
			Destroy(gameObject);
		}
	}
}
