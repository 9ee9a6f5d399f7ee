/*
 * Forwards each drag movement from the Unity event system to Dragging subscribers; the begin and
 * end of a drag are accepted but do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pellabex.Quaneno { 
public class DragCube : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler  {
	
	
	public void OnBeginDrag( PointerEventData eventData )
	{
	}
	
	public void OnEndDrag( PointerEventData eventData )
	{
	}
	
	public void OnDrag( PointerEventData eventData )
	{
		if (Dragging != null) {
			Dragging (eventData);
		}
	}

		public event System.Action<PointerEventData> Dragging;
}
}
