/*
 * Runs the hunting traps the player places. Trap objects come from a scene pool and go to the
 * building system as previews. Each placed trap has a TrapState keyed by its Transform. Each
 * Update counts the timer down while the trap's spot can spawn the prey enemy. When the timer ends
 * and the trap is off screen, the trap is marked full, and an event fires and a sound plays.
 * Preinit registers the save module under the same key that Init later reads saved traps from.
 * Init needs the settings before any other call, and Deinit drops all traps and event listeners.
 */
using ALVETRO;
using ALVETRO.ObjectPooling;
using MIVEREX.Building;
using MIVEREX.CameraSystem;
using MIVEREX.Items;
using MIVEREX.SaveLoading;
using MIVEREX.Sound;
using MIVEREX.Time;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MIVEREX.Enemies
{
    public static class HuntingController
    {
        /// <summary>
        /// One pool serves both building previews and placed traps; objects go back to it on cancel
        /// or removal.
        /// </summary>
        private static readonly SceneObjectPool<HuntingTrapView> _sceneObjectsPool = new SceneObjectPool<HuntingTrapView>();
        /// <summary>
        /// Keys are the trap root transforms, the same ones RemoveTrap and IsTransformATrap look
        /// up, so a child transform of a trap will not match.
        /// </summary>
        private static Dictionary<Transform, TrapState> _activeTraps = new Dictionary<Transform, TrapState>(16);

        private static HuntingSettings _settings;
        public static HuntingSettings Settings => _settings;

        /// <summary>
        /// Shared buffer that is cleared before each trap's spawn-zone query, so Update builds no
        /// new list per trap.
        /// </summary>
        private static List<string> _enemyIDsForTrap = new List<string>(8);

        /// <summary>
        /// Raised at most once per catch, with the settings' loot table; HuntingViewController
        /// listens to show the caught visuals.
        /// </summary>
        public static Event<Transform, TrapState, IReadOnlyList<ItemStack>> OnTrapBecameFull = new Event<Transform, TrapState, IReadOnlyList<ItemStack>>(false);
        public static Event<Transform, TrapState> OnTrapPlaced = new Event<Transform, TrapState>(false);

        public static void Preinit()
        {
            // The saved timer can be negative, because Update keeps subtracting while a finished
            // trap waits to be off screen.
            SaveLoadingController.RegisterModule(typeof(HuntingController), new SaveLoadingModule()
            {
                SaveDataType = typeof(HuntingControllerSaveData),
                PerformSave = () =>
                {
                    HuntingControllerSaveData saveData = new HuntingControllerSaveData();
                    foreach ((Transform transform, TrapState state) in _activeTraps)
                        saveData.states.Add(new SavedTrapState()
                        {
                            position = transform.position,
                            rotation = transform.rotation,
                            timer = state.TimeLeft,
                            trapFull = state.TrapFull
                        });

                    return saveData;
                }
            });
        }

        public static void Init(HuntingSettings settings)
        {
            _settings = settings;

            // A new parent object for the pool is created on every Init call.
            GameObject poolGameObject = new GameObject("Pool - Traps");
            _sceneObjectsPool.Init(_settings.TrapPrefab, poolGameObject.transform);

            // Previews come from the pool, a placement adds a timed TrapState, and a cancel
            // returns the preview to the pool.
            BuildingController.RegisterBuildingProvider(new BuildingProvider()
            {
                buildingItems = new ItemDefinition[1] { _settings.TrapItemDefinition },
                getBuildingGameObject = _ => SpawnTrapObject(),
                onBuildingCancelled = OnBuildingCancelled,
                onBuildingPlaced = OnBuildingPlaced
            });

            // Dictionary.Add throws on a duplicate key, so the map starts empty before saved traps
            // are added again.
            _activeTraps.Clear();            
            if (SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(HuntingController), out HuntingControllerSaveData saveData))
                foreach (SavedTrapState state in saveData.states)
                {
                    TrapState trapState = new TrapState();
                    GameObject go = SpawnTrapObject();
                    go.transform.SetPositionAndRotation(state.position, state.rotation);
                    // The saved timer is restored as is, so a trap saved with a negative timer
                    // becomes eligible to catch on its first update.
                    trapState.Init(go.transform, go.GetComponentInChildren<BoxCollider>(), state.timer);

                    if (state.trapFull)
                    {
                        //zero time lets the next update mark the trap full again and raise its events.
                        trapState.TimeLeft = 0f;
                        trapState.TrapFull = false;
                    }
                    _activeTraps.Add(go.transform, trapState);
                }
        }

        private static GameObject SpawnTrapObject()
        {
            // A pooled object may come back with caught visuals or an enabled collider from
            // earlier use, so both are reset before it is activated.
            HuntingTrapView trapView = _sceneObjectsPool.GetItemFromPool();
            GameObject go = trapView.gameObject;
            trapView.SetColliderEnabled(false);
            trapView.SetCaught(false);
            go.SetActive(true);            
            return go;
        }

        public static void Deinit()
        {
            _activeTraps.Clear();
            // Listeners are cleared here, so HuntingViewController has to subscribe again after
            // the next Init.
            OnTrapBecameFull.Clear();
            OnTrapPlaced.Clear();
        }

        public static void Update()
        {
            foreach ((Transform transform, TrapState state) in _activeTraps)
            {
                if (state.TrapFull)
                    continue;

                // A trap outside any spawn zone that can spawn the prey keeps its timer frozen.
                _enemyIDsForTrap.Clear();
                EnemySpawnController.GetSpawnableEnemiesFromSpawnZones(transform.position, _enemyIDsForTrap);

                if(_enemyIDsForTrap.Count == 0 || !_enemyIDsForTrap.Contains(_settings.PreyEnemyID))
                    continue;

                // Example: TimeLeft 0.3 and DeltaTime 0.5 give -0.2. If the trap is on screen, the
                // next frame gives -0.7, and the catch waits.
                state.TimeLeft -= GameTimeController.DeltaTime;
                // The catch fires only after the timer reaches zero and the trap is off screen for
                // the enemy target. Until then TimeLeft keeps going negative, and it is saved that
                // way.
                // No target (the player is dead) means no catch this frame.
                if (state.TimeLeft <= 0f && EnemyController.Target != null && !CameraController.IsTargetOnScreen(EnemyController.Target.position, state.MainCollider.bounds))
                {
                    // TrapFull makes the check at the top of the loop skip this trap, so the event
                    // and sound happen once per catch.
                    state.TrapFull = true;
                    OnTrapBecameFull.Invoke(transform, state, _settings.LootTable);
                    SoundController.PlayOneTimeSound(SoundDatabase.TrapCatchSettings, transform.position, 1f);
                }
            }
        }

        public static bool IsTransformATrap(Transform transform)
        {
            return _activeTraps.ContainsKey(transform);
        }

        /// <summary>
        /// The transform must hold HuntingTrapView itself. With removeFromActive false, the object
        /// returns to the pool but its state stays in _activeTraps.
        /// </summary>
        public static void RemoveTrap(Transform transform, bool removeFromActive = true)
        {
            HuntingTrapView trapView = transform.GetComponent<HuntingTrapView>();
            trapView.SetColliderEnabled(false);
            trapView.SetCaught(false);
            transform.gameObject.SetActive(false);

            _sceneObjectsPool.ReturnItemToPool(trapView);
            
            if(removeFromActive)
                _activeTraps.Remove(transform);
        }

        public static void RemovePlacedObjects()
        {
            // The keys are copied first, because RemoveTrap removes entries and enumerating the
            // live key collection would throw.
            foreach(Transform trapView in _activeTraps.Keys.ToList())
                RemoveTrap(trapView, true);
        }

        private static void OnBuildingPlaced(ItemDefinition itemDef, GameObject go)
        {
            TrapState state = new TrapState();
            // Example: MinTrapTime 60 and MaxTrapTime 120 give a value in that range, such as 90,
            // which is counted down only while prey can spawn at the trap.
            float timeForTrapToBecomeFull = Random.Range(_settings.MinTrapTime, _settings.MaxTrapTime);
            state.Init(go.transform, go.GetComponentInChildren<BoxCollider>(), timeForTrapToBecomeFull);
            _activeTraps.Add(go.transform, state);

            OnTrapPlaced.Invoke(go.transform, state);
        }

        /// <summary>
        /// A cancelled preview never had a TrapState, so it only goes back to the pool.
        /// </summary>
        private static void OnBuildingCancelled(ItemDefinition itemDef, GameObject go)
        {
            HuntingTrapView trapView = go.GetComponent<HuntingTrapView>();
            trapView.SetColliderEnabled(false);
            trapView.SetCaught(false);

            go.SetActive(false);
            _sceneObjectsPool.ReturnItemToPool(trapView);
        }

        [Serializable]
        class HuntingControllerSaveData : ISaveData
        {
            public List<SavedTrapState> states = new List<SavedTrapState>();
        }

        [Serializable]
        struct SavedTrapState
        {
            public Vector3 position;
            public Quaternion rotation;
            public float timer;
            public bool trapFull;
        }
    }



}
