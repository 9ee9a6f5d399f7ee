/*
 * Shows one on-screen message panel and removes it again. Awake parks the panel at its own height;
 * Init then picks a left or right portrait and one of four corner text boxes and backgrounds, sets
 * the text, optionally tweens the panel and background in, and may pause game time. The panel
 * closes from the Update timer, from Hide, or from a tap via OnPointerDown, and all three go
 * through InternalClose, which acts only once because of the closing flag. Destroying the object
 * resumes time if it was paused and dispatches MESSAGE_PANEL_CLOSE with the panel's id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Pellabex.DLS;
using Pellabex.Quaneno.Controller;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Base class for a Message Panel.
	/// </summary>
    public class MessagePanelView : MonoBehaviour
    {
        /// <summary>
        /// Layout values are compared as strings in Init: the two LEFT values use the left
        /// portraits and the two RIGHT values the right ones, while TOP or BOTTOM picks the text
        /// box and background.
        /// </summary>
        public const string LAYOUT_TYPE_TOP_LEFT =    "LAYOUT_TYPE_TOP_LEFT";
        public const string LAYOUT_TYPE_BOTTOM_LEFT = "LAYOUT_TYPE_BOTTOM_LEFT";
        public const string LAYOUT_TYPE_TOP_RIGHT =   "LAYOUT_TYPE_TOP_RIGHT";
        public const string LAYOUT_TYPE_BOTTOM_RIGHT ="LAYOUT_TYPE_BOTTOM_RIGHT";

        /// <summary>
        /// Message order controls the slide tweens for panels shown in a sequence: INITIAL slides
        /// in only, MIDDLE neither slides in nor out, END slides out only, and SINGLE does both.
        /// When animated, the background scales in for every order.
        /// </summary>
        public const string INITIAL_MESSAGE = "INITIAL_MESSAGE";
        public const string MIDDLE_MESSAGE = "MIDDLE_MESSAGE";
        public const string END_MESSAGE = "END_MESSAGE";
        public const string SINGLE_MESSAGE = "SINGLE_MESSAGE";

        private const float ANIMATION_DURATION = 0.5f;
        private const float BACKGROUND_ANIMATION_DURATION = 0.5f;
        /// <summary>
        /// Seconds of unscaled time after Init before a tap may dismiss the panel.
        /// </summary>
        private const float MIN_TIME_FOR_MESSAGE_DISMISSAL = 2f;

        public RectTransform rectTransform;

        public Image senseiLeft;
        public Image senseiRight;
        public Image scarecrowLeft;
        public Image scarecrowRight;
        public Image finnLeft;
        public Image finnRight;
        public Image marsLeft;
        public Image marsRight;
        public Image miaLeft;
        public Image miaRight;
        public Image werboLeft;
        public Image werboRight;


        public Image spookyFinnRight;
        public Image spookyFinnLeft;
        public Image spookyMiaRight;
        public Image spookyMiaLeft;
        public Image spookyWerboRight;
        public Image spookyWerboLeft;
        public Image spookyMarsRight;
        public Image spookyMarsLeft;

        public RectTransform backgroundTopLeft;
        public RectTransform backgroundBottomLeft;
        public RectTransform backgroundTopRight;
        public RectTransform backgroundBottomRight;

        public TextMeshProUGUI textMessageTopLeft;
        public TextMeshProUGUI textMessageBottomLeft;
        public TextMeshProUGUI textMessageTopRight;
        public TextMeshProUGUI textMessageBottomRight;

        protected RectTransform background;
        
        protected TextMeshProUGUI textMessage;
        /// <summary>
        /// True from an animated Init until the background tween finishes; while it is set, taps
        /// are ignored.
        /// </summary>
        protected bool isAnimating = false;
        protected string id;
        protected string messageOrder = SINGLE_MESSAGE;
        protected bool pause = false;

        /// <summary>
        /// Seconds after Init before the panel closes itself; zero or less disables the timer,
        /// leaving Hide or a tap as the only ways to close.
        /// </summary>
        private float duration = 0f;
        private bool dismissible;
        protected int portraitId;

        /// <summary>
        /// Off-screen slide point; Init sets it to (0, -600) only when animated, and the closing
        /// slide returns the panel to it.
        /// </summary>
        private Vector2 initialPosition;
        /// <summary>
        /// Unscaled time of the last Init, read by both the auto-close timer and the tap delay.
        /// </summary>
        private float initTime = 0;
        /// <summary>
        /// Set once by InternalClose; it blocks repeat closes, stops the timer and keeps
        /// OnShowComplete from clearing isAnimating.
        /// </summary>
        private bool closing = false;

        private void Awake()
        {
            // Starts the panel one panel-height up from its anchor; the from-tween in an animated
            // Init then moves it from (0, -600) back to this position.
            rectTransform.anchoredPosition = new Vector2(0, rectTransform.sizeDelta.y);
        }

        public void Init(string id,
                        string localeId,
                        float duration = 0f,
                        string layoutType = "",
						bool dismissible = true,
                        bool animated = true,
                        bool pause = false,
                        string messageOrder = "",
                        int portraitId = 1)
        {
            // Empty layout falls back to top-left and empty order to INITIAL_MESSAGE, so a default
            // Init slides in but never slides out; pass SINGLE_MESSAGE to get both.
            if (string.IsNullOrEmpty(layoutType))
            {
                layoutType = LAYOUT_TYPE_TOP_LEFT;
            }

            if (string.IsNullOrEmpty(messageOrder))
            {
                messageOrder = INITIAL_MESSAGE;
            }

            if (layoutType == LAYOUT_TYPE_TOP_LEFT || layoutType == LAYOUT_TYPE_BOTTOM_LEFT)
            {
                // portraitId values 1 to 10 each enable one image; any other value, including zero
                // or a negative, shows the same image as 2. Only activation happens here, so no
                // portrait is switched off.
                switch(portraitId)
                {
                    case 1:
                        senseiLeft.gameObject.SetActive(true);
                        break;
                    case 2:
                        scarecrowLeft.gameObject.SetActive(true);
                        break;
                    case 3:
                        finnLeft.gameObject.SetActive(true);
                        break;
                    case 4:
                        marsLeft.gameObject.SetActive(true);
                        break;
                    case 5:
                        miaLeft.gameObject.SetActive(true);
                        break;
                    case 6:
                        werboLeft.gameObject.SetActive(true);
                        break;
                    case 7:
                        spookyFinnLeft.gameObject.SetActive(true);
                        break;
                    case 8:
                        spookyMarsLeft.gameObject.SetActive(true);
                        break;
                    case 9:
                        spookyMiaLeft.gameObject.SetActive(true);
                        break;
                    case 10:
                        spookyWerboLeft.gameObject.SetActive(true);
                        break;
                    default:
                        scarecrowLeft.gameObject.SetActive(true);
                        break;
                }
                textMessage = layoutType == LAYOUT_TYPE_TOP_LEFT ? textMessageTopLeft : textMessageBottomLeft;
                background = layoutType == LAYOUT_TYPE_TOP_LEFT ? backgroundTopLeft : backgroundBottomLeft;

            }
            else if (layoutType == LAYOUT_TYPE_TOP_RIGHT || layoutType == LAYOUT_TYPE_BOTTOM_RIGHT)
            {
                switch(portraitId)
                {
                    case 1:
                        senseiRight.gameObject.SetActive(true);
                        break;
                    case 2:
                        scarecrowRight.gameObject.SetActive(true);
                        break;
                    case 3:
                        finnRight.gameObject.SetActive(true);
                        break;
                    case 4:
                        marsRight.gameObject.SetActive(true);
                        break;
                    case 5:
                        miaRight.gameObject.SetActive(true);
                        break;
                    case 6:
                        werboRight.gameObject.SetActive(true);
                        break;
                    case 7:
                        spookyFinnRight.gameObject.SetActive(true);
                        break;
                    case 8:
                        spookyMarsRight.gameObject.SetActive(true);
                        break;
                    case 9:
                        spookyMiaRight.gameObject.SetActive(true);
                        break;
                    case 10:
                        spookyWerboRight.gameObject.SetActive(true);
                        break;
                    default:
                        scarecrowRight.gameObject.SetActive(true);
                        break;
                }
                textMessage = layoutType == LAYOUT_TYPE_TOP_RIGHT ? textMessageTopRight : textMessageBottomRight;
                background = layoutType == LAYOUT_TYPE_TOP_RIGHT ? backgroundTopRight : backgroundBottomRight;
            }
            
            // A null or empty locale id leaves whatever text the chosen text box already holds.
            if (!string.IsNullOrEmpty(localeId))
            {
                textMessage.SetLocale(localeId);
            }

            background.gameObject.SetActive(true);
            this.id = id;
            this.duration = duration;
            this.dismissible = dismissible;
            this.pause = pause;
            this.messageOrder = messageOrder;
            if (animated)
            {
                isAnimating = true;
                initialPosition = new Vector2(0, -600f);
                if(messageOrder == INITIAL_MESSAGE || messageOrder == SINGLE_MESSAGE)
                {
                    // Go.from tweens from (0, -600) to the current anchored position, giving a
                    // slide up from below; MIDDLE and END panels appear in place.
                    GoTween tween = Go.from(rectTransform, ANIMATION_DURATION, new GoTweenConfig()
                        .vector2Prop("anchoredPosition", initialPosition)
                        .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
                    tween.easeType = GoEaseType.QuadOut;
                }
                // The background pops from zero to full scale over 0.5 s after a 0.25 s delay, so
                // an animated show ends about 0.75 s after Init, when OnShowComplete clears
                // isAnimating.
                background.localScale = Vector3.zero;
                GoTween backgroundTween = Go.to(background, BACKGROUND_ANIMATION_DURATION, new GoTweenConfig()
                    .vector3Prop("localScale", Vector3.one)
                    .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                    .setDelay(0.25f)
                    .setEaseType(GoEaseType.BackOut));
                backgroundTween.setOnCompleteHandler(OnShowComplete);
            }
            else
            {
                isAnimating = false;
            }

            TryPause();
            initTime = Time.unscaledTime;
        }

        /// <summary>
        /// Acts only when Init was given pause true; TryResume in OnDestroy undoes it under the
        /// same flag.
        /// </summary>
        private void TryPause()
        {
            if(pause)
            {
                TimeManager.PauseTime();
            }
        }

        private void TryResume()
        {
            if(pause)
            {
                TimeManager.ResumeTime();
            }
        }

        private void OnShowComplete(AbstractGoTween tween)
        {
            if(closing == false)
            {
                isAnimating = false;
            }
        }

        public void Hide()
        {
            InternalClose();
        }

        private void Update()
        {
            float time = Time.unscaledTime;
            // Example: with duration 3, closing starts on the first frame more than 3 s of
            // unscaled time after Init, even if the show animation is still running.
            if(duration > 0 && closing == false)
            {
                if((time - initTime) > duration)
                {
                    InternalClose();
                }
            }
        }
        
        private void InternalClose()
        {
            if(closing == false)
            {
                closing = true;
                // END and SINGLE panels slide back to initialPosition and are destroyed by OnClose
                // when that tween ends; INITIAL and MIDDLE panels are destroyed immediately.
                if(messageOrder == END_MESSAGE || messageOrder == SINGLE_MESSAGE)
                {
                    GoTween tween = Go.to(rectTransform, ANIMATION_DURATION, new GoTweenConfig()
                        .vector2Prop("anchoredPosition", initialPosition)
                        .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
                    tween.easeType = GoEaseType.BackOut;
                    tween.setOnCompleteHandler(OnClose);

                }
                else
                {
                    Destroy(this.gameObject);
                }
            }
        }

        private void OnClose(AbstractGoTween tween)
        {
            Destroy(this.gameObject);
        }
		
        /// <summary>
        /// Runs on every destruction path, so the time resume and the close event follow the
        /// object's lifetime rather than InternalClose alone.
        /// </summary>
        private void OnDestroy()
        {
            TryResume();
            DLSManager.DispatchEvent("MESSAGE_PANEL_CLOSE", new Dictionary<string,object>(){ {"id", this.id } } );
        }

        public virtual void OnPointerDown()
        {
            // All four conditions must hold: more than 2 s since Init, dismissible, not already
            // closing, and the show animation finished.
            if (Time.unscaledTime - initTime > MIN_TIME_FOR_MESSAGE_DISMISSAL && dismissible && !closing && !isAnimating)
            {
                Hide();
            }
        }
    }	
}
