using System.Collections.Generic;
using System.Linq;

namespace MIVEREX.Localization
{
    /// <summary>
    /// Key to text in the current language. Callers re-read their texts on every use, so a language
    /// switch shows at once; OnLanguageChanged tells the views that cache a text.
    /// </summary>
    public static class LocalizationController
    {
        public static readonly ALVETRO.Event<string> OnLanguageChanged = new ALVETRO.Event<string>();

        private static readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> _fallbackStrings = new Dictionary<string, string>();
        private static string _currentLanguage;

        public static string CurrentLanguage => _currentLanguage;

        public static IEnumerable<string> AvailableLanguages => LocalizationDatabase.Languages.Select(table => table.language);

        /// <summary>
        /// Starts in the default language, the database's first table, which is also the fallback
        /// for keys another language lacks.
        /// </summary>
        public static void Init()
        {
            _currentLanguage = null;
            _strings.Clear();
            _fallbackStrings.Clear();

            LanguageTable defaultTable = LocalizationDatabase.Languages.FirstOrDefault();
            if (defaultTable != null)
            {
                LoadTable(defaultTable, _fallbackStrings);
                _currentLanguage = defaultTable.language;
            }
        }

        public static void Deinit()
        {
            _strings.Clear();
            _fallbackStrings.Clear();
            _currentLanguage = null;
            OnLanguageChanged.Clear();
        }

        /// <summary>
        /// Looks in the current language, then in the default one; a key found in neither gives the
        /// key itself, and an empty key an empty text.
        /// </summary>
        public static string GetLocalizedString(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            if (_strings.TryGetValue(key, out string text) || _fallbackStrings.TryGetValue(key, out text))
            {
                return text;
            }

            return key;
        }

        /// <summary>
        /// Switching to the current language does nothing. A language without a table of its own
        /// shows the default language's texts.
        /// </summary>
        public static void SetLanguage(string language)
        {
            if (string.IsNullOrEmpty(language) || language == _currentLanguage)
            {
                return;
            }

            _strings.Clear();
            LanguageTable table = LocalizationDatabase.Languages.FirstOrDefault(t => t.language == language);
            if (table != null)
            {
                LoadTable(table, _strings);
            }

            _currentLanguage = language;
            OnLanguageChanged.Invoke(language);
        }

        private static void LoadTable(LanguageTable table, Dictionary<string, string> target)
        {
            foreach (LocalizedString entry in table.entries)
            {
                target[entry.key] = entry.value;
            }
        }
    }
}
