/*
 * A Text component that shows localised strings looked up by key, with an optional case change
 * before display. Awake shows locKey's string when a key is set. The SetLocaleKey overloads look
 * up another key and format it when arguments are given. Every path ends in SetText.
 */
using UnityEngine;
using Pellabex.Quaneno;
using UnityEngine.UI;
using System.Globalization;
using Pellabex.Extensions;

namespace Pellabex.UI
{
	public class LocalisedText : Text
	{
		public bool allowEmpty;
		public string locKey;
		public TextCase textCase;

		protected override void Awake()
		{
			base.Awake();

			if (!string.IsNullOrEmpty(this.locKey))
			{
				this.SetText(LocalisationManager.GetLocale(this.locKey));
			}
		}

		public void SetLocaleKey(string key, params object[] p)
		{
			// An empty argument array falls back to the plain lookup.
			this.SetText(p.Length > 0 ? LocalisationManager.GetFormattedLocale(key, p) : LocalisationManager.GetLocale(key));
		}

		public void SetLocaleKey(string key)
		{
			this.SetText(LocalisationManager.GetLocale(key));
		}

		public void SetText(string content)
		{
			// When allowEmpty is false and content is empty, the label shows the stored locKey,
			// not a key just passed to SetLocaleKey, and a warning is logged.
			if ( !allowEmpty && string.IsNullOrEmpty ( content ) )
			{
				text = locKey;
				Debug.LogWarning ( string.Format ( "Missing string for LocalisedText: {0}. Key: {1}", name, locKey ) );
			}
			else
			{
				switch (this.textCase)
				{
				case TextCase.Lower:
					content = content.ToLower(CultureInfo.InvariantCulture);
					break;
				case TextCase.Upper:
					content = content.ToUpper(CultureInfo.InvariantCulture);
					break;
				case TextCase.Title:
					content = content.ToTitleCase(CultureInfo.InvariantCulture);
					break;
				}

				text = content;
			}
		}

		/// <summary>
		/// The cases we can set a piece of text to
		/// </summary>
		public enum TextCase
		{
			None,
			Upper,
			Lower,
			Title
		}
	}
}
