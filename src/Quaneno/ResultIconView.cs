/*
 * Shows one fight result icon out of five images by enabling only the chosen one. It can also
 * animate that icon in, collapse the slot in its layout when it holds only the empty image, and
 * restore the slot later. The layout width is read once in Awake, so Show can restore it after
 * Collapse has tweened it to zero.
 */
using Pellabex.Assets;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Pellabex.Quaneno
{
    public class ResultIconView : MonoBehaviour
    {
        public Image empty;
        public Image perfect;
        public Image victory;
        public Image timeout;
        public Image draw;

        private Image activeImage;
        private LayoutElement layoutElement;
        private float layoutElementPreferredWidth;

        void Awake()
        {
            layoutElement = GetComponent<LayoutElement>();
            if (layoutElement != null)
            {
                // The preferred width cached here is restored by Show after a collapse.
                layoutElementPreferredWidth = layoutElement.preferredWidth;
            }            
            HideAll();
        }

        public void SetIcon(ResultIconViewType type, bool toAnimate = true)
        {
            HideAll();

            switch (type)
            {
                case ResultIconViewType.Draw: activeImage = draw; break;
                case ResultIconViewType.Perfect: activeImage = perfect; break;
                case ResultIconViewType.Timeout: activeImage = timeout; break;
                case ResultIconViewType.Victory: activeImage = victory; break;
                // Any type not matched above falls back to the empty image.
                default: activeImage = empty; break;
            }

            activeImage.enabled = true;
            // With animation the icon starts at zero scale, and AnimateIcon later grows it to full
            // size over 0.3 s with a BackOut overshoot.
            activeImage.GetComponent<RectTransform>().localScale = toAnimate ? Vector3.zero : Vector3.one;
        }

        public void HideAll()
        {
            perfect.enabled = false;
            victory.enabled = false;
            timeout.enabled = false;
            draw.enabled = false;

            if (empty != null)
            {
                empty.enabled = false;
            }            
        }
        
        public AbstractGoTween AnimateIcon()
        {
            var anim = activeImage.transform.scaleTo(0.3f, Vector3.one, false);
            anim.easeType = GoEaseType.BackOut;
            return anim;
        }

        public GameObject GetIcon()
        {
            // The empty placeholder counts as no icon, so callers get null.
            if (activeImage == empty)
            {
                return null;
            }            
            return activeImage.gameObject;
        }

        public void Show()
        {
            if (layoutElement != null)
            {
                layoutElement.preferredWidth = layoutElementPreferredWidth;
            }            
            gameObject.SetActive(true);
        }

        public void HideIfEmpty()
        {
            // IsActive is true only when the image is enabled and its object is active in the
            // hierarchy.
            if (empty.IsActive())
            {
                Collapse();
            }
        }
        
        private void Collapse()
        {
            empty.enabled = false;
            // Tweening preferredWidth to zero over one second lets the surrounding layout close
            // the gap smoothly.
            Go.to(layoutElement, 1f, new GoTweenConfig().floatProp("preferredWidth", 0f));
        }
    }
}
