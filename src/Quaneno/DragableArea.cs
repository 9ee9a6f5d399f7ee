using UnityEngine;
using UnityEngine.EventSystems;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Drag surface of the map. Drags on it, and those the nodes pass up with SendMessageUpwards,
	/// come out as OnDragEvent with the horizontal move in map units: the map is laid out at 100
	/// UI units per world unit on a 1334-wide reference screen. A drag to the left gives a positive
	/// value, which scrolls the map on to later nodes.
	/// </summary>
	public class DragableArea : MonoBehaviour, IDragHandler
	{
		public delegate void DragEventHandler(float x);
		public event DragEventHandler OnDragEvent;

		public void OnDrag(PointerEventData eventData)
		{
			if (OnDragEvent != null)
			{
				OnDragEvent(-eventData.delta.x * ViewUtils.REF_WIDTH / Screen.width / 100f);
			}
		}
	}
}
