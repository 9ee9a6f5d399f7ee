/*
 * A clickable tab for one equipment slot, chosen by the serialized type number, that raises
 * Selected with itself when clicked. Select and Deselect only toggle the highlight object.
 * CheckForRooster passes the check on to both attached rooster indicators.
 */
using Pellabex.Assets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Pellabex.Quaneno
{
    public class CustomiseEquipmentType : MonoBehaviour, IPointerClickHandler
    {
        public delegate void SelectedEventHandler(CustomiseEquipmentType source);
        public event SelectedEventHandler Selected;

        [SerializeField] int type;
        [SerializeField] TextMeshProUGUI text;
        [SerializeField] Image image;
        [SerializeField] GameObject highlightGO;

        [SerializeField] RedRooster redRooster;
        [SerializeField] RedRooster greenRooster;

        public int EquipmentType
        {
            get { return type; }
        }

        void Start()
        {
            // Types 0, 1 and 2 pick the head, armor and weapon label keys, and any other value
            // leaves the text as it was set in the scene. Start runs once, so changing type later
            // does not relabel the tab.
            switch (type)
            {
                case 0:
                    text.SetLocale("equipment_head_label");
                    break;

                case 1:
                    text.SetLocale("equipment_armor_label");
                    break;

                case 2:
                    text.SetLocale("equipment_weapon_label");
                    break;
            }
        }

        public void SetImage(string iconId)
        {
            image.sprite = AssetManager.GetUnityAsset<Sprite>(iconId);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Selected != null)
            {
                Selected(this);
            }
        }

        public void Select()
        {
            highlightGO.SetActive(true);
        }

        public void Deselect()
        {
            highlightGO.SetActive(false);
        }

        public void CheckForRooster()
        {
            redRooster.CheckForRooster();
            greenRooster.CheckForRooster();
        }
    }
}
