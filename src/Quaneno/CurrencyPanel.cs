/*
 * Shows one currency amount in a label, either set directly or tweened to a new value. It exposes
 * its icon and label so other code can aim animations at them, and clicking the bar opens an info
 * popup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Pellabex;
using Pellabex.Extensions;

namespace Pellabex.Quaneno
{
    public class CurrencyPanel : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI amountText;
        [SerializeField]
        private GameObject currencyIcon;
        [SerializeField]
        private Button addButton;
        [SerializeField]
        private string infoLocaleId;

        public int CurrentAmount { get; set; }
        
        public void SetAmount(int amount)
        {
            CurrentAmount = amount;
            SetLabel();
        }
        
        public void SetAddButtonVisibility(bool visible)
        {
            addButton.gameObject.SetActive(visible);
        }
        
        public void AnimateToAmount(int newAmount)
        {
            // Tweens CurrentAmount by property name over 0.5 s with quad ease-out, so the property
            // must keep this name. The label is refreshed on every update, not only at the end.
            GoTween t = Go.to(this, 0.5f, new GoTweenConfig().intProp("CurrentAmount", newAmount).setEaseType(GoEaseType.QuadOut));
            t.setOnUpdateHandler(tween => {
                SetLabel();
            });
        }

        private void SetLabel()
        {
            amountText.text = CurrentAmount.ToKiloFormat();
        }
        
        public GameObject GetCurrencyIcon()
        {
            return currencyIcon;
        }

        public TextMeshProUGUI GetAmountText()
        {
            return amountText;
        }
        
        
        public void OnCurrencyBarClick(RectTransform source)
        {
            // Opens the popup below the clicked element, using the locale id set in the inspector.
            ViewUtils.ShowInfoPopup(source, infoLocaleId, PopupOrientation.Down);
        }
    }
}
