/*
 * Holds the enemy settings array in a single ScriptableObject asset and exposes static lookups
 * over it: a cached list of every enemy ID, a dictionary from ID to settings, and a search for the
 * spawn rule that matches a day and day period. InitializeSettingsMap must run before
 * GetSettingsForEnemyID, which reads the dictionary it builds. The spawn controller relies on all
 * three lookups.
 */
using UnityEngine;
using ALVETRO;
using System.Collections.Generic;
using NaughtyAttributes;
using MIVEREX.DayNightCycle;

namespace MIVEREX.Enemies
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(menuName = "Modules/Enemies/Database")]
    public class EnemyDatabase : ScriptableSingleton<EnemyDatabase>
    {
        /// <summary>
        /// Each entry's EnemyID becomes a dictionary key in InitializeSettingsMap, and
        /// Dictionary.Add throws on a repeated key, so IDs must be unique.
        /// </summary>
        [SerializeField] private EnemySettings[] enemySettings;
        
        
        public static IReadOnlyList<string> AllEnemyIDs
        {
            get
            {
                // The cached list is rebuilt only when it is missing or its count no longer
                // matches the array length; otherwise the same list instance is returned on every
                // call.
                if (allEnemyIDs == null || allEnemyIDs.Count != Instance.enemySettings.Length)
                {
                    if (allEnemyIDs == null)
                    {
                        allEnemyIDs = new List<string>(Instance.enemySettings.Length);
                    }

                    allEnemyIDs.Clear();

                    for (int i = 0; i < Instance.enemySettings.Length; i++)
                    {
                        allEnemyIDs.Add(Instance.enemySettings[i].EnemyID);
                    }
                }

                return allEnemyIDs;
            }
        }

        /// <summary>
        /// Reads the map filled by InitializeSettingsMap; an ID absent from it logs an error and
        /// yields null.
        /// </summary>
        public static EnemySettings GetSettingsForEnemyID(string enemyID)
        {
            if (enemySettingsMap.TryGetValue(enemyID, out EnemySettings settings))
            {
                return settings;
            }

            Debug.LogError($"Unknown enemy ID {enemyID}");
            return null;
        }

        /// <summary>
        /// Returns the first entry, for the matching day period, whose inclusive MinDay..MaxDay
        /// range contains day. For example, ranges 1–3 and 3–5 with day 3 yield the 1–3 entry. With
        /// no match the result is false and spawnSettings stays null.
        /// </summary>
        public static bool TryGetSpawnSettings(EnemySettings settings, int day, DayPeriod dayPeriod, out SpawnSettings spawnSettings)
        {
            spawnSettings = null;

            foreach (SpawnPerDaySettings perDaySettings in settings.SpawnDaySettingsPerDayPeriod)
            {
                if (perDaySettings.DayPeriod == dayPeriod)
                {
                    foreach (SpawnSettings settings2 in perDaySettings.DayRanges)
                    {
                        if (day >= settings2.MinDay && day <= settings2.MaxDay)
                        {
                            spawnSettings = settings2;
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        
        public static void InitializeSettingsMap()
        {
            // Replaces any previous map, so calling again after the array changes rebuilds it from
            // scratch.
            enemySettingsMap = new Dictionary<string, EnemySettings>(Instance.enemySettings.Length);
            
            for (int i = 0; i < Instance.enemySettings.Length; i++)
            {
                enemySettingsMap.Add(Instance.enemySettings[i].EnemyID, Instance.enemySettings[i]);
            }
        }

        private static Dictionary<string /*Enemy ID*/, EnemySettings> enemySettingsMap;
        private static List<string> allEnemyIDs;
    }
}
