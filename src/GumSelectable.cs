/*
 * Extends the pressable button with a one-shot flash on release. Each press discards any existing
 * overlay and builds a fresh child image with a new additive material, and each release plays an
 * alpha flash on it and then destroys it. The overlay copies the source image's sprite, type and
 * color, and on every flash update it also copies the source's current scale so it follows the
 * shrink and return tweens. Disable or destroy removes the overlay, stops the flash and press
 * tweens, and restores the start scale.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Image))]
public class GumSelectable : GumButton, IPointerDownHandler, IPointerUpHandler {

    // Setup reference image
    private Image templateImage;

    // Flash Configuration
    [SerializeField] private float flashUp = 0.2f;
    [SerializeField] private float flashDown = 0.7f;
    [SerializeField] private float maxAlpha = 0.4f;
    public float alphaTarget {get; set;}

    //Highlight & Hover Effect Variables
    private GoTweenChain highlightChain;
    private Image highlightImage;
    private Material highlightMaterial;
    private Shader buttonShader;

    // Initialisation Methods
    private new void Start() {
        Init();
    }

    protected override void Init() {
        base.Init();

        buttonShader = Shader.Find("Pellabex/UI/Additive");
        templateImage = gameObject.GetComponent<Image>();
        CreateHighlightImage();
    }

    /// <summary>
    /// Builds another overlay without destroying the current one; OnPointerDown destroys the old
    /// one first.
    /// </summary>
    public void ResetHighlight() {
        // Create a fresh highlight image
        CreateHighlightImage();
    }

    private void CreateHighlightImage() {
        GameObject gameObject = new GameObject();
        highlightImage = gameObject.AddComponent<Image>();

        RectTransform transform = gameObject.GetComponent<RectTransform>();
        RectTransform parentTransform = templateImage.gameObject.GetComponent<RectTransform>();

        transform.SetParent(parentTransform, false);
        transform.localScale = parentTransform.localScale;
        transform.sizeDelta = parentTransform.rect.size;
        highlightImage.sprite = templateImage.sprite;
        highlightImage.type = templateImage.type;
        highlightImage.color = templateImage.color;
        highlightMaterial = new Material(buttonShader);
        highlightMaterial.SetFloat("_Alpha", 0f);
        highlightImage.material = highlightMaterial;
    }

    // IPointerDown Interface handlers
    // Interfaces require 'public' access modifier
    public new void OnPointerDown(PointerEventData eventData) {
        base.OnPointerDown(eventData);
        DestroyHighlight();
        ClearHighlightTween();
        ResetHighlight();
    }

    public new void OnPointerUp(PointerEventData eventData) {
        base.OnPointerUp(eventData);
        ShowHighlightTween();
    }

    // Highlight & Hover Transition Effects
    private void ShowHighlightTween() {

        // Setup the highlight chain
        highlightChain = new GoTweenChain();

        GoTweenConfig upConfig = new GoTweenConfig();
        upConfig.floatProp("alphaTarget", maxAlpha);
        upConfig.setEaseType(GoEaseType.Linear);

        GoTweenConfig downConfig = new GoTweenConfig();
        downConfig.floatProp("alphaTarget", 0f);
        downConfig.setEaseType(GoEaseType.Linear);

        // Linear rise to maxAlpha over flashUp, then a fall to 0 over flashDown: 0.9 s in total
        // with the defaults.
        highlightChain.append(Go.to(this, flashUp, upConfig));
        highlightChain.append(Go.to(this, flashDown, downConfig));
        highlightChain.setOnUpdateHandler(OnHighlightUpdate);
        highlightChain.setOnCompleteHandler(OnHighlightComplete);
        highlightChain.play();
    }

    private void OnHighlightUpdate(AbstractGoTween tween) {
        highlightMaterial.SetFloat("_Alpha", alphaTarget);
        highlightImage.rectTransform.localScale = templateImage.gameObject.GetComponent<RectTransform>().localScale;
    }

    private void OnHighlightComplete(AbstractGoTween tween) {
        // The overlay and its material exist for a single flash; the next press creates new ones.
        DestroyHighlight();
        tween.destroy();
    }

    private void DestroyHighlight() {
        if (highlightImage != null) {
            Destroy(highlightImage.gameObject);
            highlightImage = null;
        }

        // The material was created with new Material, so it is destroyed explicitly along with the
        // overlay object.
        if (highlightMaterial != null) {
            Destroy(highlightMaterial);
            highlightMaterial = null;
        }
    }

    // Highlight Transition Control Methods
    protected virtual void ClearHighlightTween(AbstractGoTween tween = null) {
        if (highlightChain != null) {
            highlightChain.destroy();
            highlightChain = null;
        }
    }

    private new void OnDisable() {
        DestroyHighlight();
        ClearHighlightTween();
        base.ClearTween();
        ResetScale();
    }

    private new void OnDestroy() {
        DestroyHighlight();
        ClearHighlightTween();
        base.ClearTween();
        ResetScale();
    }
}
