/*
 * A selectable tile for one emote that shows its picture or its description, in one of three
 * looks: available, in use with a tick, or locked. Populate stores the data, picks the sprite and
 * text, then applies the look through the matching SetAs method, which also records CurrentState
 * and enables the GumPressable only for Available. A click calls newRooster.Remove and raises
 * Select only in the Available state. CustomiseEmoteView assigns SlotIndex and the fight-set flag
 * through SetAsSlot and AddToFightSet.
 */
using Pellabex.Assets;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class CustomiseEmoteItem : MonoBehaviour, IPointerClickHandler
    {
        public enum State
        {
            Available,
            InUse,
            Locked
        }

        public delegate void SelectEventHandler(CustomiseEmoteItem source);

        [SerializeField]
        private Image emoteImage;

        [SerializeField]
        private Image highlight;

        [SerializeField]
        private TextMeshProUGUI emoteName;
        
        [SerializeField]
        private TextMeshProUGUI emoteText;

        [SerializeField]
        private Image lockImage;

        [SerializeField]
        private Image tickImage;

        [SerializeField]
        private bool activeEmoteSlot = false;

        [SerializeField]
        private NewRooster newRooster;
        
        public event SelectEventHandler Select;

        public bool IsInFightSet { get; private set; }

        /// <summary>
        /// Clicks on in-use or locked tiles still reach OnPointerClick but never raise Select.
        /// </summary>
        private bool EnableClick
        {
            get
            {
                return CurrentState == State.Available;
            }
        }

        public CustomiseEmoteData CustomiseEmoteData { get; private set; }
        public int SlotIndex { get; private set; }
        public State CurrentState { get; private set; }

        private void Awake()
        {
            // -1 marks a tile that is not one of the fixed slots; SetAsSlot overwrites it for slot
            // tiles.
            SlotIndex = -1;

            RemoveHighlight();
        }

        public void Populate(CustomiseEmoteData customiseEmoteData, State state)
        {
            CurrentState = state;

            this.CustomiseEmoteData = customiseEmoteData;

            // With no image asset the tile falls back to the "emote_empty" sprite and shows the
            // description text instead; customiseEmoteData must not be null, since its fields are
            // read straight away.
            if (!string.IsNullOrEmpty(customiseEmoteData.ImageAsset))
            {
                emoteImage.sprite = AssetManager.GetUnityAsset<Sprite>(customiseEmoteData.ImageAsset);
                emoteName.SetLocale(customiseEmoteData.LocaleId, false);
                emoteText.text = string.Empty;
            }
            else
            {
                emoteImage.sprite = AssetManager.GetUnityAsset<Sprite>("emote_empty");
                emoteText.SetLocale(customiseEmoteData.DescriptionLocaleId, false);
                emoteName.SetLocale(customiseEmoteData.LocaleId, false);
            }
            
            newRooster.Init(RoosterMenuType.EmotesMenu, customiseEmoteData.Id);

            if (CurrentState == State.Available)
            {
                SetAsAvailable();
            }
            else if (CurrentState == State.InUse)
            {
                SetAsInUse();
            }
            else if (CurrentState == State.Locked)
            {
                SetAsLocked();
            }
        }

        /// <summary>
        /// Called without an argument it puts the tile back to the non-slot value -1.
        /// </summary>
        public void SetAsSlot(int slotIndex = -1)
        {
            SlotIndex = slotIndex;
        }

        public void AddToFightSet()
        {
            IsInFightSet = true;
        }

        public void RemoveFromFightSet()
        {
            IsInFightSet = false;
        }
        
        public void Clear()
        {
            // Only the data is dropped; sprite, text and the current look stay as they were.
            CustomiseEmoteData = null;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Runs before the state check, so locked and in-use tiles call it too.
            newRooster.Remove();
            
            if (Select != null && EnableClick)
            {
                Select(this);
            }
        }

        public void AddHighlight()
        {
            highlight.gameObject.SetActive(true);
        }

        public void RemoveHighlight()
        {
            highlight.gameObject.SetActive(false);
        }

        public void SetAsInUse()
        {
            emoteImage.gameObject.SetActive(true);
            // The 0.25 grey tint multiplies the sprite and name colours, darkening them.
            emoteImage.color = new Color(0.25f, 0.25f, 0.25f, 1f);
            emoteName.color = new Color(0.25f, 0.25f, 0.25f, 1f);

            // Tiles flagged activeEmoteSlot never touch the lock and tick icons, in any of the
            // three looks.
            if (!activeEmoteSlot)
            {
                lockImage.gameObject.SetActive(false);
                tickImage.gameObject.SetActive(true);
            }
            
            CurrentState = State.InUse;

            // Expects a GumPressable on this GameObject; it is enabled only in the Available look.
            GetComponent<GumPressable>().enabled = false;
        }

        public void SetAsAvailable()
        {
            emoteImage.gameObject.SetActive(true);
            emoteImage.color = Color.white;
            emoteName.color = Color.white;
            
            if (!activeEmoteSlot)
            {
                lockImage.gameObject.SetActive(false);
                tickImage.gameObject.SetActive(false);
            }

            CurrentState = State.Available;

            GetComponent<GumPressable>().enabled = true;
        }

        private void SetAsLocked()
        {
            emoteImage.gameObject.SetActive(true);
            emoteImage.color = new Color(0.25f, 0.25f, 0.25f, 1f);
            emoteName.color = new Color(0.25f, 0.25f, 0.25f, 1f);
            if (!activeEmoteSlot)
            {
                lockImage.gameObject.SetActive(true);
                tickImage.gameObject.SetActive(false);
            }

            CurrentState = State.Locked;

            GetComponent<GumPressable>().enabled = false;
        }
    }
}
