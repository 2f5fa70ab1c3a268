using System;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Localization;
using UnityEngine;

namespace MIVEREX.Hints
{
    /// <summary>
    /// The localization key of each fixed hint the code shows by type.
    /// </summary>
    [CreateAssetMenu(menuName = "Modules/Hints/Database")]
    public class HintsDatabase : ScriptableSingleton<HintsDatabase>
    {
        public enum HintType
        {
            CommonCarryingFull,
        }

        public enum PlayerResourceType
        {
            Food,
            Hunger,
            Health,
        }

        [Serializable]
        public class HintEntry
        {
            public HintType Type;
            [LocalizationKeyReference] public string TextKey;
        }

        [SerializeField] private List<HintEntry> hints = new List<HintEntry>();

        /// <summary>
        /// The localized text, or an empty string for a type with no entry.
        /// </summary>
        public static string GetHint(HintType type)
        {
            HintEntry entry = Instance.hints.Find(h => h.Type == type);
            return entry == null ? string.Empty : LocalizationController.GetLocalizedString(entry.TextKey);
        }
    }
}
