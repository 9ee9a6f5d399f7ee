/*
 * Gives a UI element a press feel by scaling it: pointer down tweens it to shrinkAnimScale, and
 * pointer up tweens it back to scale 1 with a bounce. Each transition first destroys the chain
 * held in sizeTweenChain, so only one size tween runs at a time, and a finished chain clears
 * itself through the same ClearTween. Subclasses hook in by overriding Init and passing a Button
 * to SetGumButton, which makes presses depend on that button being interactable and on GumEnabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


//Class definition
public class GumPressable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

    // Pressable Variables
    private RectTransform pressableTransform;
    private Vector3 startScale;
    private GoTweenChain sizeTweenChain;
    private Button gumButton;
    //Tween Configuration
    [SerializeField] [Range(0.01f, 0.2f)] private float shrinkAnimDuration = 0.1f;
    [SerializeField] [Range(0.8f, 1.2f)] private float shrinkAnimScale = 0.9f;
    [SerializeField] [Range(0.01f, 0.6f)] private float returnAnimDuration = 0.3f;
    /// <summary>
    /// Set true in Init, so it is false until Start runs, and ShrinkSize and ReturnSize do nothing
    /// before then.
    /// </summary>
    public bool GumEnabled { get; set; }

    // Initialisation Methods
    private void Start() {
        Init();
    }

    protected virtual void Init() {
        pressableTransform = gameObject.GetComponent<RectTransform>();
        startScale = pressableTransform.localScale;
        GumEnabled = true;
    }

    protected void SetGumButton(Button button) {
        gumButton = button;
    }

    // IPointerDown Interface handlers
    // Interfaces require 'public' access modifier
    public void OnPointerDown(PointerEventData eventData) {
        // Passes when no Button was registered, or when the registered one is interactable and
        // GumEnabled is set.
        if ((gumButton != null && gumButton.IsInteractable() && GumEnabled) || gumButton == null) {
            ClearTween();
            ShrinkSize();
        }
    }

    public void OnPointerUp(PointerEventData eventData) {
        if ((gumButton != null && gumButton.IsInteractable() && GumEnabled) || gumButton == null) {
            ClearTween();
            ReturnSize();
        }
    }

    // Pressable Transition Handlers

    // Scale
    public void ShrinkSize() {
        if (pressableTransform != null && GumEnabled) {
            GoTweenConfig sizeTweenConfig = new GoTweenConfig();
            sizeTweenConfig.easeType = GoEaseType.Linear;
            sizeTweenConfig.scale(shrinkAnimScale);
            // Init the new Tween Chain
            sizeTweenChain = new GoTweenChain();
            sizeTweenChain.append(Go.to(pressableTransform, shrinkAnimDuration, sizeTweenConfig));
            // ClearTween's optional tween parameter lets it serve as the completion handler that
            // drops the finished chain.
            sizeTweenChain.setOnCompleteHandler(ClearTween);
            sizeTweenChain.play();
        }
        else {
            ClearTween();
        }
    }

    public void ReturnSize() {
        if (pressableTransform != null && GumEnabled) {
            GoTweenConfig sizeTweenConfig = new GoTweenConfig();
            sizeTweenConfig.easeType = GoEaseType.BounceInOut;
            // Returns to scale 1, not to the startScale captured in Init.
            sizeTweenConfig.scale(1);
            // Init the new Tween Chain
            sizeTweenChain = new GoTweenChain();
            sizeTweenChain.append(Go.to(pressableTransform, returnAnimDuration, sizeTweenConfig));
            sizeTweenChain.setOnCompleteHandler(ClearTween);
            sizeTweenChain.play();
        }
        else {
            ClearTween();
        }
    }

    // Button Tween Control Methods
    protected virtual void ClearTween(AbstractGoTween tween = null) {
        if (sizeTweenChain != null) {
            sizeTweenChain.destroy();
            sizeTweenChain = null;
        }
    }

    /// <summary>
    /// Snaps back to the scale captured in Init, so a disable in the middle of a press does not
    /// leave the element shrunk.
    /// </summary>
    protected virtual void ResetScale() {
        if (pressableTransform != null) {
            pressableTransform.localScale = startScale;
        }
    }

    private void OnDisable() {
        ClearTween();
        ResetScale();
    }

    private void OnDestroy() {
        ClearTween();
        ResetScale();
    }
}
