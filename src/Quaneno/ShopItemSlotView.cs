/*
 * A view for one shop slot. Each method shows, hides or fills one child element, such as the item
 * image, capsule icon, card frame, level bar or title, and the caller decides which ones to use.
 * Only SetLevelProgress keeps state, exposing the last XP values it was given.
 */
using Pellabex.Assets;
using Pellabex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
/// <summary>
/// Holds all slot data so we can grab references to the prefab, item images, text frames and colours
/// </summary>
public class ShopItemSlotView : MonoBehaviour
{
    [SerializeField] private Image cardSlot;
    [SerializeField] private Image itemImage;
    [SerializeField] private Image cardFrameImage;
    [SerializeField] private ImageColoriser capsuleIcon;

    [SerializeField] private TextMeshProUGUI amountText;

    [SerializeField] private Image iapCardImage;
    [SerializeField] private Image classLockImage;

    [SerializeField] private GameObject levelProgressBar;
    [SerializeField] private Slider progressFill;

    [SerializeField] private Image upgradableFill;
    [SerializeField] private Image maxFill;

    [SerializeField] private TextMeshProUGUI currentLevelProgressText;
    [SerializeField] private TextMeshProUGUI title;

    /// <summary>
    /// Set only by SetLevelProgress; SetLevelProgressMax leaves them unchanged.
    /// </summary>
    public int CurrentLevelXP { get; private set; }
    public int CurrentLevelMaxXP { get; private set; }

    public void HideImage()
    {
        itemImage.gameObject.SetActive(false);
    }

    public void SetImage(Sprite sprite)
    {
        itemImage.gameObject.SetActive(true);
        itemImage.sprite = sprite;
        itemImage.enabled = true;
    }
    
    public void ShowCardFrame(bool enabled) {
        cardFrameImage.gameObject.SetActive(enabled);
    }

    public void HideCapsuleIcon()
    {
        capsuleIcon.gameObject.SetActive(false);
    }

    public void SetCapsuleImage(SMReward smReward)
    {
        capsuleIcon.gameObject.SetActive(true);
            
        // The sprite depends on the fighter's current rank as well as the reward, and
        // SetNativeSize resizes the icon to match it.
        capsuleIcon.GetComponent<Image>().sprite = CrateAssetBuilder.GetLargeSprite(smReward, Global.User.Fighter.Rank);
        capsuleIcon.GetComponent<Image>().SetNativeSize();

        // Rewards without a large colour map keep the sprite's own colours.
        if(smReward.ColorMapLarge!=null)
        {
            Texture map = AssetManager.GetUnityAsset<Texture>(smReward.ColorMapLarge.Id);
            capsuleIcon.SetMaps(map, map);

            // Only the first three entries of each array are read, as red, green and blue, so
            // alpha is 1.
            Color c1 = new Color(smReward.ColorPrimary0[0],smReward.ColorPrimary0[1],smReward.ColorPrimary0[2]);
            Color c2 = new Color(smReward.ColorPrimary1[0],smReward.ColorPrimary1[1],smReward.ColorPrimary1[2]);

            // The second colour goes only to the second of the four colour slots; the first fills
            // the other three.
            capsuleIcon.SetColors(c1,c2,c1,c1);
        }
    }

    public void HideLevelProgress()
    {
        levelProgressBar.SetActive(false);
    }

    public void SetLevelProgress(int currentXP, int levelMaxXP)
    {
        CurrentLevelXP = currentXP;
        CurrentLevelMaxXP = levelMaxXP;
        levelProgressBar.SetActive(true);
        currentLevelProgressText.text = currentXP + "/" + levelMaxXP;
        // At or above the maximum, the upgradable fill replaces the progress fill. For example,
        // 30/50 shows 0.6 progress, while 50/50 or 70/50 shows the upgradable fill, and the value
        // is capped at 1.
        upgradableFill.gameObject.SetActive(currentXP >= levelMaxXP);
        progressFill.gameObject.SetActive(currentXP < levelMaxXP);
        progressFill.value = Mathf.Min(1.0f, ((float)currentXP / (float)levelMaxXP));
    }

    /// <summary>
    /// Shows the localised max label and the max fill instead of numbers; the value is set to 1
    /// though the progress fill is hidden.
    /// </summary>
    public void SetLevelProgressMax()
    {
        levelProgressBar.SetActive(true);
        currentLevelProgressText.SetLocale("max_level");
        maxFill.gameObject.SetActive(true);
        progressFill.gameObject.SetActive(false);
        progressFill.value = 1.0f;
    }

    public Image GetImage()
    {
        return itemImage;
    }


    public void SetAmountText(string amountString)
    {
        amountText.text = amountString;
    }

    public void SetAmountTextColour(Color amountColor)
    {
        this.amountText.color = amountColor;
    }

    public void ShowIAPCard()
    {
        iapCardImage.gameObject.SetActive(true);
    }

    public void HideIAPCard()
    {
        iapCardImage.gameObject.SetActive(false);
    }

    public void ShowCardSlot(float[] rarityColorValues)
    {
        // Reads the first three values as red, green and blue, so the array needs at least three
        // entries.
        cardSlot.color = new Color(rarityColorValues[0], rarityColorValues[1], rarityColorValues[2]);
        cardSlot.gameObject.SetActive(true);
    }

    public void HideCardSlot()
    {
        cardSlot.gameObject.SetActive(false);
    }

    public void HideClassLockImage()
    {
        classLockImage.gameObject.SetActive(false);
    }

    public void ShowClassLockImage(SMFighterClass fighterClass)
    {
        // Uses the class's locked icon and sizes the image to it.
        Sprite classIcon = AssetManager.GetUnityAsset<Sprite>(fighterClass.TacticLockedIcon.Id);
        classLockImage.sprite = classIcon;
        classLockImage.SetNativeSize();
        classLockImage.gameObject.SetActive(true);
    }

    public void SetSlotTitle(string titleText)
    {
        title.gameObject.SetActive(true);
        title.text = titleText;
    }
}
}
