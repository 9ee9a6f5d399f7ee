/*
 * Shows a language picker. The Factory makes the view the popup layer's active view, and Show
 * activates it and sets its title. The buttons only raise events: SelectedLanguage with the key,
 * or CloseClick. The view changes no language itself; Close destroys it.
 */
using System;
using Pellabex.UI;
using TMPro;
using UnityEngine;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Language picker opened from the settings popup. Each language button passes its language
	/// key (as LocalisationManager.GetLocaleIndex takes it) to OnLanguageClick.
	/// </summary>
	public class SwitchLanguageView : ViewBase
	{
		public event Action CloseClick;
		public event Action<string> SelectedLanguage;

		[SerializeField] private TextMeshProUGUI titleText;

		public override ViewType ViewType
		{
			get { return ViewType.SwitchLanguage; }
		}

		public void Show()
		{
			gameObject.SetActive(true);
			titleText.SetLocale("language_label", true);
		}

		public void Close()
		{
			Destroy(gameObject);
		}

		public void OnLanguageClick(string languageKey)
		{
			if (SelectedLanguage != null)
				SelectedLanguage(languageKey);
		}

		public void OnCloseClick()
		{
			if (CloseClick != null)
				CloseClick();
		}

		public class Factory : Zenject.GameObjectFactory<SwitchLanguageView>, IViewFactory
		{
			[Zenject.Inject("PopupLayer")]
			private IViewContainer parent;

			public override SwitchLanguageView Create()
			{
				SwitchLanguageView view = base.Create();
				parent.SetActiveView(view);
				return view;
			}

			/// <summary>
			/// Build serves IViewFactory callers. It goes through Create, so the view lands in the
			/// popup layer there too.
			/// </summary>
			public IView Build()
			{
				return Create();
			}
		}
	}
}
