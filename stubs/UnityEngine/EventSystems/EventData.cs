// Stand-in for UnityEngine.EventSystems' event data (BaseEventData, PointerEventData, AxisEventData).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class AbstractEventData
	{
		protected bool m_Used;
		public virtual bool used => m_Used;
		public virtual void Use() { m_Used = true; }
		public virtual void Reset() { m_Used = false; }
	}

	public class BaseEventData : AbstractEventData
	{
		/// <summary>
		/// The event system argument is ignored, and currentInputModule stays null; Unity takes it
		/// from the event system's current input module.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) { currentInputModule = null; }
		public BaseInputModule currentInputModule { get; }
		public GameObject selectedObject { get; set; }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }

		/// <summary>
		/// Every property starts at its default here; Unity's constructor sets some of them, such
		/// as pointerId to -1.
		/// </summary>
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public GameObject pointerEnter { get; set; }
		public GameObject lastPress { get; set; }
		public GameObject rawPointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public GameObject pointerPress { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }
		public RaycastResult pointerPressRaycast { get; set; }
		public List<GameObject> hovered = new List<GameObject>();
		public bool eligibleForClick { get; set; }
		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public float clickTime { get; set; }
		public int clickCount { get; set; }
		public Vector2 scrollDelta { get; set; }
		public bool useDragThreshold { get; set; }
		public bool dragging { get; set; }
		public InputButton button { get; set; }
		public Camera enterEventCamera => pointerCurrentRaycast.module?.eventCamera;
		public Camera pressEventCamera => pointerPressRaycast.module?.eventCamera;
		public bool IsPointerMoving() => delta.sqrMagnitude > 0f;
		public bool IsScrolling() => scrollDelta.sqrMagnitude > 0f;
	}

	public class AxisEventData : BaseEventData
	{
		public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 moveVector { get; set; }
		public MoveDirection moveDir { get; set; }
	}

	public enum MoveDirection { Left, Up, Right, Down, None }

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
		public BaseRaycaster module;
		public float distance;
		public int index;
		public Vector3 worldPosition;
		public Vector3 worldNormal;
		public Vector2 screenPosition;
		public bool isValid => module != null && gameObject != null;
		public void Clear() { this = default; }
	}
}
