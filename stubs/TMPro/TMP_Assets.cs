// Stand-in for TextMeshPro's assets, input field and event manager (plain: values and events kept).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Asset : ScriptableObject
	{
		public int hashCode;
		public Material material;
		public int materialHashCode;
	}

	public class TMP_FontAsset : TMP_Asset
	{
		public List<TMP_FontAsset> fallbackFontAssets = new List<TMP_FontAsset>();
		/// <summary>
		/// Always true in this stub. TextMeshPro checks the font's character table and its
		/// fallbacks, and reports false for a missing glyph.
		/// </summary>
		public bool HasCharacter(char character) => true;
		public bool HasCharacters(string text) => true;
	}

	public class TMP_SpriteAsset : TMP_Asset
	{
		public Texture spriteSheet;
		public List<TMP_SpriteAsset> fallbackSpriteAssets = new List<TMP_SpriteAsset>();
		public static TMP_SpriteAsset defaultSpriteAsset => null;
	}

	public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
		public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SelectionEvent : UnityEvent<string> { }
		[Serializable] public class TextSelectionEvent : UnityEvent<string, int, int> { }
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[SerializeField] protected string m_Text = "";
		[SerializeField] protected TMP_Text m_TextComponent;
		[SerializeField] protected Graphic m_Placeholder;

		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
		public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
		public SelectionEvent onSelect { get; set; } = new SelectionEvent();
		public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
		public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
		public OnValidateInput onValidateInput { get; set; }
		public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
		public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
		public int characterLimit { get; set; }
		public ContentType contentType { get; set; }
		public LineType lineType { get; set; }
		public CharacterValidation characterValidation { get; set; }
		public TouchScreenKeyboardType keyboardType { get; set; }
		public bool readOnly { get; set; }
		public bool richText { get; set; } = true;
		public bool isFocused { get; private set; }
		public bool shouldHideMobileInput { get; set; }
		public bool resetOnDeActivation { get; set; } = true;
		public int caretPosition { get; set; }
		public int stringPosition { get; set; }
		public float pointSize { get; set; } = 36f;
		public TMP_FontAsset fontAsset { get; set; }

		public string text
		{
			get => m_Text;
			set => SetText(value, true);
		}
		public void SetTextWithoutNotify(string value) => SetText(value, false);

		void SetText(string value, bool notify)
		{
			value = value ?? "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			if (m_Text == value) return;
			m_Text = value;
			if (m_TextComponent != null) m_TextComponent.text = value;
			if (notify) onValueChanged.Invoke(value);
		}

		public void ActivateInputField() { isFocused = true; onSelect.Invoke(m_Text); }
		public void DeactivateInputField() { if (!isFocused) return; isFocused = false; onDeselect.Invoke(m_Text); }
		/// <summary>
		/// clearSelection is ignored. TextMeshPro uses it to decide whether the selection is
		/// cleared.
		/// </summary>
		public void DeactivateInputField(bool clearSelection) => DeactivateInputField();
		/// <summary>
		/// shift is ignored and only the caret moves. In TextMeshPro a true shift extends the
		/// selection to the end.
		/// </summary>
		public void MoveTextEnd(bool shift) => caretPosition = m_Text.Length;
		public void MoveTextStart(bool shift) => caretPosition = 0;
		public void ForceLabelUpdate() { if (m_TextComponent != null) m_TextComponent.text = m_Text; }
		public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();
		public virtual void OnSubmit(BaseEventData eventData) => onSubmit.Invoke(m_Text);

		// Host side: what a player typing and confirming does.
		internal void Type(string value)
		{
			ActivateInputField();
			text = value;
			onEndEdit.Invoke(m_Text);
			onSubmit.Invoke(m_Text);
			DeactivateInputField();
		}
	}

	public class FastAction<A>
	{
		readonly List<Action<A>> list = new List<Action<A>>();
		public void Add(Action<A> rhs) { if (!list.Contains(rhs)) list.Add(rhs); }
		public void Remove(Action<A> rhs) => list.Remove(rhs);
		public void Call(A a) { foreach (var d in list.ToArray()) d(a); }
	}

	public class FastAction<A, B>
	{
		readonly List<Action<A, B>> list = new List<Action<A, B>>();
		public void Add(Action<A, B> rhs) { if (!list.Contains(rhs)) list.Add(rhs); }
		public void Remove(Action<A, B> rhs) => list.Remove(rhs);
		public void Call(A a, B b) { foreach (var d in list.ToArray()) d(a, b); }
	}

	public static class TMPro_EventManager
	{
		public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();
		public static readonly FastAction<bool, Material> MATERIAL_PROPERTY_EVENT = new FastAction<bool, Material>();
		public static readonly FastAction<bool, UnityEngine.Object> FONT_PROPERTY_EVENT = new FastAction<bool, UnityEngine.Object>();
		public static void ON_TEXT_CHANGED(UnityEngine.Object obj) => TEXT_CHANGED_EVENT.Call(obj);
	}
}
