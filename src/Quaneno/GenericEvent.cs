/*
 * Shows one scrolling ticker item. Init activates one icon, sets the text, caches the
 * RectTransform and its position, then measures the item's width at the end of the frame. The
 * owning panel calls Translate each frame to move it left, and OnClick disables the button and
 * raises OnSelect.
 */
using System.Collections;
using Pellabex.Quaneno.Net;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class GenericEvent : MonoBehaviour
    {
        public delegate void OnSelectEventHandler(GenericEvent source);
        public event OnSelectEventHandler OnSelect;

        [SerializeField] private GameObject[] icons = null;
        [SerializeField] private Text text = null;
        
        public RectTransform rectTransform;

        private Vector2 anchoredPosition;
        public float Width {get; private set;}
        public EventData data {get; private set;}

        public void Init(EventData data, int iconIndex, string _text)
        {
            this.data = data;
            icons[iconIndex].SetActive(true);
            text.text = _text;

            rectTransform = GetComponent<RectTransform>();
            // Translate moves from this cached copy, so later changes to anchoredPosition made
            // elsewhere are overwritten.
            anchoredPosition = rectTransform.anchoredPosition;
            
            StartCoroutine(InternalInit());
        }

        private IEnumerator InternalInit()
        {
            yield return new WaitForEndOfFrame();
            Rect rect = text.GetPixelAdjustedRect();
            // Width stays 0 until this runs; the 140 pads past the text's right edge, so a text
            // rect at x 20 with width 300 gives 460.
            Width = rect.x + rect.width + 140f;
        }

        public void OnClick()
        {
            GetComponent<Button>().interactable = false;
            
            if(OnSelect != null)
            {
                OnSelect(this);
            }
        }

        public void Translate()
        {
            // Moves 4 units per call, not scaled by frame time.
            anchoredPosition.x -= 4f;
            rectTransform.anchoredPosition = anchoredPosition;
        }
    }
}
