/*
 * Slides a featured event card into place, then tells listeners when it opens, when it is picked
 * and when it completes. Init stores the event data and timer length, shows one icon, sets the
 * label and tweens the card's vertical anchored position to zero over half a second. When that
 * tween ends, OnOpen fires and a timer starts that completes the card after the stored duration. A
 * click on the card or on its action button disables both buttons, raises OnSelect and completes
 * the card. Every path checks IsComplete first, so OnComplete fires at most once.
 */
using Pellabex.Quaneno.Net;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class FeaturedEvent : MonoBehaviour
    {
        public event OnOpenEventHandler OnOpen;
        public event OnSelectEventHandler OnSelect;
        public event OnCompleteEventHandler OnComplete;

        public delegate void OnCompleteEventHandler(FeaturedEvent source);
        public delegate void OnOpenEventHandler(FeaturedEvent source);
        public delegate void OnSelectEventHandler(FeaturedEvent source, bool isAction);

        [SerializeField]
        Button actionButton = null;

        [SerializeField]
        GameObject[] icons = null;

        [SerializeField]
        Text text = null;

        float duration = 0f;

        public bool IsComplete { get; private set; }

        public EventData data { get; private set; }

        RectTransform rectTransform = null;

        public void Init(EventData data, int iconIndex, string _text, float duration)
        {
            this.data = data;
            this.duration = duration;

            // iconIndex must be a valid index into icons, or this throws. The other icons are left
            // as they are.
            icons[iconIndex].SetActive(true);
            text.text = _text;

            rectTransform = GetComponent<RectTransform>();
            // Only y changes: x is read back and kept, so the card moves vertically onto its
            // anchor line.
            GoTween animation = Go.to(rectTransform, 0.5f, new GoTweenConfig()
                .vector2Prop("anchoredPosition", new Vector2(
                    rectTransform.anchoredPosition.x, 0f), false)
                .setEaseType(GoEaseType.QuadOut));
            animation.setOnCompleteHandler(OnInTweenComplete);
        }

        void OnInTweenComplete(AbstractGoTween tween)
        {
            if (OnOpen != null)
            {
                OnOpen(this);
            }

            // Coroutines cannot start on an inactive object. If the card is hidden or was already
            // clicked, no timer runs.
            if (gameObject.activeInHierarchy &&
                !IsComplete)
            {
                StartCoroutine(DispatchOnComplete());
            }
        }

        public void OnClick()
        {
            GetComponent<Button>().interactable = false;
            actionButton.interactable = false;

            if (OnSelect != null)
            {
                // false marks a click on the card body. OnActionClick passes true.
                OnSelect(this, false);
            }

            if (!IsComplete)
            {
                Complete();
            }
        }

        public void OnActionClick()
        {
            GetComponent<Button>().interactable = false;
            actionButton.interactable = false;

            if (OnSelect != null)
            {
                OnSelect(this, true);
            }

            if (!IsComplete)
            {
                Complete();
            }
        }

        IEnumerator DispatchOnComplete()
        {
            // The wait starts when the in-tween ends, not at Init. With a duration of 3, the card
            // completes about 3.5 s after Init.
            yield return new WaitForSeconds(duration);

            if (!IsComplete)
            {
                Complete();
            }
        }

        void Complete()
        {
            // The flag is set before the event is raised, so handlers already see IsComplete as
            // true.
            IsComplete = true;

            if (OnComplete != null)
            {
                OnComplete(this);
            }
        }
    }
}
