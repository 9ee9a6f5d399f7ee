using System;
using Pellabex.Assets;
using Pellabex.Quaneno.Net;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// A small card showing a tactic (through its TacticCardView) or an equipment item, for the
	/// player info card and the rank progression rows. Tapping it asks for the item's info popup.
	/// </summary>
	public class TacticCardInfoDisplay : MonoBehaviour, IPointerClickHandler
	{
		public event Action<GameObject, TacticCard> RequestTacticInfo;
		public event Action<FighterEquipmentItem> RequestEquipmentInfo;

		[SerializeField] private TacticCardView tacticCardView;
		[SerializeField] private GameObject equipmentCard;
		[SerializeField] private Image equipmentImage;
		[SerializeField] private TextMeshProUGUI equipmentNameText;
		[SerializeField] private GameObject lockedOverlay;

		private TacticCard tacticCard;
		private FighterEquipmentItem equipmentItem;

		/// <summary>
		/// Shows the tactic at level 1; a locked one is shown as not found.
		/// </summary>
		public void Init(SMTactic smTactic, bool locked)
		{
			SetCard(new TacticCard(smTactic, TacticManager.GetTacticParameters(smTactic.Id, 1), smTactic.Rarity, !locked));
			lockedOverlay.SetActive(locked);
		}

		/// <summary>
		/// Shows the player's own item when they have it, else the item at level 1.
		/// </summary>
		public void Init(SMEquipment smEquipment, bool locked)
		{
			tacticCard = null;
			equipmentItem = Global.User.Fighter.GetEquipment(smEquipment.Id);

			if (equipmentItem == null)
			{
				BasicFighterEquipmentData data = new BasicFighterEquipmentData();
				data.id = smEquipment.Id;
				data.level = 1;
				data.index = -1;
				equipmentItem = new FighterEquipmentItem(data, smEquipment);
				equipmentItem.Acquired = false;
			}

			tacticCardView.gameObject.SetActive(false);
			equipmentCard.SetActive(true);
			equipmentImage.sprite = AssetManager.GetUnityAsset<Sprite>(equipmentItem.IconId);
			equipmentNameText.SetLocale(equipmentItem.SmEquipmentLevel.Name.Id);
			lockedOverlay.SetActive(locked);
		}

		public void SetCard(TacticCard tacticCard)
		{
			this.tacticCard = tacticCard;
			equipmentItem = null;

			equipmentCard.SetActive(false);
			tacticCardView.gameObject.SetActive(true);
			tacticCardView.SetCard(tacticCard, false, true);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (tacticCard != null && RequestTacticInfo != null)
			{
				RequestTacticInfo(gameObject, tacticCard);
			}
			else if (equipmentItem != null && RequestEquipmentInfo != null)
			{
				RequestEquipmentInfo(equipmentItem);
			}
		}
	}
}
