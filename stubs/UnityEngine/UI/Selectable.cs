// Stand-in for UnityEngine.UI's selectables (Selectable, Button, Toggle, ToggleGroup, Slider, Scrollbar, InputField): state and events real (a slider follows the pointer), nothing drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color selectedColor { get; set; }
		public Color disabledColor { get; set; }
		public float colorMultiplier { get; set; }
		public float fadeDuration { get; set; }
		public static ColorBlock defaultColorBlock => new ColorBlock
		{
			normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
			selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
		};
	}

	[Serializable]
	public struct SpriteState
	{
		public Sprite highlightedSprite { get; set; }
		public Sprite pressedSprite { get; set; }
		public Sprite selectedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}

	[Serializable]
	public struct Navigation
	{
		[Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
		public Mode mode { get; set; }
		public Selectable selectOnUp { get; set; }
		public Selectable selectOnDown { get; set; }
		public Selectable selectOnLeft { get; set; }
		public Selectable selectOnRight { get; set; }
		public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
	}

	[Serializable]
	public class AnimationTriggers
	{
		public string normalTrigger { get; set; } = "Normal";
		public string highlightedTrigger { get; set; } = "Highlighted";
		public string pressedTrigger { get; set; } = "Pressed";
		public string disabledTrigger { get; set; } = "Disabled";
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }
		protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

		static readonly List<Selectable> all = new List<Selectable>();
		public static List<Selectable> allSelectables => all;

		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;
		[SerializeField] Transition m_Transition = Transition.ColorTint;
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;

		public bool interactable { get => m_Interactable; set => m_Interactable = value; }
		public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
		public Transition transition { get => m_Transition; set => m_Transition = value; }
		public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
		public SpriteState spriteState { get; set; }
		public AnimationTriggers animationTriggers { get; set; } = new AnimationTriggers();
		public Navigation navigation { get; set; } = Navigation.defaultNavigation;
		public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
		public Animator animator => GetComponent<Animator>();
		/// <summary>
		/// Only Normal or Disabled here; Unity's Selectable also reports Highlighted, Pressed and
		/// Selected from pointer and selection events.
		/// </summary>
		protected SelectionState currentSelectionState => IsInteractable() ? SelectionState.Normal : SelectionState.Disabled;

		protected override void Awake()
		{
			if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
		}
		protected override void OnEnable() { all.Add(this); }
		protected override void OnDisable() { all.Remove(this); }

		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (var t = transform; t != null; t = t.parent)
			{
				var g = t.GetComponent<CanvasGroup>();
				if (g != null && g.enabled && !g.interactable) return false;
				if (g != null && g.ignoreParentGroups) break;
			}
			return true;
		}
		/// <summary>
		/// Always false in this stub, where Unity tracks whether the pointer is inside or pressed.
		/// </summary>
		protected bool IsHighlighted() => false;
		protected bool IsPressed() => false;
		public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
		/// <summary>
		/// These give null here, while Unity searches the enabled selectables in that direction.
		/// </summary>
		public Selectable FindSelectableOnLeft() => null;
		public Selectable FindSelectableOnRight() => null;
		public Selectable FindSelectableOnUp() => null;
		public Selectable FindSelectableOnDown() => null;
		/// <summary>
		/// Empty, so no colour tint, sprite swap or animation trigger is ever applied, unlike
		/// Unity.
		/// </summary>
		protected virtual void DoStateTransition(SelectionState state, bool instant) { }
		protected virtual void InstantClearState() { }

		/// <summary>
		/// These handlers do nothing here; in Unity they update the selection state, and a pointer
		/// press also selects the object.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
		public virtual void OnMove(AxisEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

		void Press()
		{
			if (!IsActive() || !IsInteractable()) return;
			m_OnClick.Invoke();
		}
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			Press();
		}
		public virtual void OnSubmit(BaseEventData eventData) => Press();
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public enum ToggleTransition { None, Fade }
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;
		[SerializeField] ToggleGroup m_Group;
		public ToggleTransition toggleTransition = ToggleTransition.Fade;
		public Graphic graphic;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public ToggleGroup group
		{
			get => m_Group;
			set
			{
				m_Group?.UnregisterToggle(this);
				m_Group = value;
				if (value != null && IsActive()) value.RegisterToggle(this);
				if (value != null && m_IsOn && IsActive()) value.NotifyToggleOn(this);
			}
		}

		public bool isOn
		{
			get => m_IsOn;
			set => Set(value, true);
		}

		public void SetIsOnWithoutNotify(bool value) => Set(value, false);

		void Set(bool value, bool notify)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (m_Group != null && IsActive())
			{
				if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this);
				}
			}
			// The alpha changes at once whatever toggleTransition says; Unity cross-fades it
			// unless the transition is None.
			if (graphic != null) graphic.canvasRenderer.SetAlpha(m_IsOn ? 1f : 0f);
			if (notify) onValueChanged.Invoke(m_IsOn);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_Group?.RegisterToggle(this);
		}
		protected override void OnDisable()
		{
			m_Group?.UnregisterToggle(this);
			base.OnDisable();
		}

		void InternalToggle()
		{
			if (!IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) InternalToggle();
		}
		public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
	}

	public class ToggleGroup : UIBehaviour
	{
		readonly List<Toggle> toggles = new List<Toggle>();
		[SerializeField] bool m_AllowSwitchOff;
		public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

		/// <summary>
		/// Turns the others off through isOn, so each still invokes its onValueChanged even when
		/// the caller used SetIsOnWithoutNotify, and a toggle outside the group is not rejected;
		/// Unity passes the no-notify choice on and throws for a toggle not in the group.
		/// </summary>
		public void NotifyToggleOn(Toggle toggle)
		{
			foreach (var t in toggles.ToArray())
				if (t != toggle) t.isOn = false;
		}
		public void UnregisterToggle(Toggle toggle) => toggles.Remove(toggle);
		public void RegisterToggle(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
		public bool AnyTogglesOn() => toggles.Exists(t => t.isOn);
		public IEnumerable<Toggle> ActiveToggles() => toggles.FindAll(t => t.isOn);
		public void SetAllTogglesOff()
		{
			bool old = m_AllowSwitchOff;
			m_AllowSwitchOff = true;
			foreach (var t in toggles.ToArray()) t.isOn = false;
			m_AllowSwitchOff = old;
		}
	}

	public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
	{
		public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] protected float m_Value;
		[SerializeField] RectTransform m_FillRect;
		[SerializeField] RectTransform m_HandleRect;
		[SerializeField] Direction m_Direction;
		public SliderEvent onValueChanged = new SliderEvent();
		Vector2 m_Offset;

		public RectTransform fillRect { get => m_FillRect; set => m_FillRect = value; }
		public RectTransform handleRect { get => m_HandleRect; set => m_HandleRect = value; }
		public Direction direction { get => m_Direction; set => m_Direction = value; }
		public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
		public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }
		public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }
		public float normalizedValue
		{
			get => Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value);
			set => this.value = Mathf.Lerp(minValue, maxValue, value);
		}
		public virtual void SetValueWithoutNotify(float input) => Set(input, false);

		/// <summary>
		/// Only the stored value changes: the fill and handle rectangles are not moved, unlike
		/// Unity's slider, which updates them on each set.
		/// </summary>
		protected virtual void Set(float input, bool sendCallback)
		{
			float v = Mathf.Clamp(input, minValue, maxValue);
			if (wholeNumbers) v = Mathf.Round(v);
			if (m_Value == v) return;
			m_Value = v;
			if (sendCallback) onValueChanged.Invoke(v);
		}

		bool MayDrag(PointerEventData eventData) => IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;

		// As the engine does: a press on the handle keeps its offset, elsewhere the value jumps to the pointer.
		public override void OnPointerDown(PointerEventData eventData)
		{
			if (!MayDrag(eventData)) return;
			m_Offset = Vector2.zero;
			if (m_HandleRect != null && RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, eventData.position, eventData.enterEventCamera))
				RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleRect, eventData.position, eventData.pressEventCamera, out m_Offset);
			else UpdateDrag(eventData);
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (MayDrag(eventData)) UpdateDrag(eventData);
		}

		// The pointer's place along the handle's area (else the fill's), in the slider's direction, gives the value.
		void UpdateDrag(PointerEventData eventData)
		{
			var area = (m_HandleRect != null ? m_HandleRect.parent : m_FillRect?.parent) as RectTransform;
			int axis = m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;
			if (area == null || area.rect.size[axis] <= 0f) return;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, eventData.pressEventCamera, out var local);
			float t = Mathf.Clamp01((local - area.rect.position - m_Offset)[axis] / area.rect.size[axis]);
			normalizedValue = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom ? 1f - t : t;
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }
	}

	public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler
	{
		public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
		[Serializable] public class ScrollEvent : UnityEvent<float> { }

		[SerializeField] float m_Value;
		public ScrollEvent onValueChanged = new ScrollEvent();
		public RectTransform handleRect { get; set; }
		public Direction direction { get; set; }
		public float size { get; set; } = 0.2f;
		public int numberOfSteps { get; set; }
		public float value
		{
			get => m_Value;
			// numberOfSteps is ignored; Unity's scrollbar rounds the value to those steps.
			set { float v = Mathf.Clamp01(value); if (m_Value == v) return; m_Value = v; onValueChanged.Invoke(v); }
		}
		public virtual void OnBeginDrag(PointerEventData eventData) { }
		/// <summary>
		/// Empty, so dragging never changes the value; Unity moves it with the pointer.
		/// </summary>
		public virtual void OnDrag(PointerEventData eventData) { }
	}

	public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public enum InputType { Standard, AutoCorrect, Password }
		public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
		public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[SerializeField] protected string m_Text = "";
		[SerializeField] protected Text m_TextComponent;
		[SerializeField] protected Graphic m_Placeholder;
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
		public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
		public OnChangeEvent onValueChange { get => m_OnValueChanged; set => m_OnValueChanged = value; }
		public OnValidateInput onValidateInput { get; set; }
		public Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
		public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
		public int characterLimit { get; set; }
		public ContentType contentType { get; set; }
		public InputType inputType { get; set; }
		public CharacterValidation characterValidation { get; set; }
		public LineType lineType { get; set; }
		public TouchScreenKeyboardType keyboardType { get; set; }
		public bool readOnly { get; set; }
		public bool isFocused { get; private set; }
		public bool multiLine => lineType != LineType.SingleLine;
		public bool shouldHideMobileInput { get; set; }
		public char asteriskChar { get; set; } = '*';
		public int caretPosition { get; set; }
		public int selectionAnchorPosition { get; set; }
		public int selectionFocusPosition { get; set; }
		public Color selectionColor { get; set; }
		public Color caretColor { get; set; }
		/// <summary>
		/// Always false here; Unity reports whether the last edit was cancelled.
		/// </summary>
		public bool wasCanceled => false;

		public string text
		{
			get => m_Text;
			set => SetText(value, true);
		}
		public void SetTextWithoutNotify(string value) => SetText(value, false);

		/// <summary>
		/// Only the character limit is applied; Unity also strips newlines and tabs for single-line
		/// fields and runs the character validation.
		/// </summary>
		void SetText(string value, bool notify)
		{
			value = value ?? "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			if (m_Text == value) return;
			m_Text = value;
			if (m_TextComponent != null) m_TextComponent.text = value;
			if (notify) m_OnValueChanged.Invoke(value);
		}

		/// <summary>
		/// Focus is set at once; Unity's InputField only takes focus on its next update.
		/// </summary>
		public void ActivateInputField() => isFocused = true;
		public void DeactivateInputField() => isFocused = false;
		public void MoveTextEnd(bool shift) => caretPosition = m_Text.Length;
		public void MoveTextStart(bool shift) => caretPosition = 0;
		public void ForceLabelUpdate() { if (m_TextComponent != null) m_TextComponent.text = m_Text; }
		public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();
		public virtual void OnSubmit(BaseEventData eventData) => ActivateInputField();

		// Host side: what a player typing and confirming does.
		internal void Type(string value)
		{
			ActivateInputField();
			text = value;
			DeactivateInputField();
			m_OnEndEdit.Invoke(m_Text);
		}
	}
}
