/*
 * Sizes an info box, places it next to a source RectTransform with the caret that points back at
 * the source, and sets its text through SetLocale. Init must run first, and it sets the box size
 * before positioning because DeterminePosition reads that size to work out the offset. Clicking
 * the popup destroys it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InfoTextPopup : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI infoText;
    [SerializeField] private RectTransform infoBox;
    
    [SerializeField] private RectTransform upCarat;
    [SerializeField] private RectTransform downCarat;
    [SerializeField] private RectTransform rightCarat;
    [SerializeField] private RectTransform leftCarat;

    private const float LARGE_WIDTH = 430f;
    private const float SMALL_WIDTH = 370f;
    private const float LARGE_HEIGHT = 180f;
    private const float SMALL_HEIGHT = 130;
    private const float MAX_PADDING = 50f;
    /// <summary>
    /// Extra gap between caret and source: 50 for the large popup, 0 for the small one.
    /// </summary>
    private float padding;
    private bool useSmallPopup;
    
    public void Init(string infoTextLocale, RectTransform source, PopupOrientation orientation, 
        bool useSmallPopup)
    {
        this.useSmallPopup = useSmallPopup;
        padding = useSmallPopup ? 0f : MAX_PADDING;

        infoBox.sizeDelta = new Vector2(useSmallPopup ? SMALL_WIDTH : LARGE_WIDTH, useSmallPopup ? SMALL_HEIGHT : LARGE_HEIGHT);
        
        DetermineCarat(orientation);
        DeterminePosition(source, orientation);
        infoText.SetLocale(infoTextLocale);
    }

    /// <summary>
    /// Shows the caret on the side of the box that faces the source and hides the other three; for
    /// example, Down places the box below the source, so the up caret is shown.
    /// </summary>
    private void DetermineCarat(PopupOrientation popupOrientation)
    {
        upCarat.gameObject.SetActive(popupOrientation == PopupOrientation.Down);
        downCarat.gameObject.SetActive(popupOrientation == PopupOrientation.Up);
        leftCarat.gameObject.SetActive(popupOrientation == PopupOrientation.Right);
        rightCarat.gameObject.SetActive(popupOrientation == PopupOrientation.Left);
    }

    /// <summary>
    /// Moves the box onto the source's world position, then shifts its anchored position away by
    /// half the box size plus caret size plus padding. The caret size comes from upCarat in all
    /// four branches. Example: a large popup, Up, with a caret 20 units tall rises by 90 + 20 + 50
    /// = 160.
    /// </summary>
    private void DeterminePosition(RectTransform source, PopupOrientation orientation)
    {
        infoBox.position = source.position;
        
        if (orientation == PopupOrientation.Up)
        {
            infoBox.anchoredPosition = new Vector2(infoBox.anchoredPosition.x, infoBox.anchoredPosition.y + infoBox.rect.height / 2 + upCarat.rect.height + padding);
        } else if (orientation == PopupOrientation.Down)
        {
            infoBox.anchoredPosition = new Vector2(infoBox.anchoredPosition.x, infoBox.anchoredPosition.y - infoBox.rect.height / 2 - upCarat.rect.height - padding);
        }
        else if (orientation == PopupOrientation.Left)
        {
            infoBox.anchoredPosition = new Vector2(infoBox.anchoredPosition.x - infoBox.rect.width / 2 - upCarat.rect.width - padding, infoBox.anchoredPosition.y);
        }
        else
        {
            // Any orientation other than Up, Down or Left, Right included, shifts the box to the
            // right.
            infoBox.anchoredPosition = new Vector2(infoBox.anchoredPosition.x + infoBox.rect.width / 2 + upCarat.rect.width + padding, infoBox.anchoredPosition.y);
        }
    }

    public void OnClick()
    {
        Destroy(gameObject);
    }
}
