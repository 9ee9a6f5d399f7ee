/*
 * Fills a player header with a name, a rank badge and number, rank stars and a class portrait, and
 * has methods to show, hide or fade each part. Rank and class records are looked up in the static
 * model by id, and their sprites come from the asset manager.
 */
using Pellabex.Quaneno;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class UserInfoPanel : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI userNameText;

        [SerializeField]
        private Image rankIcon;

        [SerializeField]
        private TextMeshProUGUI rankNumber;

        [SerializeField]
        private GameObject portraitContainer;

        [SerializeField]
        private Image portrait;

        [SerializeField]
        private MenuRankStarsView menuRankStarsView;

        public void SetUserName(string userName)
        {
            userNameText.text = userName;
        }

        public void SetRankInfo(string rankId, int rankPoints)
        {
            // The rank record supplies both the small badge sprite and the rank number; the stars
            // view is optional here and is filled only when it is assigned.
            var rank = StaticModelManager.GetStaticModelObject<SMRank>(rankId);
            var badgeSprite = Assets.AssetManager.GetUnityAsset<Sprite>(rank.IconSmall.Id);
            rankIcon.sprite = badgeSprite;

            rankNumber.text = rank.Rank.ToString();

            if (menuRankStarsView != null)
            {
                menuRankStarsView.Initialize(rank, rankPoints);
            }
        }

        public void HideRank()
        {
            rankIcon.gameObject.SetActive(false);
            rankNumber.gameObject.SetActive(false);
            menuRankStarsView.gameObject.SetActive(false);
        }

        public void ShowRank()
        {
            rankIcon.gameObject.SetActive(true);
            rankNumber.gameObject.SetActive(true);
            menuRankStarsView.gameObject.SetActive(true);
        }

        public void EnableLeaderboardButton(bool isEnabled)
        {
            // Turns on or off the GumButton on the rank badge, so the badge must carry that
            // component.
            rankIcon.gameObject.GetComponent<GumButton>().enabled = isEnabled;
        }

        public void FadeName()
        {
            // Fades the name to zero alpha over one second; passing false makes the fade run on
            // scaled time.
            userNameText.CrossFadeAlpha(0, 1, false);
        }

        public void HidePortrait()
        {
            portraitContainer.SetActive(false);
            portrait.enabled = false;
        }

        public void ShowPortrait()
        {
            portraitContainer.SetActive(true);
            portrait.enabled = true;
        }

        /// <summary>
        /// An empty or null class id falls back to "sackman"; a class with no portrait asset keeps
        /// the previous sprite, and a sprite that fails to load disables the image.
        /// </summary>
        public void SetClass(string fighterClassId)
        {
            if(string.IsNullOrEmpty(fighterClassId))
            {
                fighterClassId = "sackman";
            }

            var fighterClass = StaticModelManager.GetStaticModelObject<SMFighterClass>(fighterClassId);

            if(fighterClass.PortraitAsset != null)
            {
                var portraitSprite = Assets.AssetManager.GetUnityAsset<Sprite>(fighterClass.PortraitAsset.Id);

                if (portraitSprite != null)
                {
                    portrait.sprite = portraitSprite;
                }  
                else
                {
                    portrait.enabled = false;
                }
            }
            // The container is turned on in every case, but the image is never enabled here, so an
            // image disabled earlier stays off until ShowPortrait runs.
            portraitContainer.SetActive(true);
        }
    }
}
