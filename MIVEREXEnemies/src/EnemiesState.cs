/*
 * Builds a debug text report of every tracked enemy, keyed by its Transform, alongside the spawn
 * timers, spawn zones and the shared target. ToString writes one block per enemy, counts the
 * spawned ones while looping, then puts that count in front as a header line.
 */
using System.Collections.Generic;
using System.Text;
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Enemies
{
    public class EnemiesState : ModuleState
    {
        public readonly Dictionary<Transform, EnemyState> EnemyStates = new Dictionary<Transform, EnemyState>(64);
        public readonly Dictionary<string, float> EnemySpawnTimers = new Dictionary<string, float>(16);
        public readonly List<Rectangle> EnemySpawnZones = new List<Rectangle>(16);

        public Transform Target;

        public override string ToString()
        {
            // The builder is shared, so it is cleared first to keep text from its earlier use out
            // of this report.
            StringBuilder sb = GlobalStringBuilder.Builder;
            sb.Clear();

            int spawnedCount = 0;
            foreach (KeyValuePair<Transform, EnemyState> entry in EnemyStates)
            {
                EnemyState state = entry.Value;
                EnemySettings settings = EnemyDatabase.GetSettingsForEnemyID(state.EnemyID);
                
                sb.AppendLine($"Type: {state.EnemyID}");
                sb.AppendLine($"\tHP: {state.CurrentHP}/{settings.DefaultMaxHP}");
                sb.AppendLine($"\tState: {state.BehaviourState}");
                sb.AppendLine($"\tRemaining idle time: {state.IdleTimeRemainingInSeconds}");

                if (state.IsSpawned)
                {
                    spawnedCount++;
                }
            }

            // The count is only known after the loop, so the header is inserted at index 0 rather
            // than appended; three spawned enemies give "Spawned enemies: 3" as the first line.
            sb.Insert(0, $"Spawned enemies: {spawnedCount}\n");

            return sb.ToString();
        }
    }
}
