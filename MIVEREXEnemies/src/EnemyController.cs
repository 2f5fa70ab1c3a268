using System;
using System.Collections.Generic;

using ALVETRO;
using ALVETRO.Pooling;
using ALVETRO.ObjectPooling;

using MIVEREX.Combat;
using MIVEREX.Items;
using MIVEREX.Time;
using MIVEREX.DayNightCycle;
using MIVEREX.SaveLoading;

using UnityEngine;
using UnityEngine.AI;

namespace MIVEREX.Enemies
{
    using Debug = UnityEngine.Debug;
    // Class is meant to manage enemy logic. Each enemy has State and View and component with its logic
    // attatched.
    //
    // EnemyController uses EnemyState to save enmemy data. We use state instead of component attached
    // to enemy View to avoid any possiblity of object ordering affecting the data.
    // let's say that another enemy is trying to access some data on an enemy we are modifying but their script got
    // initialized first and is trying to access the data in Awake. Since MonoBehaviour Awake is
    // called at an undefined time there is no way of guaranteeing consistent behaviour here so we use the admittedly
    // slightly more convoluted approach of using state to avoid such issues.
    //
    // Enemies are spawned using object pools. Pools get created in for every known enemy prefab in
    // Init method.
    //
    // Enemies are despawned and returned to the pool by being halted, invoking OnEnemyDespawned event
    // and ending the update loop for the EnemyState on hand.

    public static class EnemyController
    {
        #region Private constants
        // required for correctnes of the game
        private const int MAX_ATTEMPTS_TO_FIND_NEXT_TARGET = 32;
        // arbitrary, can be overriden. Shouldn't become a bottleneck.
        private const int MAX_ENEMY_STATES = 256;

        #endregion

        #region Private fields
        /// <summary>
        /// EnemyState objects are recycled through this pool rather than allocated for each spawn,
        /// so a state handed back here may later describe a different enemy.
        /// </summary>
        private static readonly ObjectPool<EnemyState> _statePool = new();
        private static EnemiesState _enemiesState;
        private static EnemiesSettings _settings;
        // Modifying this dictionary forbidden. It stores data about:
        // 1. Enemies that were defeated by member of the opposite faction i.e. killed by player.
        private static readonly Dictionary<Transform, EnemyState> _enemiesToRespawn = new(capacity: 16);
        // Modifying this dictionary forbidden, all changes must be performed using appropriate methods.
        // Those two methods have some important functionality we want to be centralized.
        private static readonly List<GUID> _permanentlyKilledEnemies = new(capacity: 16);
        /// <summary>
        /// Keyed by enemy ID. Pools are created in Init, so any lookup before Init, or with an ID
        /// not in EnemyDatabase.AllEnemyIDs, throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, SceneObjectPool<EnemyView>> _enemySceneObjectPools = new();
        /// <summary>
        /// Scratch list reused by Reinitialize to collect keys that are removed after the loop over
        /// EnemyStates ends.
        /// </summary>
        private static readonly List<Transform> _tempList = new(8);
        #endregion

        /// <summary>
        /// Fills the state pool once per domain with up to MAX_ENEMY_STATES objects. Init and
        /// Deinit never recreate it.
        /// </summary>
        static EnemyController()
        {
            _statePool.Init(MAX_ENEMY_STATES, () => new EnemyState());
        }

        #region Public properties
        public static EnemiesSettings Settings => _settings;
        // forbidden to directly modify
        public static Dictionary<Transform, EnemyState> EnemyStates => _enemiesState.EnemyStates;

        /// <summary>
        /// The getter tolerates a call before Init and returns null, but the setter needs
        /// _enemiesState to exist, so SetTarget must not be called before Init.
        /// </summary>
        public static Transform Target {
            get => _enemiesState?.Target;
            private set => _enemiesState.Target = value;
        }
        #endregion
        
        #region Events
        public static readonly Event<Transform, EnemyState> OnEnemyHit = new();
        public static readonly Event<Transform, EnemyState, int, List<ItemStack>> OnEnemyDied = new();
        // attack phases
        public static readonly Event<EnemyState> OnEnemyStartedActiveAttack = new();
        public static readonly Event<EnemyState> OnEnemyStartedWindDown = new();
        public static readonly Event<EnemyState> OnEnemyStartedWindUp = new();
        public static readonly Event<EnemyState> OnEnemyAttackEnded = new();
        public static readonly Event<
            Transform, EnemyState, // essential data about the enemy
            EnemyBehaviourState, EnemyBehaviourState // useful if only a specific transition is important
        > OnEnemyBehaviourStateChanged = new();
        public static readonly Event<EnemyView, EnemyState> OnEnemySpawned = new();
        // used to trigger feedback about enemy respawning.
        public static readonly Event<Transform, EnemyState> OnEnemyRespawned = new();
        public static readonly Event<EnemyState> OnEnemyDespawned = new();
        public static readonly Event<EnemyState> OnEnemyShown = new();
        public static readonly Event<EnemyState> OnEnemyHidden = new();
        #endregion
        
        #region Public methods
        // returns the number of currently spawned enemies that have the provided enemyID
        public static int CountSpawnedEnemiesWithID(string enemyID)
        {
            int count = 0;
            foreach (var pair in EnemyStates)
                if (pair.Value.EnemyID == enemyID)
                    count++;

            return count;
        }

        // let's us find all aggressive enemies that can be spawned on any given day.
        // this will be needed for some kind of encyclopedia-like object.
        public static List<string> GetEnemyNamesForDayAndPeriod(int day, DayPeriod dayPeriod)
        {
            List<string> enemyNames = new();
            foreach (var id in EnemyDatabase.AllEnemyIDs)
            {
                var settings = EnemyDatabase.GetSettingsForEnemyID(id);
                if (EnemyDatabase.TryGetSpawnSettings(settings, day, dayPeriod, out _) &&
                    settings.EnemyBrainType != EnemyBrainType.Passive &&
                    !settings.IsPlaced)
                {
                    enemyNames.Add(settings.DisplayedName);
                }
            }

            return enemyNames;
        }

        // return success status so we can handle spawn counting in a central place
        public static bool TrySpawnEnemy(string enemyID, Vector3 worldPosition, bool force = false)
        {
            // enforce hard limit ignoring what it was designed for on the day.
            int spawnedEnemiesWithGivenID = 0;
            // Only enemies with IsSpawned set count toward the limit, so placed enemies sharing
            // this ID never block a spawn.
            foreach (var (_, state) in EnemyStates)
                if (state.EnemyID == enemyID && state.IsSpawned)
                    spawnedEnemiesWithGivenID++;

            int day = DayNightCycleController.CurrentDay;
            DayPeriod dayPeriod = DayNightCycleController.GetCurrentDayPeriod();
            EnemySettings settings = EnemyDatabase.GetSettingsForEnemyID(enemyID);

            if (!force)
            {
                // check against the set limits first
                if (!EnemyDatabase.TryGetSpawnSettings(settings, day, dayPeriod, out var spawnSettings))
                    return false;

                // Example: with MaxNumberSpawnedAtOnce 3 and three spawned enemies of this ID
                // alive, the fourth attempt fails.
                if (spawnedEnemiesWithGivenID >= spawnSettings.MaxNumberSpawnedAtOnce)
                    return false;
            }

            if (NavMesh.SamplePosition(worldPosition, out NavMeshHit hit, maxDistance: 2f, NavMesh.AllAreas))
            {
                EnemyView view = _enemySceneObjectPools[enemyID].GetItemFromPool(worldPosition);
                // Warp moves the agent onto the sampled NavMesh point without a path, so a pooled
                // view lands there even if it was left somewhere else.
                view.NavMeshAgent.Warp(hit.position);
                    
                var state = CreateStateFromView(view, settings, spawned: true);
                // A random starting idle time keeps enemies spawned together from all starting to
                // wander on the same frame.
                state.IdleTimeRemainingInSeconds = UnityEngine.Random.Range(0f, settings.MaxIdleStandingTime);
                state.TimeUntilDespawnInSeconds = settings.DespawnAfterTimeOffscreen;

                // The state must be in EnemyStates before the event fires so listeners can look it
                // up by transform.
                EnemyStates.Add(view.transform, state);
                CombatController.RegisterCombatParticipant(Faction.Enemy, view.transform, view.CombatCollider);

                OnEnemySpawned.Invoke(view, state);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The transform must be a key in EnemyStates, otherwise this throws. The view is not
        /// returned to its pool here.
        /// </summary>
        public static void DespawnEnemy(Transform enemy)
        {
            EnemyState state = EnemyStates[enemy];
            // Removed before OnEnemyDespawned fires, so listeners no longer find the enemy in
            // EnemyStates. The state goes back to the pool last, after listeners have read it.
            EnemyStates.Remove(enemy);

            if (state.AttackRoutine != null)
            {
                CoroutineUtility.StopRoutine(state.AttackRoutine);
                state.IsAttacking = false;
            }

            CombatController.RequestRemovalOfACombatParticipant(Faction.Enemy, enemy);

            OnEnemyDespawned.Invoke(state);
            _statePool.ReturnToPool(state);
        }

        public static EnemyView GetViewFromPool(string enemyID)
        {
            return _enemySceneObjectPools[enemyID].GetItemFromPool();
        }

        public static void ReturnViewToPool(string enemyID, EnemyView view)
        {
            _enemySceneObjectPools[enemyID].ReturnItemToPool(view);
        }

        public static void ShowEnemy(EnemyState state)
        {
            state.IsHidden = false;
            OnEnemyShown.Invoke(state);
        }

        public static void HideEnemy(EnemyState state)
        {
            state.IsHidden = true;
            OnEnemyHidden.Invoke(state);
        }

        /// <summary>
        /// Only enemies with the same brain type as the source, within the source's
        /// AggroPropagationRange, switch to Chasing. The source itself is skipped. Example: with a
        /// range of 10, an enemy 12 units away is left alone.
        /// </summary>
        public static void PropagateAggroAroundEnemy(EnemyState srcState, EnemySettings srcSettings)
        {
            foreach (var (transform, state) in EnemyStates)
            {
                // propagate the aggro further, if nearby enemies who could hear the attack.
                // keep in mind that realistically, the player will likely attack the first enemy that they see close up. Other enemies
                // will then see them do so and become aware of the player. They will then be greeted by the player, whose first attack may hit
                // either of the two. 
                var settings = EnemyDatabase.GetSettingsForEnemyID(state.EnemyID);
                // Settings are looked up for every tracked enemy on each call, so the cost grows
                // with the number of tracked enemies.
                if (state == srcState || settings.EnemyBrainType != srcSettings.EnemyBrainType) continue;
                if(Vector3.Distance(srcState.MainTransform.position, state.MainTransform.position) > srcSettings.AggroPropagationRange) continue;
                
                state.BehaviourState = EnemyBehaviourState.Chasing;
            }
        }

        /// <summary>
        /// Tries up to MAX_ATTEMPTS_TO_FIND_NEXT_TARGET random points in a sphere of the given
        /// radius, each snapped to the NavMesh within 1 unit. If every try fails, the center is
        /// returned unchanged.
        /// </summary>
        public static Vector3 GetRandomTargetPosition(Vector3 center, float range, int area)
        {
            for (int i = 0; i < MAX_ATTEMPTS_TO_FIND_NEXT_TARGET; i++)
            {
                Vector3 randomPoint = center + UnityEngine.Random.insideUnitSphere * range; // random point in a sphere 
                if (NavMesh.SamplePosition(randomPoint, out NavMeshHit hit, maxDistance: 1f, area))
                {
                    return hit.position;
                }
            }

            return center;
        }

        #endregion

        #region SetupAndData
        public static void Preinit()
        {
            // Save layout. Permanently killed enemies are written with only an ID, so Health keeps
            // its default of 0, and Init reads Health <= 0 as killed. Respawning enemies carry
            // IsRespawning. Live placed enemies carry position and HP. Pool-spawned enemies are
            // not saved.
            SaveLoadingController.RegisterModule(typeof(EnemyController), new SaveLoadingModule {
                SaveDataType = typeof(EnemyControllerSaveData),
                PerformSave = static () => {
                        List<EnemySavedState> states = new();
                        foreach (var id in _permanentlyKilledEnemies)
                            states.Add(new EnemySavedState { ID = id });

                        foreach (var (_, enemyState) in _enemiesToRespawn)
                            states.Add(new EnemySavedState { ID = enemyState.ID, Health = enemyState.CurrentHP, IsRespawning = true });

                        foreach (var (_, enemyState) in EnemyController.EnemyStates)
                            if (!enemyState.IsSpawned)
                                states.Add(new EnemySavedState { ID = enemyState.ID, Position = enemyState.MainTransform.position, Health = enemyState.CurrentHP });
                        
                        return new EnemyControllerSaveData { enemyStates = states };
                    },
            });
        }
        /// <summary>
        /// Placed enemies are read before the pools are built. Pools are placed at a NavMesh point
        /// under the world origin, found by raycasting the ground.
        /// </summary>
        public static void Init(EnemiesSettings enemySettings)
        {
            _settings = enemySettings;
            // Only the killed list is cleared here. _enemiesToRespawn and _enemySceneObjectPools
            // are cleared elsewhere, so entries from a previous run must be gone before Init is
            // called again.
            _permanentlyKilledEnemies.Clear();

            // Inactive objects are included so placed enemies that were disabled are still matched
            // to their save entries.
            EnemyView[] placedEnemies = UnityEngine.Object.FindObjectsByType<EnemyView>(findObjectsInactive: FindObjectsInactive.Include, sortMode: FindObjectsSortMode.None);

            // Read save data if it exists
            Dictionary<GUID, EnemySavedState> savedStateByEnemyID = new();
            if (SaveLoadingController.TryDeserializeAndGetModuleSaveData<EnemyControllerSaveData>(typeof(EnemyController), out var saveData))
                foreach (var es in saveData.enemyStates)
                    savedStateByEnemyID[es.ID] = es;

            _enemiesState = new();
            EnemyStates.Clear();

            // Spawn known enemies
            foreach (var enemyView in placedEnemies)
            {
                EnemySettings settings = EnemyDatabase.GetSettingsForEnemyID(enemyView.EnemyID.ID);
                if (!settings.IsPlaced)
                    Debug.LogError($"Enemy {enemyView} was placed on the scene but EnemyID points to enemy with IsPlaced flag set to false.");
                
                savedStateByEnemyID.TryGetValue(enemyView.ID, out var enemySavedState);
                
                // Placed enemies with no save entry start at full HP at their scene position.
                if (enemySavedState != null)
                {
                    // A Health of 0 without IsRespawning comes only from the killed list in the
                    // save, so the view is disabled and never gets a state.
                    if (enemySavedState.Health <= 0 && !enemySavedState.IsRespawning)
                    {
                        enemyView.gameObject.SetActive(false);
                        _permanentlyKilledEnemies.Add(enemySavedState.ID);
                        continue;
                    }
                    
                    if (enemySavedState.IsRespawning)
                    {
                        enemyView.gameObject.SetActive(false);
                        // Respawning enemies get a state but are kept out of EnemyStates and
                        // combat until Reinitialize brings them back.
                        _enemiesToRespawn.Add(enemyView.transform, CreateStateFromView(enemyView, settings, spawned: false));
                        continue;
                    }
                }

                var state = CreateStateFromView(enemyView, settings, spawned: false);
                if (enemySavedState != null)
                {
                    state.CurrentHP = enemySavedState.Health;
                    enemyView.transform.position = enemySavedState.Position;
                }
                
                EnemyStates.Add(enemyView.transform, state);
                // Called after any restored position is applied, so a saved position gets snapped
                // to the NavMesh too.
                enemyView.PlaceOnNavmesh();

                CombatController.RegisterCombatParticipant(Faction.Enemy, enemyView.transform, enemyView.CombatCollider);
            }

            // Raycast to find where to put the enemy pools. Ideally, they'd be far enough to be not seen at all
            Vector3 hitPoint = Vector3.zero;
            // Casts down from a height of 200. If the ground is missed, or is not within 1 unit of
            // the NavMesh, pools sit at the world origin.
            if (Physics.Raycast(new Vector3(0, 200f, 0), Vector3.down, out RaycastHit hitInfo, maxDistance: 10000f, Settings.GroundLayerMask))
                if (NavMesh.SamplePosition(hitInfo.point, out NavMeshHit hit, 1f, NavMesh.AllAreas))
                    hitPoint = hit.position;

            // create object pool for enemy models
            GameObject parent = new("Parent - EnemyPools");
            foreach (string id in EnemyDatabase.AllEnemyIDs)
            {
                EnemySettings s = EnemyDatabase.GetSettingsForEnemyID(id);
                GameObject poolParent = new("Pool - " + id);
                poolParent.transform.SetParent(parent.transform);

                SceneObjectPool<EnemyView> pool = new();
                pool.Init(s.Prefab, poolParent.transform, s.PoolSize, hasUniqueIDs: false, hitPoint);
                _enemySceneObjectPools.Add(id, pool);
            }

            CombatController.OnAttackLanded.AddListener(OnAttacked);

            EnemyDebugOptions.Init(() => _statePool.ObjectCount, MAX_ENEMY_STATES, _enemiesState);
        }

        /// <summary>
        /// Returns every tracked state to the pool and drops all event listeners. _enemiesToRespawn
        /// is not cleared here.
        /// </summary>
        public static void Deinit()
        {
            // return all objects
            foreach (KeyValuePair<Transform, EnemyState> pair in EnemyStates)
                _statePool.ReturnToPool(pair.Value);
            EnemyStates.Clear();
            
            // deinit all scene object pools
            foreach (KeyValuePair<string, SceneObjectPool<EnemyView>> pair in _enemySceneObjectPools)
                pair.Value.Deinit();
            _enemySceneObjectPools.Clear();

            OnEnemyHit.Clear();
            OnEnemyDied.Clear();
            OnEnemyStartedActiveAttack.Clear();
            OnEnemyStartedWindDown.Clear();
            OnEnemyStartedWindUp.Clear();
            OnEnemyAttackEnded.Clear();
            OnEnemySpawned.Clear();
            OnEnemyDespawned.Clear();
            OnEnemyShown.Clear();
            OnEnemyHidden.Clear();
            OnEnemyRespawned.Clear();
            OnEnemyBehaviourStateChanged.Clear();

            EnemyDebugOptions.Deinit();
        }

        // should be called after initializing the day trigger mechanism as it is required
        public static void Reinitialize()
        {
            _tempList.Clear();
            // despawn all spawned enemies
            foreach (var pair in EnemyStates)
            {
                EnemyState state = pair.Value;
                if (state.IsSpawned)
                {
                    CombatController.RequestRemovalOfACombatParticipant(Faction.Enemy, pair.Key);
                    OnEnemyDespawned.Invoke(state);

                    _statePool.ReturnToPool(state);

                    _tempList.Add(pair.Key);
                }
            }

            // we can't modify a collection that's being iterated on, hence the temp list.
            foreach (Transform transform in _tempList)
                EnemyStates.Remove(transform);

            foreach (var pair in _enemiesToRespawn)
            {
                EnemyState state = pair.Value;
                Transform t = pair.Key;
                // A Unity null check. The key transform may have been destroyed, in which case
                // MainTransform stands in for it. If both are gone, the entry is skipped.
                if (t == null)
                {
                    if (state.MainTransform == null) continue; // can't respawn, not enough data
                    t = state.MainTransform;
                }
                
                Debug.Log("[DEBUG] Respawning enemy.");
                Debug.Log($"[DEBUG] State is null {state == null}.");
                if (state != null)
                {
                    Debug.Log($"[DEBUG] Enemy ID {state.EnemyID}.");
                    Debug.Log($"[DEBUG] Dictionary key is null {t == null}.");
                    Debug.Log($"[DEBUG] Main transform from state is null {state.MainTransform == null}.");
                }
                
                t.gameObject.SetActive(true);
                // The position is set directly, without Warp, while the object is being
                // reactivated.
                t.position = state.SpawnPosition;
                // refresh HP
                state.CurrentHP = EnemyDatabase.GetSettingsForEnemyID(state.EnemyID).DefaultMaxHP;
                // may be required if spawn logic is used to respawn enemies instead.
                state.BehaviourState = EnemyBehaviourState.IdleStanding;
                
                // Throws if the transform is already a key in EnemyStates, so an enemy must not be
                // both tracked and waiting to respawn.
                EnemyStates.Add(t, state);
                CombatController.RegisterCombatParticipant(Faction.Enemy, t, state.Collider);
                OnEnemyRespawned.Invoke(t, state);
            }
            _enemiesToRespawn.Clear();
        }

        #endregion

        #region Update Methods
        public static void SetTarget(Transform target)
        {
            Target = target;
        }

        /// <summary>
        /// Does nothing while the game is paused. Hidden enemies and enemies whose agent is off the
        /// NavMesh are skipped entirely.
        /// </summary>
        public static void Update()
        {
            if (GameTimeController.ModuleState.GamePaused) return;

            foreach (var (transform, enemyState) in EnemyStates)
            {
                if (enemyState.IsHidden || !enemyState.NavMeshAgent.isOnNavMesh)
                    continue;

                // player can die and come back after his death even if no enemies were in the area when he died
                if (Target == null &&
                    enemyState.BehaviourState != EnemyBehaviourState.IdleStanding &&
                    enemyState.BehaviourState != EnemyBehaviourState.IdleWandering)
                    enemyState.BehaviourState = EnemyBehaviourState.IdleStanding;

                // copy some values to compare the state after update for notifying components about the changes
                var prevBehaviourState = enemyState.BehaviourState;

                // An enemy whose brain type matches none of the cases gets no update, but the
                // state-change check below still runs.
                var settings = EnemyDatabase.GetSettingsForEnemyID(enemyState.EnemyID);
                    
                switch (settings.EnemyBrainType)
                {                
                    case EnemyBrainType.Aggressive:
                        EnemyBrainAggressive.Update(enemyState, settings, Target);
                        break;
                    case EnemyBrainType.Passive:
                        EnemyBrainPassive.Update(enemyState, settings, Target);
                        break;
                    case EnemyBrainType.Paranormal:
                        EnemyBrainParanormal.Update(enemyState, settings, Target);
                        break;
                }

                // Fires only when the state differs after the brain update, so a reset to
                // IdleStanding made just above does not trigger it.
                if (enemyState.BehaviourState != prevBehaviourState)
                    OnEnemyBehaviourStateChanged.Invoke(transform, enemyState, prevBehaviourState, enemyState.BehaviourState);
            }
        }

        #endregion


        #region Private methods
        /// <summary>
        /// A recycled state is reset first (an enemy despawned mid-attack returns its state still
        /// attacking), then the fields listed here are written.
        /// </summary>
        private static EnemyState CreateStateFromView(EnemyView view, EnemySettings settings, bool spawned)
        {
            EnemyState state = _statePool.GetObject(true);
            state.SpawnPosition = view.transform.position;
            state.EnemyID = view.EnemyID.ID;
            state.CurrentHP = settings.DefaultMaxHP;
            state.MainTransform = view.transform;
            state.NavMeshAgent = view.NavMeshAgent;
            state.Collider = view.CombatCollider;
            state.IsSpawned = spawned;
            state.ShouldRespawnOnPlayerDeath = view.ShouldRespawnOnPlayerDeath;
            state.ID = view.ID;

            return state;
        }
        #endregion
        
        /// <summary>
        /// Ignores hits on anything not in EnemyStates, which includes enemies waiting to respawn
        /// and enemies already dead.
        /// </summary>
        private static void OnAttacked(Transform attackerTransform, Transform transform, int damage)
        {
            if (!EnemyStates.ContainsKey(transform)) return;
            EnemyState state = EnemyStates[transform];
            EnemySettings settings = EnemyDatabase.GetSettingsForEnemyID(state.EnemyID);
            // HP is clamped to the range 0 to DefaultMaxHP. Example: 10 HP hit for 15 becomes 0. A
            // negative damage heals, but never beyond the maximum.
            state.CurrentHP = Mathf.Clamp((state.CurrentHP - damage), 0, settings.DefaultMaxHP);

            // could wait for OnEnemyDied for this interaction, if we didn't break the update loop.
            if (state.CurrentHP == 0)
            {
                state.TargetPosition = null; // don't think it does anything, but may as well set it.
                state.NavMeshAgent.speed = 0; // stops moving in update (stops movement instantly, even mid-step, but whatever)
                state.BehaviourState = EnemyBehaviourState.Dead;
                state.IsAttacking = false;
                state.MainTransform = transform;
                CoroutineUtility.StopRoutine(state.AttackRoutine);
                
                // Listeners run while the enemy is still in EnemyStates and before its state can
                // return to the pool.
                OnEnemyDied.Invoke(transform, state, settings.ExpReward, settings.LootTable);
                
                // Placed enemies either wait to respawn or are recorded as permanently killed.
                // Pool-spawned enemies just hand their state back.
                if (!state.IsSpawned)
                {
                    if (state.ShouldRespawnOnPlayerDeath)
                    {
                        Debug.Log($"[DEBUG] Adding enemy to be respawned. {state.EnemyID}. transform is null? {state.MainTransform == null}.");
                        _enemiesToRespawn.Add(state.MainTransform, state);
                    }
                    else
                    {
                        _permanentlyKilledEnemies.Add(state.ID);
                        _statePool.ReturnToPool(state);
                    }
                }
                else
                {
                    _statePool.ReturnToPool(state);
                }
                CombatController.RequestRemovalOfACombatParticipant(Faction.Enemy, transform);
                // Removed last, so any earlier step that looks the enemy up by transform still
                // finds it.
                EnemyStates.Remove(transform);
            }
            else
            {
                // Fires only on a hit that leaves HP above 0.
                OnEnemyHit.Invoke(transform, EnemyStates[transform]);
            }
        }
        
        [Serializable]
        class EnemySavedState
        {
            public Vector3 Position;
            public GUID ID;
            public int Health;
            public bool IsRespawning;
        }
        
        [Serializable]
        class EnemyControllerSaveData:ISaveData
        {
            public List<EnemySavedState> enemyStates;
        }

        public static void DrawGizmos()
        {
        }
    }
}
