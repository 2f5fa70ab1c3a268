/*
 * Keeps a registry of sleeping spots keyed by transform and runs the sleep sequence. The registry
 * covers both spots already in the scene and spots the player builds from a pooled prefab. Preinit
 * must run before Init, because it registers the save module whose data Init later reads back to
 * rebuild placed spots. Init wires the interaction handlers, the building provider and
 * delivery-point completion; the perform handler opens the sleeping interface in
 * SleepingSpotsViewController, which calls back into PerformSleep or CancelPlayerSleep. Effects on
 * the player go through delegates given to SetExternalFunctions, so it must be called before any
 * interaction or sleep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using ALVETRO.ObjectPooling;
using Cysharp.Threading.Tasks;
using MIVEREX.Building;
using MIVEREX.DeliveryPoints;
using MIVEREX.Interactables;
using MIVEREX.Items;
using MIVEREX.SaveLoading;
using MIVEREX.Sound;
using MIVEREX.Time;
using MIVEREX.VisualUtilities;
using UnityEngine;

namespace MIVEREX.DayNightCycle.SleepingSpots {
    using Debug = UnityEngine.Debug;
    public static class SleepingSpotsController {
        [Serializable]
        private class SleepingSpotsControllerSaveData : ISaveData {
            public List<SleepingSpotSavedState> states = new List<SleepingSpotSavedState>();
        }

        [Serializable]
        private struct SleepingSpotSavedState {
            public Vector3 position;
            public Quaternion rotation;
        }

        /// <summary>
        /// Delegates into the player systems. HasEnergyBelowThreshold, the four Restore delegates,
        /// OnPlayerSleep and ShowPotentialNeedsChanges are called without a null check and must be
        /// set. OnStartSleep, OnEndSleep and OnCancelPlayerSleep are invoked with ?. and may stay
        /// null.
        /// </summary>
        public struct ExternalFunctions {
            public Func<float, bool> HasEnergyBelowThreshold;
            public Action<float> RestoreEnergy;
            public Action<int> RestoreHealth;
            public Action<float> RestoreHunger;
            public Action<float> RestoreTemperature;
            public Action OnPlayerSleep;
            public Action<float, float, float, float> ShowPotentialNeedsChanges;
            public Action OnCancelPlayerSleep;
            public Action OnEndSleep;
            public Action OnStartSleep;
        }

        /// <summary>
        /// OnSleepingSpotRepaired fires only for registered scene spots whose transform completes a
        /// delivery point.
        /// </summary>
        public static readonly Event<Transform, SleepingSpotState> OnSleepingSpotRepaired = new(false);
        public static readonly Event<Transform, SleepingSpotState> OnSleepingSpotDeactivated = new(false);
        public static readonly ALVETRO.Event OnStartedSleeping = new(false);
        public static readonly Event<SleepingSpotView> OnNewSleepingSpotBuilt = new(false);
        public static readonly Event<Transform> OnSleepingSpotInteracted = new(false);
        public static SleepingSettings Settings => _currentSettings;

        private const InteractableType INTERACTABLE_TYPE = InteractableType.SLEEPING;

        /// <summary>
        /// Holds every registered spot, active or not; SleepingSpotState is compared with null, so
        /// it is a reference type and changes made through TryGetValue update the stored entry.
        /// </summary>
        private static readonly Dictionary<Transform, SleepingSpotState> _activeSleepingSpots = new(32);
        public static IReadOnlyDictionary<Transform, SleepingSpotState> ActiveSleepingSpots => _activeSleepingSpots;

        /// <summary>
        /// Supplies the objects for built spots; they go back to the pool on a cancelled placement
        /// and in RemovePlacedObjects.
        /// </summary>
        private static readonly SceneObjectPool<SleepingSpotView> _sleepingSpotPool = new();
        private static SleepingSettings _currentSettings;
        private static ExternalFunctions _externalFunctions;

        public static void Preinit() {
            var saveLoadingModule = new SaveLoadingModule {
                SaveDataType = typeof(SleepingSpotsControllerSaveData),
                PerformSave = () => {
                    var sleepingSpotsControllerSaveData = new SleepingSpotsControllerSaveData();
                    // Scene spots are skipped, so only the transforms of placed spots are written.
                    foreach (var (spotTransform, spotState) in _activeSleepingSpots)
                        if (spotState.IsPlaced)
                            sleepingSpotsControllerSaveData.states.Add(new SleepingSpotSavedState {
                                position = spotTransform.position,
                                rotation = spotTransform.rotation
                            });

                    return sleepingSpotsControllerSaveData;
                }
            };

            SaveLoadingController.RegisterModule(typeof(SleepingSpotsController), saveLoadingModule);
        }

        /// <summary>
        /// Rebuilds the registry from scratch: it is cleared, then refilled with every
        /// SleepingSpotView in the scene, including inactive ones.
        /// </summary>
        public static void Init(SleepingSettings settings) {
            _currentSettings = settings;
            var foundSleepingSpots = UnityEngine.Object.FindObjectsByType<SleepingSpotView>(FindObjectsInactive.Include,
                FindObjectsSortMode.None);
            _activeSleepingSpots.Clear();

            var interactionHandlerInitData = new InteractionHandlerInitData {
                interactionStartHandler = StartInteractionWithObject,
                interactionPerformHandler = PerformInteractionWithObject,
                interactionEndHandler = EndInteractionWithObject,
                interactionDistanceHandler = GetInteractionDistance,
                isOverTimeInteraction = _ => false,
                getInteractionName = GetInteractionName,
                getInteractionContext = _ => String.Empty
            };

            InteractablesController.RegisterInteractionHandler(InteractableType.SLEEPING,
                interactionHandlerInitData);
            foreach (var foundSleepingSpot in foundSleepingSpots) {
                var initialSleepingSpotState = new SleepingSpotState();
                initialSleepingSpotState.Reset();
                // Every scene spot starts usable (IsActive), but only initially active ones are
                // marked built and become interactables; the rest wait for a delivery point to
                // complete at their transform.
                initialSleepingSpotState.IsActive = true;

                _activeSleepingSpots.Add(foundSleepingSpot.transform, initialSleepingSpotState);
                foundSleepingSpot.SetActive(true);


                if (foundSleepingSpot.IsInitiallyActive)
                    ActivateSleepingSpot(foundSleepingSpot.transform);
            }

            _sleepingSpotPool.Init(settings.SleepingSpotPrefab, null, settings.SleepingSpotPoolSize);
            // Building a spot costs ItemsRequiredToActivateSleepingSpot; a cancelled placement
            // returns the pooled view, and a confirmed one is registered by
            // Instance_OnObjectPlaced.
            BuildingController.RegisterBuildingProvider(new BuildingProvider {
                buildingItems = settings.ItemsRequiredToActivateSleepingSpot,
                getBuildingGameObject = _ => CreateSleepingSpotObject(),
                onBuildingPlaced = Instance_OnObjectPlaced,
                onBuildingCancelled = (item, go) => { _sleepingSpotPool.ReturnItemToPool(go.GetComponent<SleepingSpotView>()); }
            });

            DeliveryPointsController.OnDeliveryPointCompleted.AddListener(OnDeliveryPointCompleted);

            // Restoring is deferred to the end of the frame, so a listener added to
            // OnNewSleepingSpotBuilt later in this frame still receives each restored spot.
            if (SaveLoadingController.TryDeserializeAndGetModuleSaveData<SleepingSpotsControllerSaveData>(
                    typeof(SleepingSpotsController),
                    out var saveData))
                CoroutineUtility.InvokeAtEndOfFrame(() => {
                    foreach (var spot in saveData.states) {
                        var sleepingSpotGameObject = CreateSleepingSpotObject();
                        sleepingSpotGameObject.transform.SetPositionAndRotation(spot.position, spot.rotation);
                        Debug.Log($"Placed sleeping spot at {sleepingSpotGameObject.transform.position} R:{sleepingSpotGameObject.transform.rotation}");
                        // No item was spent when loading, so the spot is registered with a default
                        // ItemDefinition.
                        Instance_OnObjectPlaced(default, sleepingSpotGameObject);
                    }
                });
        }

        /// <summary>
        /// Called for every completed delivery point; ActivateSleepingSpot ignores unregistered
        /// transforms, and the repaired event is raised only for spots not placed by the player.
        /// </summary>
        private static void OnDeliveryPointCompleted(Transform transform, DeliveryPointState state) {
            ActivateSleepingSpot(transform);
            if (_activeSleepingSpots.TryGetValue(transform, out var spotState))
                if (spotState.IsPlaced == false)
                    OnSleepingSpotRepaired.Invoke(transform, spotState);
        }

        private static GameObject CreateSleepingSpotObject() {
            // Used both for the building preview and for restoring saved spots.
            var gameObject = _sleepingSpotPool.GetItemFromPool().gameObject;
            gameObject.SetActive(true);
            return gameObject;
        }

        /// <summary>
        /// Marks a registered spot built and activated and adds it as a Take interactable; unknown
        /// transforms are ignored.
        /// </summary>
        public static void ActivateSleepingSpot(Transform transform) {
            if (_activeSleepingSpots.TryGetValue(transform, out var spotState)) {
                Debug.Log("ActivateSleepingSpot " + transform.GetHierarchyPath());
                spotState.IsBuilt = true;
                spotState.IsActivated = true;
                InteractablesController.AddInteractable(transform, InteractableType.SLEEPING, InteractionType.Take);
            }
        }

        public static void SetExternalFunctions(ExternalFunctions externalFunctions) {
            _externalFunctions = externalFunctions;
        }

        /// <summary>
        /// Registers a newly placed spot as active, built and placed. Dictionary.Add throws if the
        /// transform is already a key; RemovePlacedObjects removes each entry before its view
        /// returns to the pool.
        /// </summary>
        private static void Instance_OnObjectPlaced(ItemDefinition itemDefinition, GameObject sleepingSpotObject) {
            var sleepingSpotView = sleepingSpotObject.GetComponent<SleepingSpotView>();
            var newSleepingSpotState = new SleepingSpotState();
            newSleepingSpotState.Reset();
            newSleepingSpotState.IsActive = true;
            newSleepingSpotState.IsBuilt = true;
            newSleepingSpotState.IsPlaced = true;
            newSleepingSpotState.ItemDefinition = itemDefinition;
            _activeSleepingSpots.Add(sleepingSpotView.transform, newSleepingSpotState);
            InteractablesController.AddInteractable(sleepingSpotView.transform, InteractableType.SLEEPING,
                InteractionType.Take);

            // SleepingSpotsViewController listens here to track the view, enable it and play the
            // placing sound.
            OnNewSleepingSpotBuilt.Invoke(sleepingSpotView);
        }

        public static void RemovePlacedObjects() {
            // The matching entries are copied with ToList first, because removing from the
            // dictionary while enumerating it directly would throw.
            foreach (var (spotTransform, spotState) in _activeSleepingSpots.Where(kv => kv.Value.IsPlaced).ToList()) {
                InteractablesController.RemoveInteractable(spotTransform);
                _sleepingSpotPool.ReturnItemToPool(spotTransform.GetComponent<SleepingSpotView>());
                _activeSleepingSpots.Remove(spotTransform);
                spotState.Reset();
            }
        }

        /// <summary>
        /// Returns an empty name for targets that are not registered spots, otherwise the
        /// configured display name.
        /// </summary>
        private static string GetInteractionName(Transform transform) {
            _activeSleepingSpots.TryGetValue(transform, out var spotState);
            
            if (spotState == null)
                return "";
            return _currentSettings.InteractionNameToDisplay;
        }

        /// <summary>
        /// Drops the settings, the registry and every listener on the five events; the pool and the
        /// external functions are left as they are.
        /// </summary>
        public static void Deinit() {
            _currentSettings = null;

            _activeSleepingSpots.Clear();
            OnSleepingSpotRepaired.Clear();
            OnSleepingSpotDeactivated.Clear();
            OnNewSleepingSpotBuilt.Clear();
            OnStartedSleeping.Clear();
            OnSleepingSpotInteracted.Clear();
        }

        private static float GetInteractionDistance(Transform x) {
            return _currentSettings.DefaultInteractionDistance;
        }

        /// <summary>
        /// Runs when the player starts interacting, and an inactive spot fails with
        /// ActivationFailureMessage. The target must be a registered spot, since the dictionary
        /// indexer throws for an unknown key.
        /// </summary>
        private static InteractionResult StartInteractionWithObject(InteractionContext interactionContext) {
            var interactionResult = new InteractionResult {
                interactionRange = Settings.DefaultInteractionDistance,
                shouldEnd = false,
                interactableType = InteractableType.SLEEPING,
                interactionType = InteractionType.Take
            };

            var isActive = _activeSleepingSpots[interactionContext.target].IsActive;
            if (isActive)
                interactionResult.succeded = true;
            else {
                interactionResult.interactionFailureMessage = Settings.ActivationFailureMessage;
                interactionResult.succeded = false;
            }

            return interactionResult;
        }

        /// <summary>
        /// Sleeping is offered only when HasEnergyBelowThreshold returns true. The interface then
        /// opens, and the actual sleep starts later from its Sleep button through PerformSleep. An
        /// inactive spot leaves succeded false with no message.
        /// </summary>
        private static InteractionResult PerformInteractionWithObject(InteractionContext interactionContext) {
            var interactionResult = new InteractionResult {
                interactionRange = Settings.DefaultInteractionDistance,
                shouldEnd = false,
                interactionType = InteractionType.Take,
                interactableType = InteractableType.SLEEPING
            };

            var isActive = _activeSleepingSpots[interactionContext.target].IsActive;
            if (isActive) {
                OnSleepingSpotInteracted.Invoke(interactionContext.target);
                if (_externalFunctions.HasEnergyBelowThreshold(Settings.EnergyRequiredThreshold)) {
                    interactionResult.energyCost = 0f;
                    SleepingSpotsViewController.OpenSleepingInterface();
                    interactionResult.succeded = true;
                }
                else {
                    interactionResult.succeded = false;
                    interactionResult.interactionFailureMessage = Settings.NotEnoughEnergyFailureMessage;
                }
            }

            return interactionResult;
        }

        public static SleepingSpotState GetSpotStateByTransform(Transform transform) {
            if (_activeSleepingSpots.TryGetValue(transform, out var spotState))
                return spotState;

            return null;
        }

        private static void EndInteractionWithObject(Transform interactionTarget) {
        }

        /// <summary>
        /// Runs DoSleep up to its first await, which pushes the SLEEPING input region, then returns
        /// while the fade and the time skip continue.
        /// </summary>
        public static void PerformSleep(int hours) {
            DoSleep(hours);
        }

        /// <summary>
        /// Being async void, it cannot be awaited and its exceptions do not reach the caller. Zero
        /// or negative hours do nothing.
        /// </summary>
        private static async void DoSleep(int hours) {
            if (hours > 0) {
                OnStartedSleeping.Invoke();

                _externalFunctions.OnStartSleep?.Invoke();

                // Disable player input
                Input.PushRegion(Input.InputRegion.SLEEPING);

                // Fade out
                await FadeViewController.FadeOut();

                // Wait for 100 ms
                await UniTask.Delay(100);

                // Fast forward in-game time
                GameTimeController.SkipGameTime(DayNightCycleController.Settings.FullDayDurationInSeconds * (hours / 24f));

                // By this point time has been skipped by FullDayDurationInSeconds × hours / 24;
                // for example, a 1200-second day and 8 hours skip 400 seconds. Needs are restored
                // while the screen is still faded out.
                _externalFunctions.OnPlayerSleep.Invoke();
                UpdatePlayerNeeds(hours);
                SoundController.PlayOneTimeSound2D(SoundDatabase.PlayerSleepSettings, 1);

                // Fade in
                await FadeViewController.FadeIn();

                // Re-enable player's input
                Input.RemoveRegion(Input.InputRegion.SLEEPING);

                _externalFunctions.OnEndSleep?.Invoke();
            }
        }

        /// <summary>
        /// Only notifies the external side; the caller closes the interface.
        /// </summary>
        public static void CancelPlayerSleep() {
            _externalFunctions.OnCancelPlayerSleep?.Invoke();
        }

        /// <summary>
        /// Scales each per-hour setting by hours, and health is rounded up to an int; for example,
        /// 1.5 per hour for 3 hours gives 4.5 and restores 5.
        /// </summary>
        private static void UpdatePlayerNeeds(int hours) {
            var sleepingSettings = _currentSettings;
            var energyChange = sleepingSettings.EnergyChangedOnSleep * hours;
            var healthChange = sleepingSettings.HealthChangedOnSleep * hours;
            var hungerChange = sleepingSettings.HungerChangedOnSleep * hours;
            var temperatureChange = sleepingSettings.TemperatureChangedOnSleep * hours;
            _externalFunctions.RestoreEnergy(energyChange);
            _externalFunctions.RestoreHealth(Mathf.CeilToInt(healthChange));
            _externalFunctions.RestoreHunger(hungerChange);
            _externalFunctions.RestoreTemperature(temperatureChange);
        }

        /// <summary>
        /// Computes the same products as UpdatePlayerNeeds, but health stays unrounded, so the
        /// preview can show 4.5 where sleeping restores 5. The values go to both the sleeping
        /// interface and the external preview.
        /// </summary>
        public static void UpdatePotentialNeedsChanges(int hours) {
            var sleepingSettings = _currentSettings;
            var energyChange = sleepingSettings.EnergyChangedOnSleep * hours;
            var healthChange = sleepingSettings.HealthChangedOnSleep * hours;
            var hungerChange = sleepingSettings.HungerChangedOnSleep * hours;
            var temperatureChange = sleepingSettings.TemperatureChangedOnSleep * hours;
            SleepingSpotsViewController.UpdateNeedChanges(energyChange, healthChange, hungerChange, temperatureChange);
            _externalFunctions.ShowPotentialNeedsChanges(energyChange, healthChange, hungerChange, temperatureChange);
        }
    }
}
