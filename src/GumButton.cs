using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This behaviour keeps UI buttons pixel perfect and tweens them when pressed.
/// Attach it to all buttons that you want to tween in and out.
/// </summary>

[RequireComponent(typeof(Button))]
[DisallowMultipleComponent]

// Class definition
public class GumButton : GumPressable {

    // Button Component Variables
    private Button button;
    private RectTransform buttonTransform;
    private Image buttonImage;
    private RectTransform textTransform;

    //Pixel Perfect Correction Variables
    [SerializeField] private bool overridePixelPerfect = false;
    private GoTweenChain sizeTweenChain;

    private enum ButtonOffset {
        left = 5,
        top = -1,
        right = -5,
        bottom = 5
    };

    // Initialisation Methods
    private void Start() {
        Init();
    }

    /// <summary>
    /// Calls the base first so the press scale is captured before any resizing, then registers the
    /// Button so presses only animate while it is interactable.
    /// </summary>
    protected override void Init() {
        base.Init();
        button = gameObject.GetComponent<Button>();
        buttonTransform = gameObject.GetComponent<RectTransform>();
        buttonImage = button.image;

        SetUpButtonTransitions();
        SetGumButton(button);

        // Set the button to be pixel perfect
        if (!overridePixelPerfect) MakePixelPerfect();
    }

    private void SetUpButtonTransitions() {
        // Sets up the button transition to always Color Tint
        // Prevents Unity Inspector from accidentally overriding the config
        button.transition = Selectable.Transition.ColorTint;
        // ColorBlock is a struct, so the copy is edited and assigned back; editing button.colors
        // in place would change nothing.
        ColorBlock colors = button.colors;
        // All tints are white so the Button's own colour transition never alters the sprite, while
        // disabled buttons drop to half opacity.
        colors.highlightedColor = Color.white;
        colors.normalColor = Color.white;
        colors.pressedColor = Color.white;
        colors.disabledColor = new Color(1f,1f,1f,0.5f);
        button.colors = colors;
    }

    public void MakePixelPerfect() {
        if (buttonImage != null) {
            ConfigureButtonDimensions();
        }
    }

    // Automatically make the button's text pixel perfect.

    private void ConfigureTextDimensions() {
        CheckAndSetTextBorderLocations();
        CheckAndSetTextOverflowWrapping();
    }

    // Automatically make the button image size pixel perfect.

    private void ConfigureButtonDimensions() {

        // Check and correct the dimensions of the button.
        CheckAndSetMinimumDimensions();
        // Minimum size runs first so the even rounding applies to the enlarged size, e.g. a 30 px
        // high button on a 37 px sprite becomes 37, then 38.
        CheckAndSetEvenPixelDimensions();
        CheckAndSetPixelTransform();

    }

    private void CheckAndSetMinimumDimensions() {

        // Grab the sprite dimensions
        Rect spriteSize = buttonImage.sprite.textureRect;

        // If the button's height is below that of the image, resize it to fit.
        if (buttonTransform.rect.height < spriteSize.height) {
            buttonTransform.sizeDelta = new Vector2(buttonTransform.rect.width, spriteSize.height);
        }

        // If the button's width is below that of the image, resize it to fit.
        if (buttonTransform.rect.width < spriteSize.width) {
            // The width check reads the height already corrected above.
            buttonTransform.sizeDelta = new Vector2(spriteSize.width, buttonTransform.rect.height);
        }
    }

    private void CheckAndSetEvenPixelDimensions() {

        // If the button's height is not a multiple of 2, resize it to the next multiple of 2 up.
        if (buttonTransform.rect.height % 2 != 0) {
            // Rounds up to the next even size, fractional sizes included: 37 gives ceil(18.5) × 2
            // = 38, and 37.4 also gives 38.
            int newHeight = Mathf.CeilToInt(buttonTransform.rect.height / 2) * 2;
            buttonTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
        }

        // If the button's width is not a multiple of 2, resize it to the next multiple of 2 up.  
        if (buttonTransform.rect.width % 2 != 0) {
            int newWidth = Mathf.CeilToInt(buttonTransform.rect.width / 2) * 2;
            buttonTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
        }
    }

    private void CheckAndSetPixelTransform() {
        // FloorToInt rounds toward negative infinity, so 3.7 becomes 3 and -3.2 becomes -4.
        // Assigning a Vector2 sets z to 0.
        int posX = Mathf.FloorToInt(buttonTransform.localPosition.x);
        int posY = Mathf.FloorToInt(buttonTransform.localPosition.y);

        // Make sure the button transform has integer pixel position.
        buttonTransform.localPosition = new Vector2(posX, posY);

    }

    private void CheckAndSetTextBorderLocations() {
    }

    private void CheckAndSetTextOverflowWrapping() {
    }

    /// <summary>
    /// Unity calls only this class's OnDisable, not the base's private one, so the base cleanup is
    /// repeated here.
    /// </summary>
    private void OnDisable() {
        ClearTween();
        base.ResetScale();
    }

    private void OnDestroy() {
        ClearTween();
        base.ResetScale();
    }
}
