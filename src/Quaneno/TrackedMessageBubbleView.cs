/*
 * Speech bubble attached to a target transform that shows a message and can close itself after a
 * set time. Init enables the bubble, applies one of four named layouts (offset plus caret), wraps
 * the text at most once and picks a font size from the text length. It then starts the timer and
 * shows the GameObject. Update uses unscaled time, so timeScale changes do not affect the
 * countdown. Hide, OnClick and the timeout all go through InternalClose, which destroys the object
 * only once.
 */
using Pellabex.UI;
using TMPro;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class TrackedMessageBubbleView : MonoBehaviour
    {
        [SerializeField] private BubbleView bubbleView;
        [SerializeField] private TextMeshProUGUI bubbleMessage;

        /// <summary>
        /// A value of zero or less disables the automatic close in Update.
        /// </summary>
        private float duration;
        private float initTime;

        protected const string OVER_SHOULDER_MID_CAMERA = "TutorialOverShoulderMid";
        protected const string OVER_SHOULDER_CLOSE_CAMERA = "TutorialOverShoulderClose";
        protected const string SACKMAN_CLOSE = "TutorialSackmanClose";
        protected const string FIGHT_DEFAULT = "FightDefault";

        private bool closing;
        private const int LINE_BREAK_THRESHOLD = 35;
        private const int LARGE_FONT_SIZE = 50;
        private const int DEFAULT_FONT_SIZE = 31;
        private const int MAX_LARGE_FONT_STRING_SIZE = 12;

        public void Init(string message, float duration, Transform targetTransform, string layoutType)
        {
            // reactivate bubble if it was disabled by ending the previous bubble.
            bubbleView.enabled = true;

            SetLayoutType(layoutType);

            bubbleView.Init(targetTransform);

            // break the line at the last space before the line break threshold
            bubbleMessage.text = FormatString(message);

            // The length is measured after formatting, which replaces a character rather than
            // adding one. For example, "Hit!" (4 characters) gets size 50, and a 20-character
            // message gets 31.
            if (bubbleMessage.text.Length < MAX_LARGE_FONT_STRING_SIZE)
            {
                bubbleMessage.fontSize = LARGE_FONT_SIZE;
            }

            else
            {
                bubbleMessage.fontSize = DEFAULT_FONT_SIZE;
            }


            this.duration = duration;
            initTime = Time.unscaledTime;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Only acts on messages longer than 35 characters. The outer loop does work only when i
        /// reaches 35. It then scans down from index 35 and replaces the first whitespace it meets
        /// with a newline, so at most one break is made. For example, with spaces at indices 30 and
        /// 40 in a 50-character message, index 30 becomes the newline. With no whitespace at or
        /// below 35, the text is returned unchanged.
        /// </summary>
        private string FormatString(string message)
        {
            var formattedString = message;

            if (message.Length > LINE_BREAK_THRESHOLD)
            {
                for (int i = message.Length - 1; i >= 0; i--)
                {
                    if (i == LINE_BREAK_THRESHOLD)
                    {
                        for (int j = i; j >= 0; j--)
                        {
                            if (char.IsWhiteSpace(formattedString[j]))
                            {
                                // Inserting at j and then removing j + 1 replaces the whitespace
                                // character with the newline instead of adding one.
                                formattedString = formattedString.Insert(j, "\n");
                                formattedString = formattedString.Remove(j + 1, 1);
                                break;
                            }
                        }
                    }
                }
            }

            return formattedString;
        }

        /// <summary>
        /// Clamp, offset and caret are reset before the switch, so an unmatched layoutType leaves
        /// the bubble with those settings turned off.
        /// </summary>
        private void SetLayoutType(string layoutType)
        {
            bubbleView.DisableAxisClamp();
            bubbleView.DisableAxisOffset();
            bubbleView.DisableCaret();

            switch (layoutType)
            {
                case OVER_SHOULDER_MID_CAMERA:
                    bubbleView.SetOffset(new Vector2(-200, 70));
                    bubbleView.EnableCaret(new BubbleView.CaretSettings(new Vector2(10, 95), new Vector2(0, 0)));
                    break;
                case OVER_SHOULDER_CLOSE_CAMERA:
                    bubbleView.SetOffset(new Vector2(-500, 0));
                    bubbleView.EnableCaret(new BubbleView.CaretSettings(new Vector2(10, 95), new Vector2(0, 0)));
                    break;
                case FIGHT_DEFAULT:
                    bubbleView.SetOffset(new Vector2(-150, 130));
                    bubbleView.EnableCaret(new BubbleView.CaretSettings(new Vector2(10, 115), new Vector2(10, 10)));
                    break;
                case SACKMAN_CLOSE:
                    bubbleView.SetOffset(new Vector2(-500, 120));
                    bubbleView.EnableCaret(new BubbleView.CaretSettings(new Vector2(10, 95), new Vector2(0, 0)));
                    break;
            }
        }

        private void Update()
        {
            float currentTime = Time.unscaledTime;
            float deltaTime = currentTime - initTime;

            if (duration > 0 && !closing && deltaTime > duration)
            {
                InternalClose();
            }
        }

        /// <summary>
        /// The closing flag makes repeated calls, such as a click on the same frame as the timeout,
        /// request Destroy only once.
        /// </summary>
        private void InternalClose()
        {
            if (!closing) {
                closing = true;
                Destroy(gameObject);
            }
        }

        public void Hide() {
            InternalClose();
        }

        public virtual void OnClick() {
            Hide();
        }
    }
}
