/*
 * Shows a bundle offer as one shop card. Init empties the card, then the caller adds one slot per
 * item with AddOfferItemSlot, AddHardCurrencySlot or AddSoftCurrencySlot. Each of these
 * instantiates slotPrefab under slotParent with the slot's card extras hidden. Title, price and
 * availability come through the IShopItemView setters, and a tap raises OnClick only while the
 * card is available. Amount, MaxPurchases and the level XP properties return fixed values.
 */
using System.Collections.Generic;
using Pellabex.Assets;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// The shop's offer card: one price for several items, each shown in its own ShopItemSlotView.
	/// Data is the offer's SMReward.
	/// </summary>
	public class ShopMultiSlotItemView : MonoBehaviour, IShopItemView, IPointerClickHandler
	{
		public delegate void ShopMultiSlotItemClickEventHandler(ShopMultiSlotItemView source);
		public event ShopMultiSlotItemClickEventHandler OnClick;

		[SerializeField] private TextMeshProUGUI titleText;
		[SerializeField] private TextMeshProUGUI priceText;
		[SerializeField] private GameObject rarity;
		[SerializeField] private Transform slotParent;
		[SerializeField] private ShopItemSlotView slotPrefab;
		[SerializeField] private CanvasGroup canvasGroup;
		[SerializeField] private Color defaultPriceColor = Color.white;
		[SerializeField] private Color negativePriceColor = Color.red;

		/// <summary>
		/// These are the slots AddSlot made for the current offer. Init destroys and forgets them,
		/// so a card initialised again does not keep slots from the previous offer.
		/// </summary>
		private readonly List<ShopItemSlotView> slots = new List<ShopItemSlotView>();
		private bool available = true;

		public object Data { get; private set; }
		public string Title { get; private set; }
		public int Price { get; private set; }
		public int Amount { get { return 1; } }
		public int MaxPurchases { get { return 1; } }
		public ShopItemType ShopItemType { get; private set; }
		public int CurrentLevelXP { get { return 0; } }
		public int CurrentLevelMaxXP { get { return 0; } }

		/// <summary>
		/// Starts the card afresh for this offer: the slots of an earlier offer are removed.
		/// </summary>
		public void Init(SMReward smReward)
		{
			Data = smReward;

			foreach (ShopItemSlotView slot in slots)
			{
				// Unity destroys the objects at the end of the frame. The list is cleared at once,
				// so GetImage returns null until new slots are added.
				Destroy(slot.gameObject);
			}
			slots.Clear();
		}

		public ShopItemType GetShopItemType()
		{
			return ShopItemType;
		}

		public Image GetImage()
		{
			// The first slot's image stands for the whole card; the result is null before any slot
			// exists.
			return slots.Count > 0 ? slots[0].GetImage() : null;
		}

		public void SetTitle(string title)
		{
			Title = title;
			titleText.text = title;
		}

		public void SetShopItemType(ShopItemType shopItemType)
		{
			ShopItemType = shopItemType;
		}

		public void SetPriceValue(int price)
		{
			Price = price;
		}

		public void SetPriceText(string text)
		{
			priceText.text = text;
		}

		public void SetDefaultPriceColor()
		{
			priceText.color = defaultPriceColor;
		}

		public void SetNegativePriceColor()
		{
			priceText.color = negativePriceColor;
		}

		public void HideRarity()
		{
			rarity.SetActive(false);
		}

		/// <summary>
		/// An unavailable card is drawn at half opacity, and OnPointerClick ignores its taps.
		/// </summary>
		public void SetAvailable(bool available)
		{
			this.available = available;
			canvasGroup.alpha = available ? 1f : 0.5f;
		}

		public void AddOfferItemSlot(SMLocale title, SMAsset image, SMLocale amount)
		{
			// Title and amount are locale rows, looked up by id in the current language. The image
			// asset's id names the sprite.
			ShopItemSlotView slot = AddSlot(LocalisationManager.GetLocale(title.Id), image.Id);
			slot.SetAmountText(LocalisationManager.GetLocale(amount.Id));
		}

		public void AddHardCurrencySlot(int amount, string assetId)
		{
			ShopItemSlotView slot = AddSlot(LocalisationManager.GetLocale("gems"), assetId);
			// The "n0" format adds group separators and no decimals in the current culture; for
			// example, 12500 becomes "12,500" in English.
			slot.SetAmountText(amount.ToString("n0"));
			slot.SetAmountTextColour(new Color(1, 128f / 255f, 234f / 255f));
		}

		public void AddSoftCurrencySlot(int amount, string assetId)
		{
			ShopItemSlotView slot = AddSlot(LocalisationManager.GetLocale("gold"), assetId);
			slot.SetAmountText(amount.ToString("n0"));
			slot.SetAmountTextColour(new Color(1, 253f / 255f, 119f / 255f));
		}

		private ShopItemSlotView AddSlot(string title, string imageId)
		{
			ShopItemSlotView slot = Instantiate(slotPrefab);
			// Passing false keeps the prefab's local layout under slotParent instead of its world
			// position.
			slot.transform.SetParent(slotParent, false);
			slot.SetSlotTitle(title);
			slot.SetImage(AssetManager.GetUnityAsset<Sprite>(imageId));
			// A slot here shows only title, image and amount; the frame, capsule, IAP, card slot,
			// class lock and level progress are all turned off.
			slot.ShowCardFrame(false);
			slot.HideCapsuleIcon();
			slot.HideIAPCard();
			slot.HideCardSlot();
			slot.HideClassLockImage();
			slot.HideLevelProgress();
			slots.Add(slot);
			return slot;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (available && OnClick != null)
				OnClick(this);
		}
	}
}
