using System;
using System.Collections.Generic;
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Localization
{
    [Serializable]
    public class LocalizedString
    {
        public string key;
        public string value;
    }

    /// <summary>
    /// One language's string table.
    /// </summary>
    [Serializable]
    public class LanguageTable
    {
        public string language;
        public List<LocalizedString> entries = new List<LocalizedString>();
    }

    /// <summary>
    /// The string tables shipped with the game; the first table is the default language.
    /// </summary>
    [CreateAssetMenu(fileName = "LocalizationDatabase", menuName = "Modules/Localization/LocalizationDatabase")]
    public class LocalizationDatabase : ScriptableSingleton<LocalizationDatabase>
    {
        [SerializeField]
        private List<LanguageTable> languages = new List<LanguageTable>();

        public static IReadOnlyList<LanguageTable> Languages => Instance.languages;
    }
}
