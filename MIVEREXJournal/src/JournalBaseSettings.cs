/*
 * Holds the journal's configurable texts and an experience amount as serialized fields exposed
 * through read-only properties. JournalBaseSettings wraps them as an asset through BaseSettings.
 */
using System;
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Journal
{
    [Serializable]
    public class JournalSettings
    {
        [SerializeField] private string unknownEnemyJournalText;
        [SerializeField] private string noneEnemiesJournalText;
        [SerializeField] private string unknownTempJournalText;
        [SerializeField] private int journalItemDiscoveredExp;

        public string UnknownEnemyJournalText => unknownEnemyJournalText;
        public string NoneEnemiesJournalText => noneEnemiesJournalText;
        public string UnknownTempJournalText => unknownTempJournalText;
        public int JournalItemDiscoveredExp => journalItemDiscoveredExp;
    }

    /// <summary>
    /// The asset type declares no members of its own; all of its content comes from BaseSettings
    /// and JournalSettings.
    /// </summary>
    [CreateAssetMenu(menuName = "Modules/Journal/Settings")]
    public class JournalBaseSettings : BaseSettings<JournalBaseSettings, JournalSettings>
    {
    }
}
