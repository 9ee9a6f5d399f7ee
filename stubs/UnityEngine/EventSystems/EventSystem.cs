// Stand-in for UnityEngine.EventSystems' EventSystem, UIBehaviour, raycasters, input modules, EventTrigger and ExecuteEvents (plain; the host drives events).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnValidate() { }
		protected virtual void Reset() { }
		protected virtual void OnRectTransformDimensionsChange() { }
		protected virtual void OnTransformParentChanged() { }
		protected virtual void OnCanvasGroupChanged() { }
		public virtual bool IsActive() => isActiveAndEnabled;
		public bool IsDestroyed() => this == null;
	}

	public class EventSystem : UIBehaviour
	{
		static EventSystem s_Current;
		public static EventSystem current
		{
			get => s_Current != null ? s_Current : (s_Current = Object.FindObjectOfType<EventSystem>());
			set => s_Current = value;
		}

		public GameObject currentSelectedGameObject { get; private set; }
		public GameObject firstSelectedGameObject { get; set; }
		public bool sendNavigationEvents { get; set; } = true;
		public int pixelDragThreshold { get; set; } = 10;
		public bool alreadySelecting => false;

		/// <summary>
		/// Only stores the object; Unity also sends OnDeselect to the old selection and OnSelect to
		/// the new one.
		/// </summary>
		public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => currentSelectedGameObject = selected;
		/// <summary>
		/// Always false here; Unity asks the current input module whether the pointer is over an
		/// event object.
		/// </summary>
		public bool IsPointerOverGameObject() => false;
		public bool IsPointerOverGameObject(int pointerId) => false;
		/// <summary>
		/// Only clears the list; Unity fills it from every active raycaster, sorted.
		/// </summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		public abstract Camera eventCamera { get; }
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
	}

	public abstract class BaseInputModule : UIBehaviour
	{
		public virtual void Process() { }
	}

	public enum EventTriggerType
	{
		PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected,
		Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel
	}

	/// <summary>
	/// Select, Deselect, UpdateSelected, Move, InitializePotentialDrag, Submit and Cancel entries
	/// never fire here, because those handler interfaces are not implemented; Unity's EventTrigger
	/// handles them.
	/// </summary>
	public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
		IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler, IScrollHandler
	{
		[Serializable]
		public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		[SerializeField] List<Entry> m_Delegates = new List<Entry>();
		public List<Entry> triggers { get => m_Delegates; set => m_Delegates = value; }

		void Execute(EventTriggerType id, BaseEventData data)
		{
			foreach (var e in m_Delegates.ToArray())
				if (e.eventID == id) e.callback?.Invoke(data);
		}

		public virtual void OnPointerEnter(PointerEventData d) => Execute(EventTriggerType.PointerEnter, d);
		public virtual void OnPointerExit(PointerEventData d) => Execute(EventTriggerType.PointerExit, d);
		public virtual void OnPointerDown(PointerEventData d) => Execute(EventTriggerType.PointerDown, d);
		public virtual void OnPointerUp(PointerEventData d) => Execute(EventTriggerType.PointerUp, d);
		public virtual void OnPointerClick(PointerEventData d) => Execute(EventTriggerType.PointerClick, d);
		public virtual void OnBeginDrag(PointerEventData d) => Execute(EventTriggerType.BeginDrag, d);
		public virtual void OnDrag(PointerEventData d) => Execute(EventTriggerType.Drag, d);
		public virtual void OnEndDrag(PointerEventData d) => Execute(EventTriggerType.EndDrag, d);
		public virtual void OnDrop(PointerEventData d) => Execute(EventTriggerType.Drop, d);
		public virtual void OnScroll(PointerEventData d) => Execute(EventTriggerType.Scroll, d);
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, d) => h.OnPointerClick((PointerEventData)d);
		public static EventFunction<IPointerDownHandler> pointerDownHandler => (h, d) => h.OnPointerDown((PointerEventData)d);
		public static EventFunction<IPointerUpHandler> pointerUpHandler => (h, d) => h.OnPointerUp((PointerEventData)d);
		public static EventFunction<IPointerEnterHandler> pointerEnterHandler => (h, d) => h.OnPointerEnter((PointerEventData)d);
		public static EventFunction<IPointerExitHandler> pointerExitHandler => (h, d) => h.OnPointerExit((PointerEventData)d);
		public static EventFunction<IBeginDragHandler> beginDragHandler => (h, d) => h.OnBeginDrag((PointerEventData)d);
		public static EventFunction<IDragHandler> dragHandler => (h, d) => h.OnDrag((PointerEventData)d);
		public static EventFunction<IEndDragHandler> endDragHandler => (h, d) => h.OnEndDrag((PointerEventData)d);
		public static EventFunction<ISubmitHandler> submitHandler => (h, d) => h.OnSubmit(d);

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null || !target.activeInHierarchy) return false;
			bool any = false;
			foreach (var c in target.GetComponents<T>())
			{
				if (c is Behaviour b && !b.isActiveAndEnabled) continue;
				// An exception from a handler escapes here and skips the remaining handlers; Unity
				// logs it and goes on.
				functor(c, eventData);
				any = true;
			}
			return any;
		}

		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			for (var t = root != null ? root.transform : null; t != null; t = t.parent)
				if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
			return null;
		}

		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (var t = root != null ? root.transform : null; t != null; t = t.parent)
				if (t.gameObject.GetComponents<T>().Length > 0) return t.gameObject;
			return null;
		}
	}
}
