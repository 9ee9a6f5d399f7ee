/*
 * Plays a reward fly-in animation: a burst of currency icons spreads out from a start point and
 * flies one by one to a target point, while a linked text label counts up from the old amount to
 * the new one. Init places the object, works out the amounts and the item count, builds one
 * GoTweenFlow from the glow, disperse, move and count-up tweens, and plays it. The helper steps
 * must run in that order, because later ones read icon, currencyItems and NumCurrencyToAdd, which
 * earlier ones set. A disable overlay blocks input while the animation plays. When the flow
 * completes, it may raise FighterLevelUp for XP, plays the closing sound, and destroys itself
 * along with its cloned icons.
 */
using System;
using System.Globalization;
using Pellabex;
using Pellabex.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class CurrencyAddAnim : MonoBehaviour
    {
        /// <summary>
        /// Raised at most once, from the completion handler, when an XP gain reaches the level
        /// threshold. The XP values it passes are relative to the fighter's current level minimum,
        /// not totals.
        /// </summary>
        public delegate void FighterLevelUpEventHandler(int prevXp, int newXp, int prevLevel, int nextLevel);
        public event FighterLevelUpEventHandler FighterLevelUp;
        
        [SerializeField]
        private Image goldIcon;
        [SerializeField]
        private Image gemIcon;
        [SerializeField]
        private Image xpIcon;
        [SerializeField]
        private Image whiteGoldIcon;
        [SerializeField]
        private Image whiteGemIcon;
        [SerializeField]
        private Image whiteXPIcon;
        [SerializeField]
        private Image whiteGlow;
        [SerializeField]
        private TextMeshProUGUI incText;
        
        private Image icon;
        private string currencyType;
        private Slider slider;

        /// <summary>
        /// Bounds on how many flying icons are spawned, whatever the actual gain is.
        /// </summary>
        private const int MAX_CURRENCY_ADD = 10;
        private const int MIN_CURRENCY_ADD = 1;
        private const float MIN_RADIUS = 30f;
        private const float MAX_RADIUS = 90f;
        private const float DISPERSE_TWEEN_DURATION = 0.5f;
        private const float MOVE_TWEEN_DURATION = 0.5f;
        private const float DISPERSE_DELAY = 0.06f;
        private const float MOVE_START_DELAY = 0.3f;
        private const float ITERATION_DELAY = 0.04f;
        
        private Transform[] currencyItems;
        private GoTweenFlow currencyAddAnim;
        private Image endIcon;
        /// <summary>
        /// Set in SetCurrencyIcons. For gold and gems, SetUpEndIcon later replaces it with a clone
        /// placed at the target, so each arrival flash then plays on that clone.
        /// </summary>
        private Image flashIcon;
        private GoTweenFlow countUpTweenFlow;
        private TextMeshProUGUI numberTarget;
        private int oldQuantity;
        private int newQuantity;

        public const string SOFT_TYPE = "gold";
        public const string HARD_TYPE = "gems";
        public const string XP_TYPE = "xp";
        
        /// <summary>
        /// Colours for the "+gain" label, picked per currency type in Init.
        /// </summary>
        private Color xpTextColor = new Color(0.0f, 0.95f, 1f);
        private Color goldTextColor = new Color(1f, 0.95f, 0.67f);
        private Color gemsTextColor = new Color(1f, 0.75f, 1f);
        
        public int NumCurrencyToAdd { get; private set; }
        
        public Vector3 TargetPosition { get; private set; }

        /// <summary>
        /// Animated by name through intProp in GetCountUpTween, so renaming this property stops the
        /// count-up. The label shows its value on each tween update.
        /// </summary>
        public int DynamicNumber{ get; set; }
        
        public void Init(Transform parent, int oldQuantity, int newQuantity, Vector3 startPos, Vector3 targetPos, string currencyType, TextMeshProUGUI numberTarget, Slider slider = null)
        {
            // Blocks input for the whole animation. Only Destroy hides it again, so the flow must
            // reach completion for the overlay to go away.
            ViewUtils.Instance.ShowDisableOverlay();
            
            transform.position = startPos;
            transform.SetParent(parent);
            // Keeps the world x and y of startPos but flattens local z to 0 after reparenting.
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
            transform.localScale = Vector3.one;

            // XP is shown as progress within the current level, so both ends are shifted by the
            // level minimum. For example, with a minimum of 1000, an old value of 1200 and a new
            // value of 1450 become 200 and 450.
            this.oldQuantity = currencyType == XP_TYPE ? oldQuantity - Global.User.Fighter.MinLevelXp() : oldQuantity;
            this.newQuantity = currencyType == XP_TYPE ? newQuantity - Global.User.Fighter.MinLevelXp() : newQuantity;
            
            this.currencyType = currencyType;
            this.numberTarget = numberTarget;
            this.slider = slider;
            
            whiteGlow.transform.localPosition = Vector3.zero;
            whiteGlow.transform.localScale = Vector3.zero;
            // The item count is the gain clamped to 1..10. A gain of 4 gives 4 icons, 250 gives
            // 10, and zero or a loss still gives 1. The XP shift cancels out in this difference.
            int tempIter = newQuantity - oldQuantity;
            if (tempIter > MAX_CURRENCY_ADD)
            {
                tempIter = MAX_CURRENCY_ADD;
            }

            if (tempIter < MIN_CURRENCY_ADD)
            {
                tempIter = MIN_CURRENCY_ADD;
            }
            NumCurrencyToAdd = tempIter;

            TargetPosition = targetPos;
            
            // Must come before BuildCurrencyTweenFlow, which clones icon for every flying item.
            SetCurrencyIcons();
            BuildCurrencyTweenFlow();
            // Formats the gain with the current culture's grouping, for example +1,250, unlike the
            // invariant format the counter uses.
            incText.text = "+" + (this.newQuantity - this.oldQuantity).ToString("N0");
            // Moving the label's parent to last sibling draws it above the other children of that
            // parent.
            incText.transform.parent.SetAsLastSibling();
            incText.gameObject.SetActive(true);
            incText.transform.localPosition = Vector3.zero;
            if (currencyType == XP_TYPE)
            {
                incText.color = xpTextColor;
                AudioManager.TriggerAudioEvent("SFX_XP_Increase", string.Empty);
            }
            else
            {
                if (currencyType == SOFT_TYPE)
                {
                    incText.color = goldTextColor;
                    AudioManager.TriggerAudioEvent("SFX_Reward_Coins_Loop", string.Empty);
                }
                else if (currencyType == HARD_TYPE)
                {
                    incText.color = gemsTextColor;
                    AudioManager.TriggerAudioEvent("SFX_Reward_Gems_Loop", string.Empty);
                }
                // Only gold and gems get a standing icon and a cloned flash at the target. XP
                // flashes the serialized white XP icon where it is.
                SetUpEndIcon();
            }
            currencyAddAnim.play();
        }

        private void SetCurrencyIcons()
        {
            switch (currencyType)
            {
                case SOFT_TYPE:
                    icon = goldIcon;
                    flashIcon = whiteGoldIcon;
                    break;
                case HARD_TYPE:
                    icon = gemIcon;
                    flashIcon = whiteGemIcon;
                    break;
                default:
                    icon = xpIcon;
                    flashIcon = whiteXPIcon;
                    break;
            }
            icon.SetNativeSize();
        }

        private void BuildCurrencyTweenFlow()
        {
            currencyAddAnim = new GoTweenFlow();
            // The glow grows from the zero scale set in Init to full size over the first half
            // second of the flow.
            currencyAddAnim.insert(0f, whiteGlow.transform.scaleTo(.5f, 1f));
            CreateCurrencyItems();
            CreateDisperseTweens();
            CreateMovementTweens();
            currencyAddAnim.setOnCompleteHandler(OnCurrencyAnimComplete);
        }

        private void CreateCurrencyItems()
        {
            currencyItems = new Transform[NumCurrencyToAdd];
            for (int i = 0; i < NumCurrencyToAdd; i++)
            {
                currencyItems[i] = CreateCurrencyItem();
            }
        }

        private void CreateDisperseTweens()
        {
            var angle = 0;
            for (var i = 0; i < NumCurrencyToAdd; i++)
            {
                // Each item gets its own random direction and a random distance of 30 to 90 units.
                // The target is in local space around this object.
                var random = UnityEngine.Random.Range(0, 360);
                var angle2 = random * Mathf.Deg2Rad;
                var radius2 = UnityEngine.Random.Range(MIN_RADIUS, MAX_RADIUS);
                var x = Mathf.Cos(angle2) * radius2;
                var y = Mathf.Sin(angle2) * radius2;
                Vector3 disperseTarget = new Vector3(x, y, 0);
                GoTween disperseTween = CreateCurrencyDisperseTween(currencyItems[i], disperseTarget);
                // Launches are staggered 0.06 s apart, starting at 0.06 s for the first item.
                currencyAddAnim.insert(DISPERSE_DELAY * (i + 1), disperseTween);
                angle += 360 / NumCurrencyToAdd;
            }
        }

        private void CreateMovementTweens()
        {
            // Movement starts 0.3 s after the last launch slot. For 4 items that is 0.06*4+0.3 =
            // 0.54 s, with moves inserted at 0.58, 0.62, 0.66 and 0.70 s.
            float intervalDelay = DISPERSE_DELAY * NumCurrencyToAdd + MOVE_START_DELAY;
            // Half a second after movement begins, as the first items land, the glow shrinks over
            // 0.04 s per item and the counter starts. For 4 items both begin at 1.04 s, and the
            // shrink takes 0.16 s.
            currencyAddAnim.insert(intervalDelay + 0.5f, whiteGlow.transform.scaleTo(ITERATION_DELAY * NumCurrencyToAdd, 0f));
            currencyAddAnim.insert(intervalDelay + 0.5f, GetCountUpTween());
            for (int i = 0; i < NumCurrencyToAdd; i++)
            {
                float iterationDelay = intervalDelay + ITERATION_DELAY * (i + 1);
                currencyAddAnim.insert(iterationDelay, CreateCurrencyMoveTween(currencyItems[i]));
            }
        }

        private GoTweenFlow GetCountUpTween()
        {
            // Resets the counter to the starting amount so the first update shows the old value
            // rather than one left from earlier.
            DynamicNumber = oldQuantity;
            countUpTweenFlow = new GoTweenFlow();
            GoTweenConfig baseTween = new GoTweenConfig();
            baseTween.onUpdate(OnNumberTweenUpdate);
            // Drives DynamicNumber from oldQuantity to newQuantity over 0.5 s, using the
            // level-relative values for XP.
            baseTween.intProp("DynamicNumber", newQuantity);
            
            GoTweenConfig scaleTween = new GoTweenConfig();
            scaleTween.onUpdate(OnNumberTweenUpdate);
            // The label pulses to 1.1 scale and back, one ping-pong iteration per item. Each
            // iteration lasts 0.5/N s, so the pulses fill the same half second as the count; for 4
            // items each lasts 0.125 s.
            scaleTween.loopType = GoLoopType.PingPong;
            scaleTween.easeType = GoEaseType.QuintOut;
            scaleTween.scale(1.1f);
            scaleTween.setIterations(NumCurrencyToAdd);
            GoTween t = Go.to(this, 0.5f, baseTween);
            GoTween s = Go.to(numberTarget.transform, 0.5f / NumCurrencyToAdd, scaleTween);
            countUpTweenFlow.autoRemoveOnComplete = true;
            // When both tweens finish, OnCountUpTweenComplete writes the final value once more.
            countUpTweenFlow.setOnCompleteHandler(OnCountUpTweenComplete);
            
            countUpTweenFlow.insert(0, t);
            countUpTweenFlow.insert(0, s);

            return countUpTweenFlow;
        }

        private void OnCountUpTweenComplete(AbstractGoTween obj)
        {
            // The flow is destroyed first, and then the text is written from the current
            // DynamicNumber one final time.
            ClearTextTween();
            SetAmountText();
        }

        private void ClearTextTween()
        {
            if (countUpTweenFlow != null)
            {
                countUpTweenFlow.destroy();
                countUpTweenFlow = null;
            }
        }
        
        private void OnNumberTweenUpdate(AbstractGoTween obj)
        {
            SetAmountText();
        }

        private void SetAmountText()
        { 
            // For XP below max level, the label reads value/threshold and the slider shows the
            // fraction; 250 of 1000 gives "250/1000" and 0.25. The slider is left alone once the
            // value reaches the threshold, and at max level only the number is shown.
            if (currencyType == XP_TYPE && !Global.User.Fighter.IsMaxLevel())
            {
                var maxLevelXp = Global.User.Fighter.MaxLevelXp();
                numberTarget.text = $"{DynamicNumber.ToString("N0", CultureInfo.InvariantCulture)}/{maxLevelXp}";
                if (DynamicNumber < maxLevelXp && slider != null)
                {
                    slider.value = (float) DynamicNumber / (float) maxLevelXp;
                }
            }
            else
            {
                numberTarget.text = DynamicNumber.ToString("N0", CultureInfo.InvariantCulture);   
            }
        }
        
        private Transform CreateCurrencyItem()
        {
            // Each item is a clone of the chosen icon, parented to this object so it is destroyed
            // with it. It starts at the centre at 80% scale.
            var currencyIcon = Instantiate(icon).transform;
            currencyIcon.SetParent(transform);
            currencyIcon.localScale = new Vector3(.8f, .8f, 1);
            currencyIcon.localPosition = Vector3.zero;
            currencyIcon.gameObject.SetActive(true);
            return currencyIcon;
        }

        private GoTween CreateCurrencyDisperseTween(Transform currencyTransform, Vector3 dispersePosition)
        {
            // Uses local position, so disperse targets are offsets around this object.
            // autoRemoveOnComplete is turned off so the tween is kept after it finishes.
            GoTween disperseTween = currencyTransform.localPositionTo(DISPERSE_TWEEN_DURATION, dispersePosition);
            disperseTween.easeType = GoEaseType.ExpoOut;
            disperseTween.autoRemoveOnComplete = false;
            return disperseTween;
        }

        private GoTween CreateCurrencyMoveTween(Transform currencyTransform)
        {
            // Unlike dispersal, the move goes to TargetPosition in world space, easing in so the
            // item speeds up toward the target.
            GoTween moveTween = currencyTransform.positionTo(MOVE_TWEEN_DURATION, TargetPosition);
            moveTween.easeType = GoEaseType.ExpoIn;
            moveTween.setOnCompleteHandler(OnCurrencyIterationComplete);
            
            return moveTween;
        }

        private void TriggerFlashTween()
        {
            // Snaps the flash to transparent, then fades it fully in over 0.1 s, restarting the
            // flash on every arrival.
            flashIcon.CrossFadeAlpha(0f, 0f, false);
            flashIcon.CrossFadeAlpha(1f, 0.1f, false);
        }

        private void OnCurrencyIterationComplete(AbstractGoTween tween)
        {
            // The tween's target is the item transform made in CreateCurrencyItem, so the item
            // vanishes on arrival and its tween is released.
            Destroy(((Transform)((GoTween)tween).target).gameObject);
            tween.destroy();
            TriggerFlashTween();
        }

        private void SetUpEndIcon()
        {
            // Both clones are parented here and placed at TargetPosition. The flash starts
            // invisible until the first item lands and triggers it.
            endIcon = Instantiate(icon);
            endIcon.transform.SetParent(transform);
            endIcon.transform.position = TargetPosition;
            endIcon.transform.localScale = new Vector3(.8f, .8f, 1);
            endIcon.gameObject.SetActive(true);
            
            flashIcon = Instantiate(flashIcon);
            flashIcon.transform.SetParent(transform);
            flashIcon.transform.position = TargetPosition;
            flashIcon.transform.localScale = new Vector3(.8f, .8f, 1);
            
            flashIcon.CrossFadeAlpha(0f, 0f, false);
            flashIcon.gameObject.SetActive(true);
        }
        
        private void OnCurrencyAnimComplete(AbstractGoTween tween)
        {
            // Level-up is checked only for XP below max level, and before the closing sound and
            // teardown.
            if (currencyType == XP_TYPE && !Global.User.Fighter.IsMaxLevel())
            {
                CheckForFighterLevelUp();
            }

            if (currencyType == XP_TYPE)
            {
                AudioManager.TriggerAudioEvent("SFX_XP_Complete", string.Empty);
            }
            else
            {
                if (currencyType == SOFT_TYPE)
                {
                    AudioManager.TriggerAudioEvent("SFX_Reward_Coins_Loop_End", string.Empty);
                }
                else if (currencyType == HARD_TYPE)
                {
                    AudioManager.TriggerAudioEvent("SFX_Reward_Gems_Loop_End", string.Empty);
                }
                SetUpEndIcon();
            }
            Destroy();
        }

        private void CheckForFighterLevelUp()
        {
            var maxLevelXp = Global.User.Fighter.MaxLevelXp();
            // Compares the level-relative newQuantity from Init against MaxLevelXp. The event
            // always reports a single step, from the current level to the current level + 1.
            if (newQuantity >= maxLevelXp)
            {
                if (FighterLevelUp != null)
                {
                    FighterLevelUp.Invoke(
                        oldQuantity,
                        newQuantity,
                        Global.User.Fighter.Level,
                        Global.User.Fighter.Level + 1);
                }
            }
        }
        
        /// <summary>
        /// Releases the input block from Init, then destroys the end and flash objects and this
        /// object. The flying items are children, so they go with it.
        /// </summary>
        private void Destroy()
        {
            ViewUtils.Instance.HideDisableOverlay();
            if (endIcon != null)
            {
                Destroy(endIcon.gameObject);
            }

            if (flashIcon != null)
            {
                Destroy(flashIcon.gameObject);
            }
            
            Destroy(gameObject);
        }
    }
}
