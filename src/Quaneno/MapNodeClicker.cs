/*
 * Tells taps from drags on a map node: pointer-up raises ClickEventHandler only if no drag began
 * since the last pointer-down. Drag callbacks are forwarded up the parent chain with
 * SendMessageUpwards, with no receiver required, so an ancestor that scrolls can still handle
 * them.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pellabex.Quaneno
{
	public class MapNodeClicker : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerDownHandler, IPointerUpHandler
	{
		public event Action ClickEventHandler;

		bool dragging;

		public void OnBeginDrag (PointerEventData eventData)
		{
			dragging = true;
			transform.parent.SendMessageUpwards("OnBeginDrag",eventData,SendMessageOptions.DontRequireReceiver);
		}

		public void OnEndDrag (PointerEventData eventData)
		{
			dragging = false;
			transform.parent.SendMessageUpwards("OnEndDrag",eventData,SendMessageOptions.DontRequireReceiver);
		}

		public void OnDrag (PointerEventData eventData)
		{
			transform.parent.SendMessageUpwards("OnDrag",eventData,SendMessageOptions.DontRequireReceiver);
		}

		public void OnPointerDown (PointerEventData eventData)
		{
			dragging = false;
		}

		public void OnPointerUp (PointerEventData eventData)
		{
			if(!dragging)
			{
				if(ClickEventHandler != null)
				{
					ClickEventHandler();
				}
			}
			dragging = false;
		}
	}
}
