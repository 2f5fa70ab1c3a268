/*
 * Tracks every cooking spot in the level as a state keyed by its Transform, counts its fuel time
 * down each frame, burns it out or renews it, and routes interaction, cooking and fuelling through
 * inventory delegates supplied by the host. Preinit registers the save module. Init registers the
 * interaction handler, collects the spots placed in the scene, creates one pool per prefab, hooks
 * building and delivery points, and restores saved built spots at the end of the frame. Update
 * subtracts time and refreshes views, and LateUpdate raises burnout events and removes spent
 * spots. The last spot interacted with is remembered so that CookMeal and AddFuelToCookingSpot can
 * attribute their event and sound to it.
 */
using ALVETRO;
using ALVETRO.DevTools.CommandLine;
using ALVETRO.ObjectPooling;
using MIVEREX.Building;
using MIVEREX.DeliveryPoints;
using MIVEREX.Interactables;
using MIVEREX.Items;
using MIVEREX.SaveLoading;
using MIVEREX.Sound;
using MIVEREX.Time;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MIVEREX.Cooking
{
    using Debug = UnityEngine.Debug;
    /// <summary>
    /// Controls the counting down for the cooking spots, removal of the cooking spots, and handling of interactions.
    /// </summary>
    public static class CookingController
    {
        /// <summary>
        /// Raised by CookMeal with the last spot interacted with, not with a spot passed in by the
        /// caller.
        /// </summary>
        public static readonly Event<Transform, CookingSpotState, ItemRecipe> OnItemCooked = new(false);
        public static readonly Event<CookingSpotView> OnNewCookingSpotBuilt = new(false);
        public static readonly Event<Transform, CookingSpotState> OnCookingSpotActivated = new(false);
        public static readonly Event<Transform, CookingSpotState> OnCookingSpotDeactivated = new(false);
        public static readonly Event<Transform, CookingSpotState> OnCookingSpotInteractedWith = new(false);
        /// <summary>
        /// Raised from LateUpdate in two cases: when a non-renewable spot runs out of time, just
        /// before it is removed, and when a renewable spot's Burnout reaches zero, after which the
        /// spot stays.
        /// </summary>
        public static readonly Event<Transform, CookingSpotType> OnCookingSpotBurnout = new(false);

        /// <summary>
        /// Null after Deinit until the next Init, so nothing that reads it should run between the
        /// two.
        /// </summary>
        public static CookingSettings Settings => _currentSettings;

        [Serializable]
        private class CookingControllerSaveData : ISaveData
        {
            /// <summary>
            /// Only built spots are written here; spots placed in the scene are rebuilt by Init
            /// from the scene itself.
            /// </summary>
            public List<CookingSpotSavedState> states = new List<CookingSpotSavedState>();
        }

        [Serializable]
        private struct CookingSpotSavedState
        {
            /// <summary>
            /// Matched against the IDs in Settings.CookingSpots on load; an ID with no match is
            /// logged and skipped.
            /// </summary>
            public GUID    typeID;
            /// <summary>
            /// Restored as saved rather than reset to Durability, so a half-burnt spot stays
            /// half-burnt after loading.
            /// </summary>
            public float   activeTimeRemaining;
            public float   burnout;
            /// <summary>
            /// A spot saved as inactive is restored but is not made interactable.
            /// </summary>
            public bool    active;
            public Vector3 position;
            public Quaternion rotation;
        }

        /// <summary>
        /// Inventory callbacks supplied by the host through SetDependencyInterface; they must be
        /// assigned before any method that checks, removes or adds items.
        /// </summary>
        public struct DependencyInterface
        {
            public Func<ItemDefinition, int>        GetAvailableItemsCount;
            /// <summary>
            /// The bool it returns is not read by any caller in this class.
            /// </summary>
            public Func<ItemDefinition, int, bool>  RemoveItems;
            /// <summary>
            /// CookMeal ignores the int it returns.
            /// </summary>
            public Func<Item, int, int>             AddItems;
        }

        private const InteractableType                                        INTERACTABLE_TYPE = InteractableType.CookingSpot;
        private static CookingController.DependencyInterface                  _dependencyInterface;
        private static CookingSettings                                        _currentSettings;
        /// <summary>
        /// When true, CanCookMeal always passes and CookMeal takes no ingredients; fuel costs are
        /// unaffected. Both the cookfree command and the debug option flip it.
        /// </summary>
        private static bool                                                   _isFree                     = false;
        /// <summary>
        /// Holds both scene-placed spots (Built false) and built ones (Built true); a Transform
        /// missing here is treated as not being a cooking spot.
        /// </summary>
        private static readonly Dictionary<Transform, CookingSpotState>       _activeCookingSpots         = new(32);
        /// <summary>
        /// Keyed by prefab rather than by type, so several types that share a prefab also share one
        /// pool.
        /// </summary>
        private static readonly Dictionary<CookingSpotView, SceneObjectPool<CookingSpotView>>  _cookingSpotPoolForPrefab  = new();

        /// <summary>
        /// Filled and drained within each LateUpdate, because RemoveCookingSpot edits
        /// _activeCookingSpots and so cannot be called while that dictionary is being enumerated.
        /// </summary>
        private static readonly List<Transform> _cookingSpotsToRemove = new(2);

        /// <summary>
        /// Set only by PerformInteractionWithObject; RemovePlacedObjects clears this field but
        /// leaves the state field below as it is.
        /// </summary>
        private static Transform _latestCookingSpotInteractedWith;
        private static CookingSpotState _latestCookingSpotStateInteractedWith;

        public static void Preinit()
        {
            // Registered under typeof(CookingController), the same key Init later uses to read the
            // data back.
            SaveLoadingController.RegisterModule(typeof(CookingController),
                                                 new SaveLoadingModule()
                                                 {
                                                     SaveDataType = typeof(CookingControllerSaveData),
                                                     PerformSave  = () =>
                                                                    {
                                                                        var saveData = new CookingControllerSaveData();

                                                                        foreach (var (transform, cookingSpotState) in _activeCookingSpots)
                                                                        {
                                                                            // Scene-placed spots are skipped because Init
                                                                            // recreates them from the scene.
                                                                            if (cookingSpotState.Built)
                                                                            {
                                                                                saveData.states.Add(new CookingSpotSavedState()
                                                                                {
                                                                                    typeID                  = cookingSpotState.Type.ID,
                                                                                    activeTimeRemaining     = cookingSpotState.ActiveTimeRemaining,
                                                                                    burnout                 = cookingSpotState.Burnout,
                                                                                    active                  = cookingSpotState.Active,
                                                                                    position                = transform.position,
                                                                                    rotation                = transform.rotation,
                                                                                });
                                                                            }
                                                                        }

                                                                        return saveData;
                                                                    }
                                                 });
        }

        public static void Init(CookingSettings settings)
        {
            // Stored first, because every step below reads it through Settings.
            _currentSettings = settings;

            // Clean up the existing dictionary(We preserve the states across levels, and the
            // SceneObjectPool STILL has the objects if that makes sense)
            _activeCookingSpots.Clear();

            // Register an interaction with the InteractionController first, as adding the scene
            // spots below needs the handler of their type
            var initData = new InteractionHandlerInitData()
            {
                interactionStartHandler   = StartInteractionWithObject,
                interactionPerformHandler = PerformInteractionWithObject,
                interactionEndHandler     = EndInteractionWithObject,
                interactionDistanceHandler = GetInteractionDistance,
                isOverTimeInteraction     = (_) => false,
                getInteractionName        = GetInteractionName,
                getInteractionContext     = (_) => string.Empty,
            };

            InteractablesController.RegisterInteractionHandler(INTERACTABLE_TYPE, initData);

            // CookingSpotViews placed in the scene are found here so that they are available for other controllers as they init.
            var cookingSpotViewsInScene = UnityEngine.Object.FindObjectsByType<CookingSpotView>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            // Each scene spot starts at full Durability with Built false; only spots that start
            // active become interactable now, and the others wait for ActivateCookingSpot, for
            // example when their delivery point completes.
            foreach (var cookingSpotView in cookingSpotViewsInScene)
            {
                var cookingSpotState = new CookingSpotState();
                cookingSpotState.Reset();
                cookingSpotState.Type                   = cookingSpotView.CookingSpotType;
                cookingSpotState.ActiveTimeRemaining    = cookingSpotView.CookingSpotType.Durability;
                cookingSpotState.Burnout                = cookingSpotView.CookingSpotType.Durability;
                cookingSpotState.Built                  = false;
                cookingSpotState.Active                 = cookingSpotView.IsInitiallyActive;
                _activeCookingSpots.Add(cookingSpotView.transform, cookingSpotState);

                if (cookingSpotView.IsInitiallyActive)
                {
                    InteractablesController.AddInteractable(cookingSpotView.transform, INTERACTABLE_TYPE, InteractionType.OnInteract);
                }
            }

            // Pool the objects for buildable objects
            foreach (var cookingSpotData in Settings.CookingSpots)
            {
                // The guard means a prefab shared by several spot types gets a single pool.
                if (!_cookingSpotPoolForPrefab.ContainsKey(cookingSpotData.Type.Prefab))
                {
                    _cookingSpotPoolForPrefab[cookingSpotData.Type.Prefab] = new();
                    _cookingSpotPoolForPrefab[cookingSpotData.Type.Prefab].Init(cookingSpotData.Type.Prefab, null, Settings.CookingSpotPoolSize, false);
                }
            }

            // Register callbacks for building
            var buildingProvider = new BuildingProvider()
            {
                buildingItems                   = settings.ItemsRequiredToActivateCookingSpot,
                getBuildingGameObject           = SpawnCookingSpotObject,
                onBuildingPlaced                = (cookingSpotItem, cookingSpotObject) =>
                {
                    // The object came from SpawnCookingSpotObject, so it is pooled; the new state
                    // starts built and active at full Durability, and OnNewCookingSpotBuilt is
                    // raised before OnCookingSpotActivated.
                    var cookingSpotView = cookingSpotObject.GetComponent<CookingSpotView>();

                    var cookingSpotType = Settings.FindCookingSpotForItem(cookingSpotItem);
                    var cookingSpotState = new CookingSpotState();
                    cookingSpotState.Reset();
                    cookingSpotState.Type                   = cookingSpotType;
                    cookingSpotState.ActiveTimeRemaining    = cookingSpotType.Durability;
                    cookingSpotState.Burnout                = cookingSpotType.Durability;
                    cookingSpotState.Built                  = true;
                    cookingSpotState.Active                 = true;
                    _activeCookingSpots.Add(cookingSpotView.transform        , cookingSpotState);

                    InteractablesController.AddInteractable(cookingSpotView.transform, INTERACTABLE_TYPE, InteractionType.OnInteract);
                    OnNewCookingSpotBuilt.Invoke(cookingSpotView);
                    OnCookingSpotActivated.Invoke(cookingSpotView.transform, cookingSpotState);
                },
                onBuildingCancelled             = (itemDef, go) =>
                {
                    // A cancelled placement was never added to _activeCookingSpots, so returning
                    // its view to the pool is the only cleanup needed.
                    ReturnCookingSpotViewToPool(Settings.FindCookingSpotForItem(itemDef), go.GetComponent<CookingSpotView>());
                },
            };
            BuildingController.RegisterBuildingProvider(buildingProvider);

            // Activate cooking spots when their delivery point is completed
            DeliveryPointsController.OnDeliveryPointCompleted.AddListener((transform, _) =>
            {
                // Transforms that are not tracked cooking spots are ignored inside
                // ActivateCookingSpot.
                ActivateCookingSpot(transform);
            });

            // Add debug options
            CookingDebugOptions.Init(() => _isFree, value => _isFree = value);

            // Deserialize saved state
            if (SaveLoadingController.TryDeserializeAndGetModuleSaveData<CookingControllerSaveData>(typeof(CookingController), out var saveData))
            {
                // Deferred to the end of the frame, so listeners that subscribe later in the same
                // frame still receive the restore events.
                CoroutineUtility.InvokeAtEndOfFrame(() =>
                {
                    foreach (var cookingSpotSavedState in saveData.states)
                    {
                        // Saved data stores only the type ID, so the building item is looked up
                        // again here to reuse the same spawn path as building.
                        ItemDefinition? spotItemDef = null;

                        foreach (var cookingSpotData in Settings.CookingSpots)
                        {
                            if (cookingSpotData.Type.ID == cookingSpotSavedState.typeID)
                            {
                                spotItemDef = cookingSpotData.BuildingItem;
                                break;
                            }
                        }

                        if (!spotItemDef.HasValue)
                        {
                            Debug.LogError($"Could not find item definition for saved state, cooking spot typeID is {cookingSpotSavedState.typeID}");
                            continue;
                        }

                        // Spawns from the pool and moves the object to its saved pose before the
                        // state is registered.
                        var cookingSpotGo   = SpawnCookingSpotObject(spotItemDef.Value);
                        cookingSpotGo.transform.SetPositionAndRotation(cookingSpotSavedState.position, cookingSpotSavedState.rotation);
                        var cookingSpotView = cookingSpotGo.GetComponent<CookingSpotView>();

                        var cookingSpotType = Settings.FindCookingSpotForItem(spotItemDef.Value);
                        var cookingSpotState = new CookingSpotState();
                        cookingSpotState.Reset();
                        cookingSpotState.Type                   = cookingSpotType;
                        // Takes the saved timers instead of Durability, unlike the build and scene
                        // paths.
                        cookingSpotState.ActiveTimeRemaining    = cookingSpotSavedState.activeTimeRemaining;
                        cookingSpotState.Burnout                = cookingSpotSavedState.burnout;
                        cookingSpotState.Built                  = true;
                        _activeCookingSpots.Add(cookingSpotView.transform        , cookingSpotState);

                        OnNewCookingSpotBuilt.Invoke(cookingSpotView);

                        // Spots saved as inactive stay tracked, but they are not made interactable
                        // and raise no activation event.
                        if (cookingSpotSavedState.active)
                        {
                            cookingSpotState.Active = true;

                            InteractablesController.AddInteractable(cookingSpotView.transform, INTERACTABLE_TYPE, InteractionType.OnInteract);
                            OnCookingSpotActivated.Invoke(cookingSpotView.transform, cookingSpotState);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Spawns the cooking spot fire object from the pool, and activates it.
        /// </summary>
        private static GameObject SpawnCookingSpotObject(ItemDefinition itemDef)
        {
            // Fails with KeyNotFoundException if the item's type uses a prefab that Init did not
            // pool, meaning one that is not listed in Settings.CookingSpots.
            var cookingSpotViewFromPool = GetCookingSpotViewFromPool(Settings.FindCookingSpotForItem(itemDef));
            var gameObject = cookingSpotViewFromPool.gameObject;
            gameObject.SetActive(true);
            return gameObject;
        }

        /// <summary>
        /// Transforms not in _activeCookingSpots are ignored. Unlike the building path, this raises
        /// no OnCookingSpotActivated event.
        /// </summary>
        public static void ActivateCookingSpot(Transform transform)
        {
            if (_activeCookingSpots.TryGetValue(transform, out var cookingSpotState))
            {
                InteractablesController.AddInteractable(transform, INTERACTABLE_TYPE, InteractionType.OnInteract);
                cookingSpotState.Active = true;
            }
        }

        /// <summary>
        /// Removes only built spots, returning their views to the pools; scene-placed spots stay
        /// tracked.
        /// </summary>
        public static void RemovePlacedObjects()
        {
            // We modify the dictionary in a call to RemoveCookingSpot while enumerating it, need to copy it first.
            foreach (var (transform, cookingSpotState) in _activeCookingSpots.Where(kv => kv.Value.Built).ToList())
            {
                RemoveCookingSpot(transform, cookingSpotState);
            }

            // Cleared because the remembered spot may just have been returned to its pool.
            _latestCookingSpotInteractedWith = null;
        }

        public static void Deinit()
        {
            // Called after Deinit, Settings reads as null; Init sets it again.
            _currentSettings = null;

            // Clean up the existing dictionary(We preserve the states across levels, and the
            // SceneObjectPool STILL has the objects if that makes sense)
            _activeCookingSpots.Clear();

            // Drops every listener, including those added by other systems, so they must subscribe
            // again after the next Init.
            OnCookingSpotActivated.Clear();
            OnCookingSpotDeactivated.Clear();
            OnNewCookingSpotBuilt.Clear();
            OnCookingSpotInteractedWith.Clear();
            OnItemCooked.Clear();
            OnCookingSpotBurnout.Clear();

            // Deinit created pools
            foreach (var (_, sceneObjectPool) in _cookingSpotPoolForPrefab)
            {
                // Pools are deinitialised and the map is cleared, so the next Init creates fresh
                // pools.
                sceneObjectPool.Deinit();
            }
            _cookingSpotPoolForPrefab.Clear();

            CookingDebugOptions.Deinit();
        }

        public static void SetDependencyInterface(DependencyInterface dependencyInterface)
        {
            _dependencyInterface = dependencyInterface;
        }

        /// <summary>
        /// The multiplier of 1 makes spots lose exactly one unit of game time per unit of
        /// GameTimeController.DeltaTime.
        /// </summary>
        public static void Update()
        {
            // Update cooking spots time
            SubtractFromRemainingCookingSpotsTime(1f);

            // Update Cooking Spot View
            foreach (var (transform, cookingSpotState) in _activeCookingSpots)
            {
                // Passes the remaining fraction of fuel to the view; for example, Durability 60
                // with 15 remaining gives 0.25. Inactive spots are not refreshed.
                if (cookingSpotState.Active)
                    CookingViewController.UpdateCookingSpotView(transform, cookingSpotState.ActiveTimeRemaining / cookingSpotState.Type.Durability);
            }
        }

        /// <summary>
        /// Runs after Update has subtracted this frame's time, so the zero checks below see the
        /// timers already updated for this frame.
        /// </summary>
        public static void LateUpdate()
        {
            // Update cooking spots whether or not they should be removed
            _cookingSpotsToRemove.Clear();
            foreach (var (transform, cookingSpotState) in _activeCookingSpots)
            {
                if (cookingSpotState.Active)
                {
                    // A non-renewable spot with no fuel left burns out and is queued for removal
                    // instead of being removed at once.
                    if (!cookingSpotState.Type.IsRenewable && cookingSpotState.ActiveTimeRemaining <= 0)
                    {
                        OnCookingSpotBurnout.Invoke(transform, cookingSpotState.Type);
                        _cookingSpotsToRemove.Add(transform);
                    }
                    // A renewable spot is never removed; each time Burnout reaches zero it raises
                    // the event and restarts at Durability. For example, with Durability 30 the
                    // event repeats every 30 seconds of burning.
                    if (cookingSpotState.Type.IsRenewable && cookingSpotState.Burnout <= 0)
                    {
                        OnCookingSpotBurnout.Invoke(transform, cookingSpotState.Type);
                        cookingSpotState.Burnout = cookingSpotState.Type.Durability;
                    }
                }
            }

            // Clean up cooking spots
            foreach (var transform in _cookingSpotsToRemove)
            {
                // Removal happens after the loop above has finished, since RemoveCookingSpot
                // changes _activeCookingSpots.
                var cookingSpotState = _activeCookingSpots[transform];
                RemoveCookingSpot(transform, cookingSpotState);
            }
        }

        /// <summary>
        /// Subtracts from the remaining cooking spots time in all active spots
        /// </summary>
        /// <param name="deltaTimeMultiplier"></param>
        public static void SubtractFromRemainingCookingSpotsTime(float deltaTimeMultiplier)
        {
            // For example, a multiplier of 2 with a DeltaTime of 0.016 subtracts 0.032 from each
            // active spot.
            var timeToSubtract = deltaTimeMultiplier * GameTimeController.DeltaTime;

            foreach (var cookingSpotState in _activeCookingSpots.Values)
            {
                // Spots already at zero are skipped entirely, so a renewable spot's Burnout also
                // stops counting down once its fuel is gone.
                if (cookingSpotState.ActiveTimeRemaining <= 0)
                    continue;

                if (cookingSpotState.Active)
                {
                    cookingSpotState.ActiveTimeRemaining = cookingSpotState.ActiveTimeRemaining - timeToSubtract;
                    // Clamped so the remaining time never goes below zero and LateUpdate's check
                    // sees exactly zero.
                    cookingSpotState.ActiveTimeRemaining = Mathf.Max(cookingSpotState.ActiveTimeRemaining, 0);

                    // Burnout is only counted down for renewable types; non-renewable spots are
                    // handled by ActiveTimeRemaining alone.
                    if (cookingSpotState.Type.IsRenewable)
                    {
                        cookingSpotState.Burnout = cookingSpotState.Burnout - timeToSubtract;
                        cookingSpotState.Burnout = Mathf.Max(cookingSpotState.Burnout, 0);
                    }
                }
            }
        }

        public static int GetAvailableFuelItemCount()
        {
            return _dependencyInterface.GetAvailableItemsCount.Invoke(Settings.FuelItemDefinition);
        }

        /// <summary>
        /// Returns the amount of the specified item definition that's in the inventory.
        /// </summary>
        public static int GetAvailableItemsCount(ItemDefinition item)
        {
            return _dependencyInterface.GetAvailableItemsCount.Invoke(item);
        }

        /// <summary>
        /// Compares only the inventory count with FuelItemRequiredCount; for example, 2 held
        /// against 3 required returns false.
        /// </summary>
        public static bool CanAddFuelToCookingSpot(CookingSpotState state)
        {
            return _dependencyInterface.GetAvailableItemsCount.Invoke(Settings.FuelItemDefinition) >= Settings.FuelItemRequiredCount;
        }

        /// <summary>
        /// Does not check the inventory itself, so callers are expected to check
        /// CanAddFuelToCookingSpot first. The time is clamped to Durability, so with Durability 60,
        /// 50 remaining and 20 added per fuel item the spot ends at 60. The sound plays at the last
        /// spot interacted with.
        /// </summary>
        public static void AddFuelToCookingSpot(CookingSpotState state)
        {
            // Subtract items
            _dependencyInterface.RemoveItems.Invoke(Settings.FuelItemDefinition, Settings.FuelItemRequiredCount);

            // Add time remaining
            state.ActiveTimeRemaining = Mathf.Clamp(state.ActiveTimeRemaining + Settings.AddedDurabilityPerFuelItem, 0, state.Type.Durability);

            // Play sound
            SoundController.PlayOneTimeSound(SoundDatabase.CampfirePlaceSettings, _latestCookingSpotInteractedWith.position);
        }

        /// <summary>
        /// Every ingredient is checked even after one fails; a recipe with no ingredients passes.
        /// </summary>
        public static bool CanCookMeal(ItemRecipe recipe)
        {
            if (_isFree)
                return true;

            var result = true;
            foreach (var itemRecipeRequirement in recipe.Ingredients)
            {
                var countInInventory = _dependencyInterface.GetAvailableItemsCount.Invoke(itemRecipeRequirement.Item);
                result &= countInInventory >= itemRecipeRequirement.Count;
            }

            return result;
        }

        /// <summary>
        /// Takes ingredients without checking for them, so it relies on CanCookMeal being called
        /// first unless cooking is free.
        /// </summary>
        public static void CookMeal(ItemRecipe recipe)
        {
            // Subtract items
            if (!_isFree)
            {
                foreach (var itemRecipeRequirement in recipe.Ingredients)
                {
                    _dependencyInterface.RemoveItems.Invoke(itemRecipeRequirement.Item, itemRecipeRequirement.Count);
                }
            }

            // Add items
            var itemSettings    = ItemDatabase.GetItemSettings(recipe.Result.Item);
            // The cooked item starts at the MaxDurability from its settings, and Result.Count
            // copies are added.
            var item            = new Item(recipe.Result.Item, itemSettings.MaxDurability);
            _dependencyInterface.AddItems.Invoke(item, recipe.Result.Count);

            // The spot reported here is the last one interacted with, not one chosen by the
            // caller.
            OnItemCooked.Invoke(_latestCookingSpotInteractedWith, _latestCookingSpotStateInteractedWith, recipe);
        }

        /// <summary>
        /// Flips the same flag as the IsFree debug option and returns a status line, such as
        /// "Cooking is now free.".
        /// </summary>
        [Command("cookfree")]
        public static string ToggleFree()
        {
            _isFree = !_isFree;
            return "Cooking is now " + (!_isFree ? "not " : "") + "free.";
        }

        #region Private Methods
        /// <summary>
        /// Gets the cooking spot view from the pool.
        /// </summary>
        private static CookingSpotView GetCookingSpotViewFromPool(CookingSpotType cookingSpotType)
        {
            // The dictionary indexer throws if no pool exists for this type's prefab.
            return _cookingSpotPoolForPrefab[cookingSpotType.Prefab].GetItemFromPool();
        }

        /// <summary>
        /// Returns the cooking spot view to its pool.
        /// </summary>
        /// <param name="view"></param>
        private static void ReturnCookingSpotViewToPool(CookingSpotType cookingSpotType, CookingSpotView view)
        {
            // The view goes back to the pool keyed by the type's prefab, which is the same pool
            // GetCookingSpotViewFromPool took it from.
            _cookingSpotPoolForPrefab[cookingSpotType.Prefab].ReturnItemToPool(view);
        }

        /// <summary>
        /// The event fires before the entry is removed, so listeners can still query the spot. A
        /// built spot's view goes back to the pool whose key is the prefab of state.Type; a spot
        /// placed in the scene never came from a pool and stays where it is.
        /// </summary>
        private static void RemoveCookingSpot(Transform transform, CookingSpotState state)
        {
            OnCookingSpotDeactivated.Invoke(transform, state);
            _activeCookingSpots.Remove(transform);
            InteractablesController.RemoveInteractable(transform);
            if (state.Built)
                ReturnCookingSpotViewToPool(state.Type, transform.GetComponent<CookingSpotView>());
        }

        /// <summary>
        /// Returns the interaction name to display for the cooking spot, or an empty string if it is unknown.
        /// </summary>
        private static string GetInteractionName(Transform transform)
        {
            // An unknown transform leaves the state null, which gives an empty name.
            _activeCookingSpots.TryGetValue(transform, out var cookingSpotState);
            if (cookingSpotState == null)
                return "";

            // A name set on the type takes priority over the default name in the settings.
            if (!string.IsNullOrEmpty(cookingSpotState.Type.InteractionName))
                return cookingSpotState.Type.InteractionName;

            return _currentSettings.InteractionNameToDisplay;
        }

        /// <summary>
        /// Every cooking spot uses the same distance from the settings.
        /// </summary>
        private static float GetInteractionDistance(Transform _)
        {
            return _currentSettings.DefaultInteractionDistance;
        }

        /// <summary>
        /// Always succeeds and never ends the interaction; it neither reads nor changes any spot
        /// state.
        /// </summary>
        private static InteractionResult StartInteractionWithObject(InteractionContext interactionContext)
        {
            return new InteractionResult
            {
                interactionRange    = Settings.DefaultInteractionDistance,
                shouldEnd           = false,
                interactableType    = InteractableType.CookingSpot,
                interactionType     = InteractionType.OnInteract,
                succeded            = true,
            };
        }

        /// <summary>
        /// Remembers the cooking spot that was interacted with and notifies listeners.
        /// </summary>
        private static InteractionResult PerformInteractionWithObject(InteractionContext interactionContext)
        {
            var performResult = new InteractionResult
            {
                interactionRange    = Settings.DefaultInteractionDistance,
                shouldEnd           = false,
                interactableType    = InteractableType.CookingSpot,
                interactionType     = InteractionType.OnInteract,
                succeded            = true,
            };

            // Each AddInteractable call in this class follows adding the transform's entry, and
            // RemoveCookingSpot removes both, so the target is expected to be tracked here.
            var cookingSpotState = _activeCookingSpots[interactionContext.target];
            _latestCookingSpotInteractedWith = interactionContext.target;
            _latestCookingSpotStateInteractedWith = cookingSpotState;
            OnCookingSpotInteractedWith.Invoke(interactionContext.target, cookingSpotState);
            return performResult;
        }

        /// <summary>
        /// Called by InteractionController when the interaction context is removed and interaction state is changed to finished.
        /// </summary>
        private static void EndInteractionWithObject(Transform interactionTarget)
        {
        }
        #endregion
    }
}
