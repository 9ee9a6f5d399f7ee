/*
 * Shows a list of messages one at a time in a bubble tracking a target transform. The continue
 * button appears while messages remain and the finish button appears on the last one. A click
 * after the last message hides the bubble and dispatches a completion event.
 */
using UnityEngine;
using System.Collections.Generic;
using Pellabex.DLS;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class ChainedTrackedMessageBubbleView : TrackedMessageBubbleView
    {
        [SerializeField] private Button continueButton;
        [SerializeField] private Button finishButton;

        private List<string> messages;
        private Transform targetTransform;
        private string layoutType;

        /// <summary>
        /// The list is consumed in place from the front. The pause argument is not stored.
        /// </summary>
        public void Init(List<string> messages, Transform targetTransform, bool pause = false, string layoutType = "")
        {
            this.messages = messages;
            this.targetTransform = targetTransform;
            this.layoutType = layoutType;

            TryNextMessage();
        }

        public void TryNextMessage()
        {
            if (messages.Count > 0)
            {
                var message = messages[0];
                messages.RemoveAt(0);
                Init(message, 0, targetTransform, layoutType);

                // These are set after each message is shown, so exactly one of the two buttons is
                // active: continue while messages remain, finish on the last.
                continueButton.gameObject.SetActive(messages.Count != 0);
                finishButton.gameObject.SetActive(messages.Count == 0);
            }
            else
            {
                Finalise();
            }
        }

        private void Finalise()
        {
            Hide();
            DLSManager.DispatchEvent("ON_CHAINED_TRACKED_COMPLETE", null);
        }

        /// <summary>
        /// Deactivates this GameObject before advancing. Once the list is empty, TryNextMessage
        /// calls Finalise instead of showing another message.
        /// </summary>
        public override void OnClick()
        {
            this.gameObject.SetActive(false);
            TryNextMessage();
        }
    }
}
