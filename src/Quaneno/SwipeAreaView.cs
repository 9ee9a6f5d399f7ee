using UnityEngine;
using UnityEngine.EventSystems;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// The fight's swipe surface: a drag that moves swipeDistance pixels sideways raises one
	/// swipe and shows its arrow; lifting the finger raises OnSwipeFinished.
	/// </summary>
	public class SwipeAreaView : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
	{
		public delegate void SwipeEventHandler();

		public event SwipeEventHandler OnSwipeLeft;
		public event SwipeEventHandler OnSwipeRight;
		public event SwipeEventHandler OnSwipeFinished;

		[SerializeField]
		private float swipeDistance = 50f;

		[SerializeField]
		private SwipeMarkerView swipeMarker;

		private bool dragging;
		private bool swiped;
		private Vector2 startPosition;
		private Vector2 lastPosition;

		public void OnPointerDown(PointerEventData eventData)
		{
			dragging = true;
			swiped = false;
			startPosition = eventData.position;
			lastPosition = eventData.position;
			if (swipeMarker != null)
			{
				swipeMarker.SetPosition(eventData.position);
			}
		}

		public void OnDrag(PointerEventData eventData)
		{
			lastPosition = eventData.position;
			if (!dragging || swiped)
			{
				return;
			}

			float distance = eventData.position.x - startPosition.x;
			if (Mathf.Abs(distance) < swipeDistance)
			{
				return;
			}

			swiped = true;
			if (distance < 0)
			{
				if (swipeMarker != null)
				{
					swipeMarker.SwipeLeft();
				}
				if (OnSwipeLeft != null)
				{
					OnSwipeLeft();
				}
			}
			else
			{
				if (swipeMarker != null)
				{
					swipeMarker.SwipeRight();
				}
				if (OnSwipeRight != null)
				{
					OnSwipeRight();
				}
			}
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			dragging = false;
			if (swipeMarker != null)
			{
				swipeMarker.ClearBoth();
			}
			if (OnSwipeFinished != null)
			{
				OnSwipeFinished();
			}
		}

		/// <summary>
		/// The fighter took the swipe: the same drag may now swipe again from where it is.
		/// </summary>
		public void UpdateSwipe()
		{
			swiped = false;
			startPosition = lastPosition;
		}

		/// <summary>
		/// Ends the current swipe trail: the arrows go and the drag must start again.
		/// </summary>
		public void Clear()
		{
			dragging = false;
			swiped = false;
			if (swipeMarker != null)
			{
				swipeMarker.Clear();
			}
		}
	}
}
