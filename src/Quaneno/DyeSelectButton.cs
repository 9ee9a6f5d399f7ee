/*
 * Drives one dye choice button. Init fills in the two colors and the localized name, records the
 * state and links the newness marker. The state decides whether the button looks and presses as
 * available or locked. A pointer click, unless Disabled is set, removes the marker and raises
 * Select with this button. The highlight methods toggle the in-use image.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Pellabex.Utils;

namespace Pellabex.Quaneno
{
    public class DyeSelectButton : MonoBehaviour, IPointerClickHandler
    {
        public enum State { Available, Locked }
        /// <summary>
        /// Listeners receive the clicked button itself, so they can read its Dye and CurrentState.
        /// </summary>
        public delegate void SelectEventHandler(DyeSelectButton source);


        

        [SerializeField] Image primaryColor;
        [SerializeField] Image secondaryColor;
        [SerializeField] GameObject dyeContainer;
        [SerializeField] Image inUse;
        [SerializeField] Image lockImage;
        [SerializeField] CanvasGroup dyeGroup;
        [SerializeField] TextMeshProUGUI dyeNameField;
        [SerializeField] NewRooster newRooster;

        public FighterDye Dye;
        
        public bool Disabled { get; private set; }

        public event SelectEventHandler Select;
        public State CurrentState { get; private set; }

        private void Awake()
        {
            // The color display stays hidden until Init shows it.
            dyeContainer.SetActive(false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only Disabled stops this handler. The Locked state turns off the GumPressable
            // component but does not stop the click from reaching here.
            if (Disabled)
                return;
            // The marker is removed on every accepted click, before any listener runs.
            newRooster.Remove();
            if (Select != null)
                Select(this);
        }

        /// <summary>
        /// Keeps the FighterDye, then hands off to the other overload, which sets the marker again
        /// along with the colors and the state.
        /// </summary>
        public void Init(FighterDye dye, State state, SMDye smDye)
        {
            Dye = dye;
            newRooster.Init(RoosterMenuType.DyesMenu, smDye.Id);
            Init(smDye, state);
        }

        public void Init(SMDye smDye, State state)
        {
            
            newRooster.Init(RoosterMenuType.DyesMenu, smDye.Id);
            // Get the data
            string nameKey = smDye.Name.Id;
            var color0 = ColorUtils.FromArray(smDye.Color0);
            var color1 = ColorUtils.FromArray(smDye.Color1);

            // Set the state
            CurrentState = state;
            UpdateState();

            // Set the display values
            primaryColor.color = color0;
            secondaryColor.color = color1;
            dyeContainer.SetActive(true);
            dyeNameField.SetLocale(nameKey);
        }

        void UpdateState()
        {
            // A state outside the two cases changes nothing and leaves the previous look in place.
            switch (CurrentState) {
                case State.Available:
                    SetAvailable();
                    break;
                case State.Locked:
                    SetLocked();
                    break;
            }
        }

        void SetLocked()
        {
            // Locked dims the group to a quarter of full opacity, shows the lock and disables the
            // GumPressable on this same object. If that component is missing, GetComponent returns
            // null and this throws.
            dyeGroup.alpha = 0.25f;
            lockImage.gameObject.SetActive(true);
            GetComponent<GumPressable>().enabled = false;
        }

        /// <summary>
        /// Reverses every step of SetLocked, so re-running Init with Available restores full
        /// opacity and pressability.
        /// </summary>
        void SetAvailable()
        {
            dyeGroup.alpha = 1f;
            lockImage.gameObject.SetActive(false);
            GetComponent<GumPressable>().enabled = true;
        }

        /// <summary>
        /// Highlighting only toggles the in-use image and does not change CurrentState or Disabled.
        /// </summary>
        public void RemoveHighlight()
        {
            inUse.gameObject.SetActive(false);
        }

        public void AddHighlight() 
        {
            inUse.gameObject.SetActive(true);
        }
    }
}
