/*
 * Shows a fighter's level number and XP progress, widens or narrows the progress bar's container,
 * hands out its text, icon and slider to other code, and opens a level info popup on click.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class FighterLevelBar : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI fighterLevelText = null;

        [SerializeField]
        Slider fighterLevelProgress = null;

        [SerializeField]
        TextMeshProUGUI fighterLevelProgressText = null;

        [SerializeField]
        GameObject levelIcon = null;

        const float REDUCED_LEFT = 73f;
        const float NORMAL_LEFT = 37f;

        public void SetFighterLevel(int level)
        {
            fighterLevelText.text = level.ToString();
        }

        public void SetFighterXP(int xp, int nextLevelXp)
        {
            // A nextLevelXp of zero shows the plain XP and a full bar. Otherwise 150 and 300 give
            // "150/300" and a slider value of 0.5.
            fighterLevelProgressText.text = nextLevelXp == 0 ? xp.ToString() : string.Format("{0}/{1}", xp, nextLevelXp);
            fighterLevelProgress.value = nextLevelXp == 0? 1f : (float)xp / (float)nextLevelXp;
        }

        public void SetReducedBar()
        {
            // The left offset is set on the slider's parent, so the whole container moves its left
            // edge. 73 leaves more space on the left than 37, and the bottom offset is kept.
            RectTransform rect = fighterLevelProgress.transform.parent.GetComponent<RectTransform>();
            rect.offsetMin = new Vector2(REDUCED_LEFT, rect.offsetMin.y);
        }

        public void SetNormalBar()
        {
            RectTransform rect = fighterLevelProgress.transform.parent.GetComponent<RectTransform>();
            rect.offsetMin = new Vector2(NORMAL_LEFT, rect.offsetMin.y);
        }

        public TextMeshProUGUI GetAmountText()
        {
            return fighterLevelProgressText;
        }

        public GameObject GetLevelIcon()
        {
            return levelIcon;
        }

        public Slider GetSlider()
        {
            return fighterLevelProgress;
        }

        public void OnLevelBarClick(RectTransform source)
        {
            ViewUtils.ShowInfoPopup(source, "level_info_box", PopupOrientation.Down, false);
        }
    }
}
