using System;

namespace Pellabex.Quaneno
{
    /// <summary>
    /// Texts of the current language, read from the SMLocale rows of the static model: a row's id
    /// is the key and it has a column per language code (en, es). A text missing in the current
    /// language falls back to English; a key without a row gives the key itself.
    /// </summary>
    public static class LocalisationManager
    {
        public delegate void LanguageSwitchedEventHandler();

        public static event LanguageSwitchedEventHandler OnLanguageSwitched;

        private static readonly string[] LANGUAGE_CODES = { "en", "es" };

        private static int languageIndex;

        public static string CurrentLanguageCode
        {
            get { return LANGUAGE_CODES[languageIndex]; }
        }

        /// <summary>
        /// Starts in the language saved by the language picker (English when none is saved).
        /// </summary>
        public static void Init()
        {
            SwitchLanguage(PlayerPrefManager.Language, false);
        }

        /// <summary>
        /// The index of a language code, or 0 (English) for an unknown code.
        /// </summary>
        public static int GetLocaleIndex(string languageCode)
        {
            return Math.Max(0, Array.IndexOf(LANGUAGE_CODES, languageCode));
        }

        /// <summary>
        /// Changes the language; with save, it is also stored as the player's choice. Texts set
        /// with SetLocale re-label themselves on OnLanguageSwitched.
        /// </summary>
        public static void SwitchLanguage(int index, bool save)
        {
            languageIndex = index >= 0 && index < LANGUAGE_CODES.Length ? index : 0;
            if (save)
            {
                PlayerPrefManager.Language = languageIndex;
            }
            OnLanguageSwitched?.Invoke();
        }

        public static string GetLocale(string key)
        {
            SMLocale locale = StaticModelManager.GetStaticModelObject<SMLocale>(key);
            if (locale == null)
            {
                return key;
            }
            string text = CurrentLanguageCode == "es" ? locale.Es : locale.En;
            return string.IsNullOrEmpty(text) ? locale.En : text;
        }

        public static string GetFormattedLocale(string key, params object[] args)
        {
            return string.Format(GetLocale(key), args);
        }
    }
}
