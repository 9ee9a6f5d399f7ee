/*
 * Shows a locked fighter's portrait on a deck-selection button and reports clicks with that
 * fighter's id. Init stores the id and loads the locked portrait sprite by its asset id, hiding
 * the portrait when there is no locked asset or no sprite is found. Clicks hand the stored id to
 * any OnButtonClick subscribers, so Init should run before the button can be clicked.
 */
using Pellabex.Assets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Pellabex.Quaneno {
    // Deck selection button class
    public class LockedDeckSelectionButtonView : MonoBehaviour,IPointerClickHandler {

        public delegate void LockedDeckButtonClickDelegate(string fighterId);
        // Unity's Editor fiels
        [SerializeField]
        private Image portrait;

        [SerializeField]
        private float rankIconScaleFactor = 0.6f;

        [SerializeField]
        private Image rankIcon;

        public LockedDeckButtonClickDelegate OnButtonClick;

        // Class data

        private string fighterId;

        public void Init(SMFighterClass sMFighterClass)
        {
            fighterId = sMFighterClass.Id;
            if (sMFighterClass.PortraitLockedAsset != null)
            {
                // The rank icon is hidden only on this branch, when a locked portrait asset
                // exists.
                rankIcon.enabled = false;
                Sprite sprite = AssetManager.GetUnityAsset<Sprite>(sMFighterClass.PortraitLockedAsset.Id);
                if (sprite != null)
                {
                    portrait.sprite = sprite;
                    // Native size is applied after the sprite is assigned, so it follows the new
                    // portrait.
                    portrait.SetNativeSize();
                }
                else
                {
                    // The sprite lookup found nothing for the asset id, so the image is hidden
                    // rather than left showing its previous sprite.
                    portrait.enabled = false;
                }
            } else
            {
                portrait.enabled = false;
            }
        }

        // IPointerClickHandler implementation

        public void OnPointerClick(PointerEventData eventData) {
            // With no subscribers the delegate is null, and calling it would throw.
            if (OnButtonClick != null) {
                OnButtonClick(fighterId);
            }
        }
    }
}
