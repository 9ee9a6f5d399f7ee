using System.Collections.Generic;
using Pellabex.Quaneno;
using TMPro;

/// <summary>
/// The game's locale additions to TextMeshPro texts. SetLocale shows the text of a locale key
/// (upper-cased when asked, then formatted with the parameters; a LocaleParam gives its text)
/// and shows it again in the new language whenever the language is switched, until
/// LMChangeLanguageEventunregister is called (TMP_Locale_Events does so when the text is
/// destroyed). In the global namespace, like a member of the text, because some callers name
/// TMPro types fully without importing TMPro.
/// </summary>
public static class TMP_TextLocaleExtensions
{
	static readonly Dictionary<TMP_Text, LocalisationManager.LanguageSwitchedEventHandler> languageHandlers =
		new Dictionary<TMP_Text, LocalisationManager.LanguageSwitchedEventHandler>();

	public static void SetLocale(this TMP_Text text, string key)
	{
		SetLocale(text, key, false);
	}

	public static void SetLocale(this TMP_Text text, string key, params object[] args)
	{
		SetLocale(text, key, false, args);
	}

	public static void SetLocale(this TMP_Text text, string key, bool upperCase, params object[] args)
	{
		text.LMChangeLanguageEventunregister();

		LocalisationManager.LanguageSwitchedEventHandler relabel = () => text.text = GetLocaleText(key, upperCase, args);
		relabel();
		languageHandlers.Add(text, relabel);
		LocalisationManager.OnLanguageSwitched += relabel;

		TMP_Locale_Events events = text.GetComponent<TMP_Locale_Events>() ?? text.gameObject.AddComponent<TMP_Locale_Events>();
		events.init(text);
	}

	public static void LMChangeLanguageEventunregister(this TMP_Text text)
	{
		LocalisationManager.LanguageSwitchedEventHandler relabel;
		if (languageHandlers.TryGetValue(text, out relabel))
		{
			LocalisationManager.OnLanguageSwitched -= relabel;
			languageHandlers.Remove(text);
		}
	}

	static string GetLocaleText(string key, bool upperCase, object[] args)
	{
		string locale = LocalisationManager.GetLocale(key);
		if (upperCase)
		{
			locale = locale.ToUpperInvariant();
		}
		if (args.Length == 0)
		{
			return locale;
		}
		object[] values = new object[args.Length];
		for (int i = 0; i < args.Length; i++)
		{
			LocaleParam param = args[i] as LocaleParam;
			values[i] = param != null ? param.GetText() : args[i];
		}
		return string.Format(locale, values);
	}
}
