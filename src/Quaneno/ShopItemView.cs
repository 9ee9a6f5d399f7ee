using System;
using Pellabex.Utils;
using Pellabex.Utils.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// One card of the shop (tactic, crate, gold or gem pack). The card art comes from
	/// ShopItemSlotView; this adds the title, price, rarity, timer and purchase state. Data is the
	/// item the card sells (FighterShopTacticData, SMReward, IAPSoftCurrencyItemData or
	/// IAPHardCurrencyItemData).
	/// </summary>
	public class ShopItemView : ShopItemSlotView, IShopItemView, IPointerClickHandler
	{
		public delegate void ShopItemClickEventHandler(ShopItemView source);
		public event ShopItemClickEventHandler OnClick;

		[SerializeField] private TextMeshProUGUI titleText;
		[SerializeField] private TextMeshProUGUI priceText;
		[SerializeField] private TextMeshProUGUI rarityText;
		[SerializeField] private GameObject timer;
		[SerializeField] private TextMeshProUGUI timerText;
		[SerializeField] private CanvasGroup canvasGroup;
		[SerializeField] private Color defaultPriceColor = Color.white;
		[SerializeField] private Color negativePriceColor = Color.red;

		private bool available = true;
		private DateTime unlockDateTime;

		public object Data { get; private set; }
		public string Title { get; private set; }
		public int Price { get; private set; }
		public int Amount { get; private set; }
		public int MaxPurchases { get; private set; }
		public ShopItemType ShopItemType { get; private set; }

		public void Init(object data)
		{
			Data = data;
		}

		public ShopItemType GetShopItemType()
		{
			return ShopItemType;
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

		public void SetRarity(SMTacticRarity rarity)
		{
			rarityText.gameObject.SetActive(true);
			rarityText.SetLocale(rarity.Name.Id);
		}

		public void HideRarity()
		{
			rarityText.gameObject.SetActive(false);
		}

		public void SetAmount(int amount)
		{
			Amount = amount;
		}

		public void SetMaxPurchases(int maxPurchases)
		{
			MaxPurchases = maxPurchases;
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

		/// <summary>
		/// An unavailable card is greyed and ignores taps.
		/// </summary>
		public void SetAvailable(bool available)
		{
			this.available = available;
			canvasGroup.alpha = available ? 1f : 0.5f;
		}

		public void ShowTimer()
		{
			timer.SetActive(true);
		}

		public void HideTimer()
		{
			timer.SetActive(false);
		}

		/// <summary>
		/// The timer counts down to unlockDateTime (UTC) once a second while it is shown.
		/// </summary>
		public void SetTimeRemaining(DateTime unlockDateTime)
		{
			this.unlockDateTime = unlockDateTime;
			UpdateTimer();
		}

		private void UpdateTimer()
		{
			if (!timer.activeSelf)
				return;

			TimeSpan remaining = unlockDateTime - DateUtils.GetUTCNowWithServerOffset();
			timerText.text = (remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero).ToShortFormat(2);
		}

		private void OnEnable()
		{
			TimeManager.Instance.OnOneSecondTick += UpdateTimer;
		}

		private void OnDisable()
		{
			TimeManager.Instance.OnOneSecondTick -= UpdateTimer;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (available && OnClick != null)
				OnClick(this);
		}
	}
}
