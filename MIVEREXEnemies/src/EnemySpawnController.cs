/*
 * Drives enemy spawning and despawning around the player's target each frame. Init builds fresh
 * spawner state, seeds one spawn timer per database enemy from the current day's spawn interval,
 * gathers every EnemySpawnZone in the scene including inactive ones, and subscribes to day period
 * changes, which zero the per-enemy successful spawn counters. Update runs only when the spawner
 * is not paused and a target exists. It counts down timers for enemies allowed by the zones
 * containing the target and spawns offscreen batches when a timer runs out. It then queues
 * offscreen enemies for despawn and hides or shows unspawned ones by schedule. Queued enemies are
 * despawned only after those passes over EnemyStates finish.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.CameraSystem;
using MIVEREX.DayNightCycle;
using MIVEREX.Time;
using UnityEngine;

namespace MIVEREX.Enemies
{
    using Input = UnityEngine.Input;
    public static class EnemySpawnController
    {
        public class EnemiesSpawnerState : ModuleState
        {
            public override string ToString()
            {
                return string.Empty;
            }

            public readonly Dictionary<string /*Enemy ID*/, float> EnemySpawnTimers = new Dictionary<string, float>(16);
            public readonly List<EnemySpawnZone> EnemySpawnZones = new List<EnemySpawnZone>(16);
            
        }

        /// <summary>
        /// Replaced by a new instance on each Init, which starts with empty timers and zones.
        /// </summary>
        private static EnemiesSpawnerState _enemiesSpawnerState;
        
        private static Dictionary<string /*Enemy ID*/, float> EnemySpawnTimers => _enemiesSpawnerState.EnemySpawnTimers;
        public static List<EnemySpawnZone> EnemySpawnZones => _enemiesSpawnerState.EnemySpawnZones;
        
        /// <summary>
        /// Counts successful spawns per enemy since the last day period start, checked against
        /// SpawnSettings.SuccessfulSpawnCap. It lives outside the state object, so only Deinit or a
        /// period start empties it.
        /// </summary>
        private static readonly Dictionary<string /*Enemy ID*/, int /*Current count*/> _currentSuccessfulSpawnCounters = new Dictionary<string, int>(8);
        /// <summary>
        /// Filled by UpdateDespawnTimers and emptied at the end of each Update.
        /// </summary>
        private static readonly List<Transform> _enemiesToDespawn = new List<Transform>(4);
        /// <summary>
        /// Reused every frame and cleared before each fill instead of allocating a new list.
        /// </summary>
        private static readonly List<string> _spawnableEnemies = new List<string>(4);
        
        /// <summary>
        /// _settings and the new state must be in place before ResetSpawnTimers, which writes into
        /// the state's timer dictionary. The database map must already be built, because
        /// ResetSpawnTimers calls GetSettingsForEnemyID.
        /// </summary>
        public static void Init(EnemiesSettings enemySettings)
        {
            _settings = enemySettings;
            _enemiesSpawnerState = new EnemiesSpawnerState();
            
            ResetSpawnTimers();
            
            var foundEnemySpawnZones = GameObject.FindObjectsByType<EnemySpawnZone>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            EnemySpawnZones.AddRange(foundEnemySpawnZones);

            foreach (string enemyId in EnemyDatabase.AllEnemyIDs)
            {
                // TryAdd leaves an existing count untouched if the dictionary still holds keys
                // from an earlier Init.
                _currentSuccessfulSpawnCounters.TryAdd(enemyId, 0);
            }

            _isSpawnerPaused = false;
            
            DayNightCycleController.OnDayPeriodStarted.AddListener(OnDayPeriodStarted);
        }

        public static void Deinit()
        {
            EnemySpawnTimers.Clear();
            _currentSuccessfulSpawnCounters.Clear();
            _enemiesToDespawn.Clear();
        }

        public static void Reinitialize()
        {
        }

        public static void Update()
        {
            if (_isSpawnerPaused)
            {
                return;
            }
            
            // Without a target there is no position to test the zones against or to place spawns
            // around.
            if (EnemyController.Target == null)
            {
                return;
            }
            
            _spawnableEnemies.Clear();
            
            // Timers advance only while the target stands in at least one zone. Enemies not listed
            // by any containing zone keep their timers frozen.
            if (GetSpawnableEnemiesFromSpawnZones(EnemyController.Target.position, _spawnableEnemies))
            {
                UpdateSpawnTimers(_spawnableEnemies);
            }
            
            // Despawn marking runs whether or not the target is in a zone, so enemies still time
            // out after the target leaves every zone.
            UpdateDespawnTimers();
            
            UpdateDayTimeEnemies();
            
            foreach (Transform enemyTransform in _enemiesToDespawn)
            {
                EnemyController.DespawnEnemy(enemyTransform);
            }
            
            _enemiesToDespawn.Clear();
        }

        private static void OnDayPeriodStarted(DayPeriod dayPeriod)
        {
            ResetSuccessfulSpawnCounters();
        }

        private static void ResetSuccessfulSpawnCounters()
        {
            foreach (string enemyID in EnemyDatabase.AllEnemyIDs)
            {
                if (_currentSuccessfulSpawnCounters.ContainsKey(enemyID))
                {
                    _currentSuccessfulSpawnCounters[enemyID] = 0;
                }
            }
        }

        /// <summary>
        /// Only enemy states that are not spawned are considered here. Such a state switches
        /// between hidden and shown by schedule, and only while it is off screen, so no switch
        /// happens in view.
        /// </summary>
        private static void UpdateDayTimeEnemies()
        {
            int currentDay = DayNightCycleController.CurrentDay;
            DayPeriod currentDayPeriod = DayNightCycleController.GetCurrentDayPeriod();
            
            foreach (KeyValuePair<Transform,EnemyState> kv in EnemyController.EnemyStates)
            {
                EnemyState enemyState = kv.Value;
                if (!enemyState.IsSpawned)
                {
                    if (!CameraController.IsTargetOnScreen(EnemyController.Target.position, enemyState.Collider.bounds))
                    {
                        bool shouldBeActive = EnemyCanBeSpawned(EnemyDatabase.GetSettingsForEnemyID(enemyState.EnemyID), currentDayPeriod, currentDay);
                        if (shouldBeActive && enemyState.IsHidden)
                        {
                            EnemyController.ShowEnemy(enemyState);
                        }
                        else if (!shouldBeActive && !enemyState.IsHidden)
                        {
                            EnemyController.HideEnemy(enemyState);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends, without duplicates, the IDs of every zone containing targetPosition and returns
        /// whether any zone contained it. isAnyInAnyZone is always true, so the |= sets
        /// wasInAnyZone once a containing zone is found. For example, zones A{X,Y} and B{Y,Z} that
        /// both contain the point give X, Y, Z and true.
        /// </summary>
        public static bool GetSpawnableEnemiesFromSpawnZones(Vector3 targetPosition, List<string> enemyIDs)
        {
            bool isAnyInAnyZone = true;

            bool wasInAnyZone = false;
            
            foreach (EnemySpawnZone spawnZone in EnemySpawnZones)
            {
                if (spawnZone.IsPositionInArea(targetPosition))
                {
                    wasInAnyZone |= isAnyInAnyZone;

                    foreach (EnemyID enemyIDStruct in spawnZone.SpawnableEnemyIDs)
                    {
                        if (!enemyIDs.Contains(enemyIDStruct.ID))
                        {
                            enemyIDs.Add(enemyIDStruct.ID);
                        }
                    }
                }
            }

            return wasInAnyZone;
        }
        
        /// <summary>
        /// Applies the same matching as EnemyDatabase.TryGetSpawnSettings but only reports whether
        /// any inclusive day range for the period contains currentDay. An enemy with no entry for
        /// the period is never allowed during it.
        /// </summary>
        private static bool EnemyCanBeSpawned(EnemySettings settings, DayPeriod dayPeriod, int currentDay)
        {
            foreach (SpawnPerDaySettings perDaySettings in settings.SpawnDaySettingsPerDayPeriod)
            {
                if (perDaySettings.DayPeriod == dayPeriod)
                {
                    for (int i = 0; i < perDaySettings.DayRanges.Count; i++)
                    {
                        if (currentDay >= perDaySettings.DayRanges[i].MinDay && currentDay <= perDaySettings.DayRanges[i].MaxDay)
                        {
                            return true;
                        }
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// Processes only enemies that the containing zones allow and the current schedule permits.
        /// A positive timer counts down by game delta time. Once it reaches zero or below, a spawn
        /// attempt happens on that frame and the timer restarts at the rule's interval.
        /// </summary>
        private static void UpdateSpawnTimers(List<string> spawnableEnemies)
        {
            foreach (string enemyID in EnemyDatabase.AllEnemyIDs)
            {
                if (spawnableEnemies.Contains(enemyID))
                {
                    // The indexer relies on ResetSpawnTimers having created an entry for every
                    // database ID.
                    float spawnTime = EnemySpawnTimers[enemyID];

                    EnemySettings settings = EnemyDatabase.GetSettingsForEnemyID(enemyID);
                    
                    int currentDay = DayNightCycleController.CurrentDay;
                    DayPeriod currentDayPeriod = DayNightCycleController.GetCurrentDayPeriod();

                    if (EnemyCanBeSpawned(settings, currentDayPeriod, currentDay))
                    {
                        // A timer at or below zero triggers the attempt now; any negative
                        // remainder is discarded when the timer is reset.
                        if (spawnTime > 0.0f)
                        {
                            spawnTime -= GameTimeController.DeltaTime;
                            EnemySpawnTimers[enemyID] = spawnTime;
                        }
                        else
                        {
                            bool spawnSettingsFound = EnemyDatabase.TryGetSpawnSettings(settings, currentDay, currentDayPeriod, out SpawnSettings spawnSettings);

                            if (!spawnSettingsFound)
                            {
                                EnemySpawnTimers[enemyID] = spawnSettings.SpawnIntervalInSeconds;
                            }
                            else
                            {
                                // SpawnChance is compared against a roll of 0..99, so it acts as a
                                // percentage. For example, 30 succeeds on rolls 0..29, which is 30
                                // in 100.
                                if (UnityEngine.Random.Range(0, 100) < spawnSettings.SpawnChance)
                                {
                                    // Range on ints excludes its maximum, hence the + 1.
                                    int spawnCount = UnityEngine.Random.Range(spawnSettings.MinSpawnCount, spawnSettings.MaxSpawnCount + 1);

                                    for (int i = 0; i < spawnCount; i++)
                                    {
                                        // Ends the batch once this enemy has reached its cap for
                                        // the current day period. For example, with cap 5, count 4
                                        // and a batch of 3, at most one more spawns.
                                        if (_currentSuccessfulSpawnCounters[enemyID] >= spawnSettings.SuccessfulSpawnCap)
                                        {
                                            break;
                                        }

                                        // A random point around the origin, normalized and then
                                        // flattened, gives a horizontal direction. A zero result
                                        // falls back to forward, so the offscreen position always
                                        // has a direction to work from.
                                        Vector3 directionFromTarget = MathExtensions.GetRandomPointAroundPosition(Vector3.zero, 1.0f)
                                            .normalized;
                                        directionFromTarget.y = 0.0f;

                                        if (directionFromTarget == Vector3.zero)
                                        {
                                            directionFromTarget = Vector3.forward;
                                        }
                                        
                                        // The distance is drawn between the configured minimum and
                                        // maximum offscreen offsets.
                                        float distanceFromTarget = UnityEngine.Random.Range(Settings.OffscreenSpawnOffsetMin,
                                            Settings.OffscreenSpawnOffsetMax);

                                        Vector3 spawnPos = CameraController.GetOffScreenPositionInDirection(
                                            directionFromTarget, EnemyController.Target.position, distanceFromTarget);

                                        // Only successful spawns count toward the cap, so a failed
                                        // attempt leaves room for later attempts in the same
                                        // batch.
                                        if (EnemyController.TrySpawnEnemy(enemyID, spawnPos))
                                            _currentSuccessfulSpawnCounters[enemyID]++;
                                    }
                                }

                                // The interval restarts whether or not the chance roll passed.
                                EnemySpawnTimers[enemyID] = spawnSettings.SpawnIntervalInSeconds;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While an enemy is on screen, its countdown restarts at DespawnAfterTimeOffscreen. Off
        /// screen it counts down, and it is zeroed at once when the schedule no longer allows the
        /// enemy. At zero or below, its movement transform is queued for despawn. For example, an
        /// allowance of 5 seconds despawns the enemy after about 5 seconds continuously off screen.
        /// </summary>
        private static void UpdateDespawnTimers()
        {
            foreach (KeyValuePair<Transform /*movementTransform*/, EnemyState> kv in EnemyController.EnemyStates)
            {
                EnemyState enemyState = kv.Value;
                if (enemyState.IsSpawned)
                {
                    EnemySettings settings = EnemyDatabase.GetSettingsForEnemyID(enemyState.EnemyID);
                    
                    if (CameraController.IsTargetOnScreen(EnemyController.Target.position, enemyState.Collider.bounds))
                    {
                        enemyState.TimeUntilDespawnInSeconds = settings.DespawnAfterTimeOffscreen;
                    }
                    else
                    {
                        int currentDay = DayNightCycleController.CurrentDay;
                        DayPeriod currentDayPeriod = DayNightCycleController.GetCurrentDayPeriod();
                        bool canBeSpawned = EnemyCanBeSpawned(settings, currentDayPeriod, currentDay);

                        if (!canBeSpawned)
                        {
                            // Zeroing sends the enemy through the else branch below on this same
                            // frame, so it is queued immediately.
                            enemyState.TimeUntilDespawnInSeconds = 0;
                        }
                        
                        if (enemyState.TimeUntilDespawnInSeconds > 0)
                        {
                            enemyState.TimeUntilDespawnInSeconds -= GameTimeController.DeltaTime;
                        }
                        else
                        {
                            _enemiesToDespawn.Add(kv.Key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enemies with a rule matching now start at their full interval, so nothing spawns at the
        /// moment of Init. Enemies without a matching rule start at 0 and fire on the first frame
        /// they become eligible.
        /// </summary>
        private static void ResetSpawnTimers()
        {
            EnemySpawnTimers.Clear();
            
            int currentDay = DayNightCycleController.CurrentDay;
            DayPeriod currentDayPeriod = DayNightCycleController.GetCurrentDayPeriod();
            
            foreach (string enemyID in EnemyDatabase.AllEnemyIDs)
            {
                EnemySettings settings = EnemyDatabase.GetSettingsForEnemyID(enemyID);
                
                if (EnemyDatabase.TryGetSpawnSettings(settings, currentDay, currentDayPeriod, out SpawnSettings spawnSettings))
                {
                    EnemySpawnTimers.Add(enemyID, spawnSettings.SpawnIntervalInSeconds);
                }
                else
                {
                    EnemySpawnTimers.Add(enemyID, 0.0f);
                }
            }
        }
        
        private static EnemiesSettings Settings => _settings;
        private static EnemiesSettings _settings;

        private static bool _isSpawnerPaused;
        
        [ALVETRO.DevTools.CommandLine.Command("spawntoggle", "Toggles whether enemy spawner is active or not.")]
        public static string ToggleSpawning()
        {
            _isSpawnerPaused = !_isSpawnerPaused;
        
            return "Enemy spawning is " + (_isSpawnerPaused ? "off" : "on");
        }

        [ALVETRO.DevTools.CommandLine.Command("spawn", "tries to spawn an enemy by given ID")]
        public static string TrySpawnDebugEnemy(string enemyID)
        {
            // Places the enemy at zero offset off screen, in the back direction from the target.
            if (!EnemyController.TrySpawnEnemy(enemyID, CameraController.GetOffScreenPositionInDirection(Vector3.back, EnemyController.Target.position, 0.0f)))
            {
                return $"Couldn't spawn {enemyID}";
            }
            
            return $"Spawned {enemyID}";
        }

        public static void OnGUI()
        {

        }

        private static Vector3 LatestInteraction;

        /// <summary>
        /// Draws editor gizmos: magenta spheres at the four camera ground corners and at the middle
        /// of the top edge, a sphere where a spawn would land toward the mouse at the maximum
        /// offset, and a box per enemy, green when on screen and red when off screen.
        /// </summary>
        public static void DrawGizmos()
        {
            if (EnemyController.Target == null)
            {
                return;
            }

            Vector3 playerWorldPosition = EnemyController.Target.position;
            (Vector3 bottomLeftCorner, Vector3 topRightCorner) = CameraController.GetCameraBottomLeftAndTopRightCornersInWorldSpace(playerWorldPosition);
        
            bottomLeftCorner -= playerWorldPosition;
            topRightCorner -= playerWorldPosition;
        
            // The two missing corners are made by mirroring the x offsets about the player. For
            // example, a top right offset of (10, 0, 6) gives a top left of (-10, 0, 6).
            Vector3 topLeftCorner = new Vector3(topRightCorner.x * -1.0f, topRightCorner.y, topRightCorner.z);
            Vector3 bottomRightCorner = new Vector3(bottomLeftCorner.x * -1.0f, bottomLeftCorner.y, bottomLeftCorner.z);

            bottomLeftCorner += playerWorldPosition;
            bottomRightCorner += playerWorldPosition;
            topRightCorner += playerWorldPosition;
            topLeftCorner += playerWorldPosition;

            Gizmos.color = Color.magenta;

            Gizmos.DrawWireSphere(bottomLeftCorner, 1.0f);
            Gizmos.DrawWireSphere(bottomRightCorner, 1.0f);
            Gizmos.DrawWireSphere(topLeftCorner, 1.0f);
            Gizmos.DrawWireSphere(topRightCorner, 1.0f);
            
            Gizmos.DrawWireSphere((topRightCorner + topLeftCorner) / 2.0f, 1.0f);

            (Vector3 direction, Vector3 mousePosition) = CalculateLookDirection(playerWorldPosition);
            
            Vector3 spawnPos = CameraController.GetOffScreenPositionInDirection(direction, playerWorldPosition, Settings.OffscreenSpawnOffsetMax);

            LatestInteraction = mousePosition;
            
            Gizmos.DrawWireSphere(spawnPos, 1.0f);
            
            foreach (KeyValuePair<Transform, EnemyState> kv in EnemyController.EnemyStates)
            {
                EnemyState enemyState = kv.Value;
                bool isInFrustrum = CameraController.IsTargetOnScreen(EnemyController.Target.position, enemyState.Collider.bounds);
                Gizmos.color = isInFrustrum ? Color.green : Color.red;
                Gizmos.DrawWireCube(enemyState.MainTransform.position, new Vector3(3.0f, 0.5f, 3.0f));
            }
        }

        /// <summary>
        /// Intersects the mouse ray with the horizontal plane at centerPosition's height using t =
        /// -(up·(start-center)) / (up·dir). For example, a start 10 above center with a dir y of
        /// -50 gives t = 0.2 and lands exactly at center's height. Returns the normalized direction
        /// from center to the hit and the hit point itself; a ray parallel to the plane returns two
        /// zero vectors.
        /// </summary>
        private static (Vector3, Vector3) CalculateLookDirection(Vector3 centerPosition)
        {
            Vector3 cameraPos = UnityEngine.Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Ray ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
            Vector3 rayEnd = ray.direction * 100 + cameraPos;
            Vector3 rayStart = cameraPos;
            
            Vector3 direction = rayEnd - rayStart;

            float dot = Vector3.Dot(Vector3.up, direction);

            if (Mathf.Abs(dot) > 0.0f)
            {
                Vector3 enemyToCamera = rayStart - centerPosition;

                float t = -Vector3.Dot(Vector3.up, enemyToCamera) / dot;

                direction *= t;

                Vector3 mousePos = rayStart + direction;

                return ((mousePos - centerPosition).normalized, mousePos);
            }

            return default;
        }
    }
}
