/*
 * A clickable "no item equipped" entry for the equipment list. Initialise sets a localised label
 * and the "none" icon, then defers to Refresh. A click raises Selected with the entry itself as
 * the source. Refresh updates both IsSelected and the highlight image, while Select and Deselect
 * only toggle the highlight and leave IsSelected unchanged.
 */
using TMPro;
using Pellabex.Assets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class CustomiseBlankEquipmentItem : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private TextMeshProUGUI nameText;
        [SerializeField]
        private GameObject selectedImage;
        [SerializeField]
        private Image iconImage;

        public event SelectedEventHandler Selected;

        public bool IsSelected { get; private set; }

        public void Initialise(bool selected)
        {
            nameText.text = "no_item_equipped".ToLocale();
            iconImage.sprite = AssetManager.GetUnityAsset<Sprite>("equipment_icon_none");
            Refresh(selected);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // With no subscriber the click is ignored.
            if (Selected != null)
            {
                Selected(this);
            }
        }

        public void Refresh(bool selected)
        {
            IsSelected = selected;
            selectedImage.SetActive(selected);
        }

        public void Select()
        {
            selectedImage.SetActive(true);
        }

        public void Deselect()
        {
            selectedImage.SetActive(false);
        }
        
        public delegate void SelectedEventHandler(CustomiseBlankEquipmentItem source);
    }
}
