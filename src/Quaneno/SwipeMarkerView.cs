/*
 * Shows a left or right swipe hint over the UI and can move it under a screen point. Awake caches
 * the UI camera (the object tagged "UICamera") and both animators, then hides both arrows. Each
 * swipe method shows one arrow group, hides the other and plays its "ShowArrows" animation. The
 * hiding methods differ only in how they treat swipeCoroutine.
 */
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno
{
	public class SwipeMarkerView : MonoBehaviour 
	{
	    [SerializeField]
	    private CanvasGroup left;
	    [SerializeField]
	    private CanvasGroup right;
	    
	    private Coroutine swipeCoroutine;
	    private Camera uiCamera;
	    private Animator leftAnimator;
	    private Animator rightAnimator;
	    
	    private void Awake()
	    {
	        uiCamera = GameObject.FindWithTag("UICamera").GetComponent<Camera>();
		    leftAnimator = left.GetComponent<Animator>();
		    rightAnimator = right.GetComponent<Animator>();
	        ClearBoth();

	    }

	    public void SwipeLeft()
	    {
	        right.gameObject.SetActive(false);
	        left.gameObject.SetActive(true);
		    leftAnimator.Play("ShowArrows");
	    }

	    public void SwipeRight()
	    {
	        right.gameObject.SetActive(true);
	        left.gameObject.SetActive(false);
		    rightAnimator.Play("ShowArrows");
		}

	    public void Both()
	    {
	        right.gameObject.SetActive(false);
	        left.gameObject.SetActive(false);
	    }

	    public void Clear()
	    {
		    // Clearing the field here lets a later ClearBoth hide the arrows again.
		    swipeCoroutine = null;
	        right.gameObject.SetActive(false);
	        left.gameObject.SetActive(false);
	    }

		public void ClearBoth()
	    {
			// While swipeCoroutine is set, ClearBoth leaves the arrows as they are; only Clear
			// resets it.
			if (swipeCoroutine != null)
			    return;
			
	        right.gameObject.SetActive(false);
	        left.gameObject.SetActive(false);
	    }

		public void SetPosition(Vector2 eventDataPosition)
		{
			RectTransform parentRect = transform.parent.transform as RectTransform;
			RectTransform thisRect = transform as RectTransform;
			
			Vector2 localPoint;
			// Converts the screen point into the parent's local space through the UI camera, so
			// the marker lands under the pointer in the parent's anchored coordinates.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, eventDataPosition, uiCamera, out localPoint);
			thisRect.anchoredPosition = localPoint;
		}
	}
}
