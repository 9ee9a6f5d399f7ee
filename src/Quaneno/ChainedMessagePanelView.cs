/*
 * Shows a list of messages one at a time in a message panel, taking them from the front of the
 * list on each tap. When the list runs out, it hides itself and dispatches a completion event.
 * Each message shown gets an order tag (initial, middle or end) and a flag that forces the first
 * one to use the animated setting.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pellabex.Quaneno
{
    public class ChainedMessagePanelView : MessagePanelView
    {
        public GameObject continueGO;
        public GameObject finishGO;

        private List<string> messages;
        private string layoutType;
        private bool animated;
        private bool useFinalButton;

        private bool isFirst = true;

        private Vector2 BUTTON_POSITION = new Vector2(-38.0f, 33.0f);

        /// <summary>
        /// The messages list is taken from the front in place, so the caller's list is empty once
        /// the chain ends. overrideFinalButton is stored as useFinalButton.
        /// </summary>
        public void Init(string id, List<string> messages, bool pause = false, string layoutType = "", bool animated = false, bool overrideFinalButton = false, int portraitId = 1)
        {
            this.id = id;
            this.messages = messages;
            this.pause = pause;
            this.layoutType = layoutType;
            this.animated = animated;
            this.useFinalButton = overrideFinalButton;

            this.portraitId = portraitId;

            // The first message is shown before PositionButtons moves the continue and finish
            // buttons under the text's parent.
            TryNextMessage();

            PositionButtons();
        }

        /// <summary>
        /// Reparents both buttons next to the text message at the same fixed anchored position.
        /// Scale is reset to 1 because SetParent keeps world scale by default, which changes local
        /// scale.
        /// </summary>
        private void PositionButtons()
        {
            continueGO.transform.SetParent(textMessage.transform.parent);
            continueGO.GetComponent<RectTransform>().anchoredPosition = BUTTON_POSITION;
            continueGO.transform.localScale = Vector3.one;

            finishGO.transform.SetParent(textMessage.transform.parent);
            finishGO.GetComponent<RectTransform>().anchoredPosition  = BUTTON_POSITION;
            finishGO.transform.localScale = Vector3.one;
        }

        public void TryNextMessage()
        {
            if (messages.Count > 0)
            {
				string message = messages[0];
                messages.RemoveAt(0);
                // The order is computed after the removal, so the popped message is tagged END
                // when it was the last one. isFirst is checked first, so a one-message list gets
                // INITIAL.
                messageOrder = GetMessageOrder();
                Init(id, message, 0, layoutType, true, isFirst || animated, pause, messageOrder, portraitId);

                // The finish button replaces continue only when the option is set and the message
                // just shown was the last.
                if(useFinalButton && messages.Count <= 0)
                {
                    continueGO.SetActive(false);
                    finishGO.SetActive(true);
                }

                // Cleared after the first message, so later messages get the animated flag only
                // when animated was requested.
                isFirst = false;
            }
            else
            {
                Finalise();
            }
        }

        private string GetMessageOrder()
        {
            if(isFirst)
            {
                return INITIAL_MESSAGE;
            }
            else if (messages.Count <= 0)
            {
				return END_MESSAGE;
            }
			else
			{
				return MIDDLE_MESSAGE;
			}
		}

        private void Finalise()
        {
            Hide(); 
            DLS.DLSManager.DispatchEvent("ON_CHAINED_MESSAGE_COMPLETE", null);
        }

        /// <summary>
        /// Taps are ignored while the panel is animating, so a fast tap cannot skip a message
        /// mid-animation.
        /// </summary>
        public override void OnPointerDown()
        {
            if(!isAnimating)
                TryNextMessage();
        }
    }
}
