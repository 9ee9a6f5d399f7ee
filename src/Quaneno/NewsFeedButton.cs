/*
 * Unity button component that shows a news item's thumbnail once it arrives and toggles a rooster
 * object. Disable hides the button and the rooster and clears isEnabled, so EnableRooster does
 * nothing until Enable is called again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class NewsFeedButton : MonoBehaviour
    {
        [SerializeField] private GameObject rooster;
        [SerializeField] private Image newsItemImage;

        private bool isEnabled = true;

        public void SetNewsItem(NewsItem newsItem)
        {
            // The image is shown and given its sprite only inside the callback, when the thumbnail
            // request delivers it.
            newsItem.RequestThumbnailImage((sprite) => 
            {
                newsItemImage.gameObject.SetActive(true);
                newsItemImage.sprite = sprite;
            });
        }

        public void EnableRooster(bool enable)
        {
            if (!isEnabled)
            {
                return;
            }

            rooster.SetActive(enable);
        }

        public void Enable()
        {
            gameObject.SetActive(true);
            isEnabled = true;
        }

        public void Disable()
        {
            gameObject.SetActive(false);
            isEnabled = false;
            rooster.SetActive(false);
        }
    }
}
