/*
 * Shows one stat row of a tactic's info panel: a title, a current total, an optional change shown
 * next to it, an icon, and an info popup opened on click. The icon can come from a sprite, a
 * sprite-sheet text tag, or an existing game object placed over the icon image.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Assets;

namespace Pellabex.Quaneno
{
    public class TacticInfoStatView : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI statTitle;
        [SerializeField] private TextMeshProUGUI statTotal;
        [SerializeField] private TextMeshProUGUI statIncrement;
        [SerializeField] private Image statIcon;
        [SerializeField] private TextMeshProUGUI spriteSheetIcon;

        /// <summary>
        /// Info popup text id; stays null until SetInfo is called.
        /// </summary>
        private string localeId;
        private Color badEffectColor = new Color(0.8f, 0.5f, 0.5f);
        private Color goodEffectColor = new Color(0.5f, 0.8f, 0.5f);

        public void SetTitle(string locale)
        {
            statTitle.SetLocale(locale, false);
        }

        public void SetIcon(Sprite iconSprite)
        {
            statIcon.sprite = iconSprite;
            // Resizes the image to the sprite's own pixel size.
            statIcon.SetNativeSize();
        }

        public void SetInfo(string localeId)
        {
            this.localeId = localeId;
        }

        public void SetIcon(string spriteSheetId)
        {
            // Shows the id as text in the sprite-sheet label and hides the image.
            spriteSheetIcon.text = spriteSheetId;
            spriteSheetIcon.gameObject.SetActive(true);
            statIcon.gameObject.SetActive(false);
        }

        public void SetIcon(GameObject assetObject)
        {
            // Only the Image component is disabled, not its game object, so the child added under
            // it stays visible.
            statIcon.enabled = false;
            assetObject.transform.SetParent(statIcon.transform);
            assetObject.transform.localScale = Vector3.one;

            var assetTransform = assetObject.GetComponent<RectTransform>();

            // Anchors the object at the centre of the icon and places it there.
            assetTransform.anchorMin = new Vector2(0.5f, 0.5f);
            assetTransform.anchorMax = new Vector2(0.5f, 0.5f);
            assetTransform.anchoredPosition = Vector2.zero;
        }

        public void SetTotal(string total)
        {
            statTotal.text = total;
        }

        public void SetStatColor(bool increaseIsGood, bool statIsPositive, bool incIsPositive)
        {
            // The total and the change are both green when the direction that is good matches the
            // stat's sign, otherwise red. For example, a stat where increase is bad and that is
            // not positive comes out green.
            statTotal.color = ((increaseIsGood && statIsPositive) || (!increaseIsGood && !statIsPositive)) ? goodEffectColor : badEffectColor;
            statIncrement.color = ((increaseIsGood && statIsPositive) || (!increaseIsGood && !statIsPositive)) ? goodEffectColor : badEffectColor;
        }

        public void SetIncrement(string increment)
        {
            statIncrement.text = increment;
        }

        public void ShowIncrement(bool visible)
        {
            statIncrement.gameObject.SetActive(visible);
        }

        public void OnStatInfoClick(RectTransform source)
        {
            // Clicks do nothing until SetInfo has given a non-empty id.
            if (!string.IsNullOrEmpty(localeId))
            {
                ViewUtils.ShowInfoPopup(source, this.localeId, PopupOrientation.Down, false);
            }
        }
    }
}
