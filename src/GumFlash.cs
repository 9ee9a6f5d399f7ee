/*
 * Adds a flash overlay on top of a UI image. On Awake it builds one child image that copies the
 * source sprite, type and color, and renders it with an additive material whose _Alpha starts at
 * 0. Each Highlight call tweens the alphaTarget property up and back down. Every tween update
 * copies that value into the material, so the overlay brightens and fades while the source image
 * stays unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class GumFlash : MonoBehaviour {
    // Flash configuration
    [SerializeField] private float flashUp = 0.2f;
    [SerializeField] private float flashDown = 0.7f;
    [SerializeField] private float maxAlpha = 0.4f;
    /// <summary>
    /// Tweened by name through floatProp, so it must stay a public property with this exact name;
    /// OnHighlightUpdate copies it into the material.
    /// </summary>
    public float alphaTarget {get; set;}

    //Highlight & Hover Effect Variables
    private GoTweenChain highlightChain;
    private Image highlightImage;
    private Material highlightMaterial;
    private Shader buttonShader;

    // Setup reference image
    private Image templateImage;
    

        // Highlight & Hover Transition Effects
    public void Highlight(System.Action onFlashInComplete) {
        // Zeroes the overlay before the new flash so it starts transparent; the overlay object
        // itself is reused across calls.
        ResetHighlight();

        // Setup the highlight chain
        highlightChain = new GoTweenChain();

        GoTweenConfig upConfig = new GoTweenConfig();
        upConfig.floatProp("alphaTarget", maxAlpha);
        upConfig.setEaseType(GoEaseType.QuadIn);
        upConfig.onComplete(delegate (AbstractGoTween t) {
            if (onFlashInComplete != null) onFlashInComplete();
        });

        GoTweenConfig downConfig = new GoTweenConfig();
        downConfig.floatProp("alphaTarget", 0f);
        downConfig.setEaseType(GoEaseType.QuadOut);

        // The flash rises over flashUp and then falls over flashDown. With the defaults it peaks
        // at 0.4 after 0.2 s and is gone 0.9 s after the call, and the callback fires at the peak.
        highlightChain.append(Go.to(this, flashUp, upConfig));
        highlightChain.append(Go.to(this, flashDown, downConfig));
        highlightChain.setOnUpdateHandler(OnHighlightUpdate);
        highlightChain.setOnCompleteHandler(OnHighlightComplete);
        highlightChain.play();
    }

    private void Init() {
        buttonShader = Shader.Find("Pellabex/UI/Additive");
        templateImage = gameObject.GetComponent<Image>();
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

    private void ResetHighlight() {
        highlightMaterial.SetFloat("_Alpha", 0f);
    }

    private void Awake() {
        Init();
    }

    private void OnHighlightUpdate(AbstractGoTween tween) {
        highlightMaterial.SetFloat("_Alpha", alphaTarget);
    }

    private void OnHighlightComplete(AbstractGoTween tween) {
        tween.destroy();
    }

    /// <summary>
    /// Only the source image is recolored; the overlay keeps the color it copied when it was
    /// created.
    /// </summary>
    public void ChangeImageColor(Color color) {
        templateImage.color = color;
    }
}
