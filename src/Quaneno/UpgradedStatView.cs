/*
 * Shows one stat row (icon, title, value and optional change) and animates the value from its old
 * figure to its new one. Each Init overload, one for whole numbers and one for decimals, first
 * writes the old value, amount minus increment. If the increment is nonzero, Init also builds a
 * GoTweenFlow that moves dynamicInteger or dynamicFloat to the new amount while pulsing the scale
 * of the amount text, and stores that flow in StatCountTweenFlow. The update and completion
 * callbacks rewrite the text from the animated property. SetStatColor tints the value and the
 * change either green or red.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using Pellabex.Assets;
using System.Globalization;

namespace Pellabex.Quaneno
{
    public class UpgradedStatView : MonoBehaviour
    {
        /// <summary>
        /// Target value and change for the integer overload; the float pair below serves the other
        /// overload, and each instance uses whichever pair its Init call filled.
        /// </summary>
        private int amountInt;
        private int incrementInt;

        private float amountFloat;
        private float incrementFloat;

        [SerializeField]
        private Image imageIcon;

        [SerializeField]
        private TextMeshProUGUI spriteSheetIcon;

        [SerializeField]
        private TextMeshProUGUI title;

        [SerializeField]
        private TextMeshProUGUI amountText;

        [SerializeField]
        private TextMeshProUGUI incrementText;

        private Color badEffectColor = new Color(0.8f, 0.5f, 0.5f);
        private Color goodEffectColor = new Color(0.5f, 0.8f, 0.5f);

        /// <summary>
        /// Length of the count-up; the pulse tween divides this time among its iterations.
        /// </summary>
        private const float TWEEN_DURATION = 0.8f;

        public GoTweenFlow StatCountTweenFlow { get; set; }
        /// <summary>
        /// The tween configs name these properties by string in intProp and floatProp, so renaming
        /// them stops the count-up from finding its target.
        /// </summary>
        public int dynamicInteger { get; set; }
        public float dynamicFloat { get; set; }

        /// <summary>
        /// Only the integer overload sets this, so decimal values never get a "%" suffix.
        /// </summary>
        private bool isPercentage;

        public void Init(string iconAssetId, string titleText, int amount, int increment = 0, bool isPercentage = false)
        {
            this.isPercentage = isPercentage;
            SetUpIcon(iconAssetId);
            title.text = titleText;
            // The display starts at the old value: amount 12 with increment 3 shows "9" beside
            // "+3", and the tween then counts up to 12.
            dynamicInteger = amount - increment;
            amountText.text = dynamicInteger.ToString();
            if (isPercentage)
            {
                amountText.text += "%";
            }
            amountInt = amount;
            incrementInt = increment;

            // With a zero increment no tween is built and the increment text keeps its previous
            // content and visibility.
            if (increment != 0)
            {
                // Only positive changes need a "+" because ToString already writes the minus sign:
                // 5 gives "+5" and -2 gives "-2".
                incrementText.text = increment > 0 ? "+" : string.Empty;
                incrementText.text += increment.ToString();
                if (isPercentage)
                {
                    incrementText.text += "%";
                }
                incrementText.gameObject.SetActive(true);
                SetUpIntTextTween();
            }

            // Resets the row to its parent's origin each time it is set up.
            transform.localPosition = Vector3.zero;
        }

        public void Init(string iconAssetId, string titleText, float amount, float increment = 0)
        {
            SetUpIcon(iconAssetId);
            title.text = titleText;
            dynamicFloat = amount - increment;
            amountText.text = dynamicFloat.ToString("N1");
            amountFloat = amount;
            incrementFloat = increment;

            if (increment != 0)
            {
                incrementText.text = increment > 0 ? "+" : string.Empty;
                incrementText.text += increment.ToString("N1");
                incrementText.gameObject.SetActive(true);
                SetUpFloatTextTween();
            }

            transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// A string starting with "&lt;" is treated as a TextMeshPro sprite tag and shown in the
        /// text icon, which hides the image; any other string is loaded as a sprite asset, and null
        /// or empty leaves both icons as they were.
        /// </summary>
        private void SetUpIcon(string iconAssetId)
        {
            if (!string.IsNullOrEmpty(iconAssetId))
            {
                if (iconAssetId.StartsWith("<"))
                {
                    spriteSheetIcon.text = iconAssetId;
                    spriteSheetIcon.gameObject.SetActive(true);
                    imageIcon.gameObject.SetActive(false);
                }
                else
                {
                    imageIcon.sprite = AssetManager.GetUnityAsset<Sprite>(iconAssetId);
                }
            }
            // These size steps run in every case, the text-icon case included, and the
            // LayoutElement sizes of 68 by 65 are what the parent layout uses.
            imageIcon.SetNativeSize();
            imageIcon.GetComponent<LayoutElement>().preferredWidth = 68;
            imageIcon.GetComponent<LayoutElement>().preferredHeight = 65;
        }

        private void SetUpIntTextTween()
        {
            // Only allow a maximum of 10 iterations as if more were allowed - this would cause a long and tedious tween if large values were added between matches
            int totalIterations = Mathf.Min(Mathf.Abs(incrementInt), 10);
            float statCountTweenDuration = TWEEN_DURATION;
            StatCountTweenFlow = new GoTweenFlow();

            // Set up the count up tween.
            GoTweenConfig countUpTweenConfig = new GoTweenConfig();
            countUpTweenConfig.onUpdate(OnIntegerTweenUpdate);
            // Moves dynamicInteger from its current value, amount minus increment, up to
            // amountInt.
            countUpTweenConfig.intProp("dynamicInteger", amountInt);

            GoTweenConfig pulseTweenConfig = new GoTweenConfig();
            pulseTweenConfig.onUpdate(OnIntegerTweenUpdate);
            pulseTweenConfig.loopType = GoLoopType.PingPong;
            pulseTweenConfig.easeType = GoEaseType.QuintOut;
            pulseTweenConfig.scale(1.1f, false);
            pulseTweenConfig.setIterations(totalIterations);

            // Create the actual tweens.
            var statTextValueTween = Go.to(this, statCountTweenDuration, countUpTweenConfig);
            // Each pulse scales the text to 1.1 and back, and its length is the total duration
            // divided by the pulse count, so the pulses finish at about the same time as the
            // count-up.
            var statTextPulseTween = Go.to(amountText.transform, statCountTweenDuration / totalIterations, pulseTweenConfig);

            // Both tweens are inserted at time zero, so they run side by side, and the completion
            // handler writes the final value once they end.
            StatCountTweenFlow.setOnCompleteHandler(OnCountUpTweenComplete);
            StatCountTweenFlow.insert(0, statTextValueTween);
            StatCountTweenFlow.insert(0, statTextPulseTween);
        }

        private void SetUpFloatTextTween()
        {
            // Only allow a maximum of 10 iterations as if more were allowed - this would cause a long and tedious tween if large values were added between matches
            int totalIterations = Mathf.Clamp(Mathf.Abs((int)incrementFloat), 1, 10);
            float statCountTweenDuration = TWEEN_DURATION;
            StatCountTweenFlow = new GoTweenFlow();

            // Set up the count up tween.
            GoTweenConfig countUpTweenConfig = new GoTweenConfig();
            countUpTweenConfig.onUpdate(OnFloatTweenUpdate);
            countUpTweenConfig.floatProp("dynamicFloat", amountFloat);

            GoTweenConfig pulseTweenConfig = new GoTweenConfig();
            pulseTweenConfig.onUpdate(OnFloatTweenUpdate);
            pulseTweenConfig.loopType = GoLoopType.PingPong;
            pulseTweenConfig.easeType = GoEaseType.QuintOut;
            pulseTweenConfig.scale(1.1f, false);
            pulseTweenConfig.setIterations(totalIterations);

            // Create the actual tweens.
            var statTextValueTween = Go.to(this, statCountTweenDuration, countUpTweenConfig);
            var statTextPulseTween = Go.to(amountText.transform, statCountTweenDuration / totalIterations, pulseTweenConfig);

            StatCountTweenFlow.setOnCompleteHandler(OnFloatCountUpTweenComplete);
            StatCountTweenFlow.insert(0, statTextValueTween);
            StatCountTweenFlow.insert(0, statTextPulseTween);
        }

        private void OnFloatCountUpTweenComplete(AbstractGoTween obj)
        {
            SetAmountFloatText();
        }

        private void OnFloatTweenUpdate(AbstractGoTween obj)
        {
            SetAmountFloatText();
        }

        private void OnCountUpTweenComplete(AbstractGoTween obj)
        {
            SetAmountIntText();
        }

        private void OnIntegerTweenUpdate(AbstractGoTween obj)
        {
            SetAmountIntText();
        }

        private void SetAmountIntText()
        {
            // N0 with the invariant culture adds comma group separators, so 12345 is shown as
            // "12,345" whatever the device locale.
            amountText.text = dynamicInteger.ToString("N0", CultureInfo.InvariantCulture);
            if (isPercentage)
            {
                amountText.text += "%";
            }
        }

        private void SetAmountFloatText()
        {
            amountText.text = dynamicFloat.ToString("N1", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The colour is good exactly when increaseIsGood equals statIsPositive: both false gives
        /// the green tint, and one true with one false gives the red tint, applied to both texts
        /// alike.
        /// </summary>
        public void SetStatColor(bool increaseIsGood, bool statIsPositive, bool incIsPositive)
        {
            amountText.color = (increaseIsGood && statIsPositive) || (!increaseIsGood && !statIsPositive) ? goodEffectColor : badEffectColor;
            incrementText.color = (increaseIsGood && statIsPositive) || (!increaseIsGood && !statIsPositive) ? goodEffectColor : badEffectColor;
        }
    }
}
