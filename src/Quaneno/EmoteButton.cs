/*
 * Button for one emote that shows either a sprite or a text description, keeps the emote id, and
 * raises EmoteSelected with itself when clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Pellabex.Quaneno
{
    public class EmoteButton : MonoBehaviour
    {
        public delegate void EmoteSelectedEventHandler(EmoteButton source);

        [SerializeField]
        private Image emoteImage;

        [SerializeField]
        private TextMeshProUGUI emoteText;

        public event EmoteSelectedEventHandler EmoteSelected;

        public string EmoteId { get; private set; }

        public void Initialize(string emoteId, Sprite emoteSprite)
        {
            emoteImage.gameObject.SetActive(true);
            emoteText.gameObject.SetActive(false);

            emoteImage.sprite = emoteSprite;
            EmoteId = emoteId;
        }
        public void Initialize(string emoteId, string description)
        {
            // Each overload shows its own element and hides the other, so a reused button never
            // shows both.
            emoteImage.gameObject.SetActive(false);
            emoteText.gameObject.SetActive(true);

            emoteText.text = description;
            EmoteId = emoteId;
        }

        public void InitializeEmpty()
        {
            // Hides only the image; the text element and EmoteId stay as they were.
            emoteImage.gameObject.SetActive(false);
        }

        public void OnClick()
        {
            if (EmoteSelected != null)
            {
                EmoteSelected.Invoke(this);
            }
        }
    }
}
