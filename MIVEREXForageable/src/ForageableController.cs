/*
 * Tracks the gameplay state of each ForageableView found in the scene. Each state moves between an
 * active map, where it can be gathered, and an inactive map, where it waits to respawn. Init
 * builds pooled states from the views and registers interaction handlers. It then applies saved
 * respawn timers and the current day period. Gathering marks a state foraged, moves it to the
 * inactive map with a random timer and drops items. Update counts timers down and reactivates a
 * state once its type is allowed and its view is off-screen. Two events report both transitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using ALVETRO.Pooling;
using MIVEREX.CameraSystem;
using MIVEREX.DayNightCycle;
using MIVEREX.Interactables;
using MIVEREX.Items;
using MIVEREX.SaveLoading;
using MIVEREX.Sound;
using MIVEREX.Time;
using UnityEngine;
using UnityEngine.Pool;

namespace MIVEREX.Forageable
{
    using ALVETRO.Pooling;
    /// <summary>
    /// Pooled runtime data for one forageable; InitializeStatesFromViews sets every field when a
    /// state is taken from the pool, while Reset clears only the position and the foraged flag.
    /// </summary>
    public class ForageableState : IPoolElement
    {
        public Vector3 WorldPosition;
        public bool Foraged;
        public float InteractionRange;
        public float InteractionInitializationRange;
        public ForageableType Type;
        public GUID ID;
        /// <summary>
        /// Remaining wait before respawning while the state is in the inactive map; Update counts
        /// it down and the save module stores it.
        /// </summary>
        public float TimeToRespawn;
        public ForageableView View;

        public void Reset()
        {
            WorldPosition = default;
            Foraged = default;
        }
    }

    public static class ForageableController
    {
        private static readonly ObjectPool<ForageableState> forageablePool;
        /// <summary>
        /// Every known state keyed by view ID; used to match saved entries on load and to return
        /// all states to the pool.
        /// </summary>
        private static readonly Dictionary<GUID, ForageableState> allStates = new Dictionary<GUID, ForageableState>(128);
        /// <summary>
        /// States move between these two maps, which are keyed by the view's transform: active ones
        /// can be gathered, inactive ones wait to respawn.
        /// </summary>
        private static readonly Dictionary<Transform, ForageableState> activeForageable = new Dictionary<Transform, ForageableState>(128);
        private static readonly Dictionary<Transform, ForageableState> inactiveForageable = new Dictionary<Transform, ForageableState>(128);

        public static ForageablesSettings Settings => currentSettings;
        public static IReadOnlyDictionary<Transform, ForageableState> ActiveForageable => activeForageable;
        public static IReadOnlyDictionary<Transform, ForageableState> InactiveForageable => inactiveForageable;


        static ForageableController()
        {
            // Set up with FORAGEABLE_POOL_SIZE and a factory that creates blank states.
            forageablePool = new ObjectPool<ForageableState>();
            forageablePool.Init(FORAGEABLE_POOL_SIZE, () => new ForageableState());
        }

        [System.Serializable]
        private class ForageableSavedState
        {
            public GUID id;
            public float timeToRespawn;
        }

        [System.Serializable]
        private class ForageableControllerSaveData : ItemsSaveData
        {
            public List<ForageableSavedState> states;
        }

        /// <summary>
        /// Registers the save module; only inactive states are written, each as its ID plus its
        /// remaining respawn time, because active states are rebuilt from the scene views.
        /// </summary>
        public static void Preinit()
        {
            SaveLoadingController.RegisterModule(typeof(ForageableController), new SaveLoadingModule()
            {
                SaveDataType = typeof(ForageableControllerSaveData),
                PerformSave = () => new ForageableControllerSaveData()
                {
                    states = inactiveForageable.Values.Select(state => new ForageableSavedState()
                    {
                        id = state.ID,
                        timeToRespawn = state.TimeToRespawn,
                    }).ToList()
                },
            });

        }
        private const int FORAGEABLE_POOL_SIZE = 15000;
        private const InteractableType INTERACTABLE_TYPE = InteractableType.Forageable;

        private static ForageablesSettings currentSettings;


        /// <summary>
        /// Raised after a state is marked foraged but before it leaves the active map, with the
        /// view's transform and the state.
        /// </summary>
        public static readonly Event<Transform, ForageableState> OnInteractionPerformed = new Event<Transform, ForageableState>(false);

        /// <summary>
        /// Raised after a respawned state has been moved back to the active map and registered
        /// again as an interactable.
        /// </summary>
        public static readonly Event<Transform, ForageableState> OnForageableRespawned = new Event<Transform, ForageableState>(false);

        /// <summary>
        /// Order matters here. Reinitialize fills allStates before the saved data is matched
        /// against it. The day-period refresh runs last, so it only touches states that stayed
        /// active.
        /// </summary>
        public static void Init(ForageablesSettings settings)
        {
            activeForageable.Clear();

            currentSettings = settings;
            InteractablesController.RegisterInteractionHandler(INTERACTABLE_TYPE, new InteractionHandlerInitData()
            {
                interactionDistanceHandler = GetInteractionDistance,
                interactionStartHandler = StartInteractionWithObject,
                interactionPerformHandler = PerformInteractionWithObject,
                interactionEndHandler = EndInteractionWithObject,
                isOverTimeInteraction = _ => true,
                getInteractionName = GetInteractionName,
                getInteractionContext = _ => string.Empty,
            });


            DayNightCycleController.OnDayPeriodStarted.AddListener(RefreshForageablesForCurrentDayPeriod);
            // On a day-night reinitialize, the refresh runs again with the period that is current
            // at that moment.
            DayNightCycleController.OnReinitialize.AddVoidListener(() => RefreshForageablesForCurrentDayPeriod(DayNightCycleController.GetCurrentDayPeriod()));

            Reinitialize();

            if (SaveLoadingController.TryDeserializeAndGetModuleSaveData<ForageableControllerSaveData>(typeof(ForageableController), out var data))
            {
                // Saved IDs with no matching view are skipped; each matching state takes its saved
                // timer, moves to the inactive map and loses its interactable registration.
                foreach (ForageableSavedState savedState in data.states)
                {
                    if (allStates.TryGetValue(savedState.id, out ForageableState state))
                    {
                        state.TimeToRespawn = savedState.timeToRespawn;

                        activeForageable.Remove(state.View.transform);
                        inactiveForageable.Add(state.View.transform, state);
                        InteractablesController.RemoveInteractable(state.View.transform);
                    }
                }
            }

            RefreshForageablesForCurrentDayPeriod(DayNightCycleController.GetCurrentDayPeriod());
        }

        public static void Update()
        {
            // Nothing is waiting to respawn, so no pooled list is taken.
            if (inactiveForageable.Count == 0)
            {
                return;
            }

            // The pooled list is returned when the method exits. Respawns are collected first and
            // applied in a second loop, because the inactive map cannot be changed while it is
            // being enumerated.
            using var _ = ListPool<(Transform, ForageableState)>.Get(out var tempTransformsForageables);

            var mainCamera = CameraController.MainCamera;
            DayPeriod currentDayPeriod = DayNightCycleController.GetCurrentDayPeriod();

            foreach ((Transform transform, ForageableState forageableState) in inactiveForageable)
            {
                ForageableSettings forageableSettings = currentSettings.GetSettingsForType(forageableState.Type);
                // Timers count down every frame even outside the type's active periods, so a state
                // can be due as soon as its period starts.
                forageableState.TimeToRespawn -= GameTimeController.DeltaTime;
                if (forageableSettings.ActiveDayPeriods.Contains(currentDayPeriod))
                {
                    if(forageableState.TimeToRespawn <= 0f)
                    {
                        // A respawn happens only when the view lies outside the viewport plus a
                        // 0.1 margin. A viewport x of 1.2 exceeds 1.1 and respawns, while 1.05
                        // still counts as visible, so the state waits for a later frame.
                        Vector3 screenPos = mainCamera.WorldToViewportPoint(forageableState.View.transform.position);
                        if (screenPos.x < -0.1f || screenPos.x > 1.1f || screenPos.y < -0.1f || screenPos.y > 1.1f)
                        {
                            tempTransformsForageables.Add((transform, forageableState));
                            continue;
                        }
                    }
                }
            }

            foreach ((var transform, var forageableState) in tempTransformsForageables)
            {
                // Clears the flag so StartInteractionWithObject and PerformInteractionWithObject
                // accept the target again.
                forageableState.Foraged = false;

                activeForageable.Add(transform, forageableState);
                inactiveForageable.Remove(transform);

                InteractablesController.AddInteractable(transform, INTERACTABLE_TYPE, InteractionType.Over);

                OnForageableRespawned.Invoke(transform, forageableState);
            }

        }

        public static void Deinit()
        {
            ResetAllStates();

            OnInteractionPerformed.Clear();
            OnForageableRespawned.Clear();
        }

        public static void Reinitialize()
        {
            ResetAllStates();

            // Includes inactive objects, so disabled views also get a state.
            ForageableView[] forageableViews = GameObject.FindObjectsByType<ForageableView>(FindObjectsInactive.Include, FindObjectsSortMode.None);

            InitializeStatesFromViews(forageableViews);
        }

        private static void InitializeStatesFromViews(IReadOnlyList<ForageableView> forageableViews)
        {
            foreach (ForageableView forageableView in forageableViews)
            {
                ForageableState state = forageablePool.GetObject(true);

                state.WorldPosition = forageableView.transform.position;
                state.Foraged = false;
                state.InteractionRange = forageableView.InteractionRange;
                state.InteractionInitializationRange = forageableView.InteractionInitializationRange;
                state.Type = forageableView.Type;
                state.ID = forageableView.ID;
                state.TimeToRespawn = 0;
                state.View = forageableView;

                // Every view starts active and registered as an interactable; Init applies the
                // saved timers afterwards.
                activeForageable.Add(forageableView.transform, state);

                // Indexer assignment, so a second view with the same ID replaces the first one in
                // allStates while both stay in activeForageable.
                allStates[forageableView.ID] = state;

                InteractablesController.AddInteractable(forageableView.transform, INTERACTABLE_TYPE, InteractionType.Over);
            }
        }

        /// <summary>
        /// Unregisters every known state and returns it to the pool, then empties all three maps.
        /// </summary>
        private static void ResetAllStates()
        {
            foreach(var pair in allStates)
            {
                InteractablesController.RemoveInteractable(pair.Value.View.transform);
                forageablePool.ReturnToPool(pair.Value);
            }

            activeForageable.Clear();
            allStates.Clear();
            inactiveForageable.Clear();
        }

        /// <summary>
        /// Only active states are considered; inactive ones stay unregistered until Update respawns
        /// them, whatever the period.
        /// </summary>
        private static void RefreshForageablesForCurrentDayPeriod(DayPeriod dayPeriod)
        {
            foreach ((var transform, var forageableState) in activeForageable)
            {
                ForageableSettings forageableSettings = currentSettings.GetSettingsForType(forageableState.Type);
                if (forageableSettings.ActiveDayPeriods.Contains(dayPeriod))
                {
                    InteractablesController.AddInteractable(transform, INTERACTABLE_TYPE, InteractionType.Over);
                }
                else
                {
                    InteractablesController.RemoveInteractable(transform);
                }
            }
        }

        /// <summary>
        /// Indexes activeForageable directly, so the target must be an active forageable.
        /// </summary>
        private static float GetInteractionDistance(Transform forageable)
        { 
            return activeForageable[forageable].InteractionRange;
        }

        /// <summary>
        /// Returns an empty string for a transform that is not active, and otherwise the localized
        /// name configured for its type.
        /// </summary>
        private static string GetInteractionName(Transform transform)
        {
            activeForageable.TryGetValue(transform, out var forageableState);
            if(forageableState == null)
            {
                return "";
            }

            return currentSettings.GetInteractionName(forageableState.Type);
        }

        /// <summary>
        /// Accepts an active, unforaged target and returns its type's duration and the state's
        /// range; the interaction animation is set on the result in both cases.
        /// </summary>
        private static InteractionResult StartInteractionWithObject(InteractionContext interactionContext)
        {
            InteractionResult result = default;

            var forageableState = activeForageable[interactionContext.target];

            var forageableSettings = currentSettings.GetSettingsForType(forageableState.Type);


            result.interactionAnimation = currentSettings.InteractionAnimation;

            if (!forageableState.Foraged)
            {
                result.succeded = true;
                result.interactableType = INTERACTABLE_TYPE;
                result.interactionType = InteractionType.Over;
                result.interactionDuration = forageableSettings.InteractionDuration;
                result.interactionRange = activeForageable[interactionContext.target].InteractionRange;

                return result;
            }

            result.succeded = false;
            return result;
        }

        
        /// <summary>
        /// Checks energy before the foraged flag. Too little energy fails with the localized
        /// message, and enough energy on an already foraged target fails with the cost already set.
        /// Otherwise the state is marked, announced, and moved to the inactive map with a fresh
        /// respawn time. The interaction is then ended and unregistered, a sound plays and the
        /// drops are made.
        /// </summary>
        private static InteractionResult PerformInteractionWithObject(InteractionContext interactionContext)
        {
            InteractionResult result = default;

            var forageableState = activeForageable[interactionContext.target];

            var forageableSettings = currentSettings.GetSettingsForType(forageableState.Type);

            result.interactionType = InteractionType.None;

            // Example: with an EnergyCost of 5, an energyAmount of 4 fails here and an
            // energyAmount of 5 passes.
            if (interactionContext.energyAmount < forageableSettings.EnergyCost)
            {
                result.succeded = false;
                result.interactionFailureMessage = forageableSettings.NotEnoughEnergyMessage;
                return result;
            }

            result.energyCost = forageableSettings.EnergyCost;


            if (forageableState.Foraged)
            {
                result.succeded = false;
                return result;
            }

            forageableState.Foraged = true;

            OnInteractionPerformed.Invoke(interactionContext.target, forageableState);

            result.shouldEnd = true;

            activeForageable.Remove(interactionContext.target);
            inactiveForageable.Add(forageableState.View.transform, forageableState);

            // New wait drawn from the type's RespawnInterval, which Update counts down afterwards.
            forageableState.TimeToRespawn = forageableSettings.RespawnInterval.GetRandomValue();

            InteractablesController.EndInteractionWithObject(interactionContext);
            InteractablesController.RemoveInteractable(interactionContext.target);

            SoundController.PlayOneTimeSound(SoundDatabase.LootForageSettings, forageableState.WorldPosition, 1f);

            {
                var itemDefinition = forageableSettings.DropItemDefiniton;
                
                ItemSettings itemSettings = ItemDatabase.GetItemSettings(itemDefinition);
                // One TryDropItem call per DropCount, each dropping a single item at its
                // MaxDurability; a DropCount of 3 makes three calls.
                for (int d = 0; d < forageableSettings.DropCount; d++)
                {
                    DroppedItemsController.TryDropItem(interactionContext.target, new MIVEREX.Items.Item(itemDefinition, itemSettings.MaxDurability), 1f, dropSource: DroppedItemSource.Forageable);
                }

                return result;
            }        
        }

        private static void EndInteractionWithObject(Transform destroyable)
        {
        }
    }
}
