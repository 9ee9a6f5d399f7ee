/*
 * Fills a deck selection button from a fighter class: its localised name and two portrait images,
 * one for the selected state and one for the deselected state. Each portrait sprite is loaded by
 * asset id through AssetManager. When the class has no asset reference, or the asset does not
 * load, that image is disabled instead of being left with its old sprite.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Pellabex.Assets;
using Pellabex.Quaneno;

namespace Pellabex.Quaneno
{
    public class DeckSelectionButtonView : MonoBehaviour
    {
        [SerializeField]
        private Image portraitSelected;

        [SerializeField]
        private Image portraitDeselected;

        [SerializeField]
        private TextMeshProUGUI deckName;

        /// <summary>
        /// Nothing here sets enabled back to true, so an image disabled by an earlier call stays
        /// disabled even if a later class has a portrait.
        /// </summary>
        public void Init(SMFighterClass sMFighterClass)
        {
            // The label is set from the class name's locale id, not from a literal string.
            deckName.SetLocale(sMFighterClass.Name.Id);

            if(sMFighterClass.PortraitAsset != null)
            {
                var sprite = AssetManager.GetUnityAsset<Sprite>(sMFighterClass.PortraitAsset.Id);
                if(sprite != null)
                {
                    portraitSelected.sprite = sprite;
                    // SetNativeSize runs after the new sprite is assigned, so the size comes from it.
                    portraitSelected.SetNativeSize();
                } else
                {
                    // A missing sprite and a missing asset reference end the same way, with the
                    // selected image hidden.
                    portraitSelected.enabled = false;
                }
            } else
            {
                portraitSelected.enabled = false;
            }

            // Follows the same rules as the selected portrait, using the inactive portrait asset.
            if (sMFighterClass.PortraitInactiveAsset != null)
            {
                var sprite = AssetManager.GetUnityAsset<Sprite>(sMFighterClass.PortraitInactiveAsset.Id);
                if (sprite != null)
                {
                    portraitDeselected.sprite = sprite;
                    portraitDeselected.SetNativeSize();
                }
                else
                {
                    portraitDeselected.enabled = false;
                }
            }
            else
            {
                portraitDeselected.enabled = false;
            }
        }
    }
}
