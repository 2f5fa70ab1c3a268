/*
 * Tracks every destroyable view in the scene, keyed by its transform, with one state object per
 * view. Preinit registers the save module. Init needs the settings, registers the interaction
 * handlers, merges saved states by GUID and either hides destroyed objects or makes the others
 * interactable. PerformInteraction counts hits and, at the threshold, destroys the object, while
 * Update counts down respawn timers and re-registers objects that come back. The expected order is
 * Preinit, then Init, then Update each frame, and finally Deinit.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Interactables;
using MIVEREX.Items;
using MIVEREX.SaveLoading;
using MIVEREX.Sound;
using MIVEREX.Time;
using UnityEngine;

namespace MIVEREX.Destroyables
{
    /// <summary>
    /// Trees and rocks worn down by tool hits: each perform is one hit; the last one drops the
    /// type's items, hides the object and starts its respawn timer. Destroyed objects are saved.
    /// </summary>
    public static class DestroyablesController
    {
        /// <summary>
        /// Holds only objects that differ from a fresh state (see PerformSave); anything absent
        /// loads as untouched.
        /// </summary>
        [Serializable]
        private class DestroyablesSaveData : ISaveData
        {
            public List<DestroyableSavedState> states = new List<DestroyableSavedState>();
        }

        [Serializable]
        private struct DestroyableSavedState
        {
            /// <summary>
            /// Transforms change from one session to the next, so the view's GUID is what matches a
            /// saved entry to its scene object on load.
            /// </summary>
            public GUID id;
            public int hitsTaken;
            public bool isDestroyed;
            public float respawnTimeLeft;
        }

        public static readonly Event<Transform, DestroyableState> OnInteractionPerformed = new Event<Transform, DestroyableState>(false);
        public static readonly Event<Transform, DestroyableState> OnObjectDestroyed = new Event<Transform, DestroyableState>(false);
        public static readonly Event<Transform, DestroyableState> OnObjectRespawned = new Event<Transform, DestroyableState>(false);

        /// <summary>
        /// Both dictionaries are keyed by the view's transform and filled together in Init. The
        /// capacity of 128 is only the initial size.
        /// </summary>
        private static readonly Dictionary<Transform, DestroyableState> _states = new Dictionary<Transform, DestroyableState>(128);
        private static readonly Dictionary<Transform, DestroyableObjectView> _views = new Dictionary<Transform, DestroyableObjectView>(128);
        /// <summary>
        /// Null before Init and after Deinit. GetTypeSettings dereferences it, so the handlers only
        /// work between those two calls.
        /// </summary>
        private static DestroyablesSettings _settings;

        public static void Preinit()
        {
            // Must run before any save, because the save system calls PerformSave through this
            // registration.
            SaveLoadingController.RegisterModule(typeof(DestroyablesController), new SaveLoadingModule
            {
                SaveDataType = typeof(DestroyablesSaveData),
                PerformSave = PerformSave
            });
        }

        public static void Init(DestroyablesSettings settings)
        {
            _settings = settings;
            // Clearing first lets Init run again without the Add calls below throwing on duplicate
            // keys.
            _states.Clear();
            _views.Clear();

            InteractablesController.RegisterInteractionHandler(InteractableType.Destroyable, new InteractionHandlerInitData
            {
                interactionStartHandler = StartInteraction,
                interactionPerformHandler = PerformInteraction,
                interactionEndHandler = _ => { },
                getInteractionName = transform => GetTypeSettings(transform).InteractionNameToDisplay,
                getInteractionContext = _ => string.Empty,
                isOverTimeInteraction = _ => true,
                interactionDistanceHandler = transform => GetTypeSettings(transform).InteractionDistance
            });

            // Keyed by GUID; if two saved entries share an id, the later one wins.
            var savedStates = new Dictionary<GUID, DestroyableSavedState>();
            if (SaveLoadingController.TryDeserializeAndGetModuleSaveData<DestroyablesSaveData>(typeof(DestroyablesController), out var saveData))
            {
                foreach (var savedState in saveData.states)
                    savedStates[savedState.id] = savedState;
            }

            // Inactive objects are included, so views hidden by an earlier destruction are still
            // found and tracked.
            var views = UnityEngine.Object.FindObjectsByType<DestroyableObjectView>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var view in views)
            {
                var state = new DestroyableState { ID = view.ID, Type = view.Type };
                // A view with no saved entry keeps a fresh state: zero hits and not destroyed.
                if (savedStates.TryGetValue(view.ID, out var savedState))
                {
                    state.HitsTaken = savedState.hitsTaken;
                    state.IsDestroyed = savedState.isDestroyed;
                    state.RespawnTimeLeft = savedState.respawnTimeLeft;
                }

                _states.Add(view.transform, state);
                _views.Add(view.transform, view);

                // Destroyed objects are hidden instantly and left out of the interactables; Update
                // adds them back when they respawn.
                if (state.IsDestroyed)
                    view.PlayDestructionAnimation(true);
                else
                    InteractablesController.AddInteractable(view.transform, InteractableType.Destroyable, InteractionType.OverTime);
            }
        }

        public static void Update()
        {
            // Only state properties change inside the loop and no keys are added or removed, so
            // the enumeration stays valid.
            foreach (var (transform, state) in _states)
            {
                // For types that do not respawn, the timer is never decremented and the object
                // stays destroyed.
                if (!state.IsDestroyed || !GetTypeSettings(transform).Respawns) continue;

                state.RespawnTimeLeft -= GameTimeController.DeltaTime;
                // The test is > 0, so reaching exactly 0 respawns the object. For example, a timer
                // of 3 with a delta of 0.5 respawns on the sixth update.
                if (state.RespawnTimeLeft > 0f) continue;

                state.IsDestroyed = false;
                // Resetting hits makes GetProgress start again from 0 on the respawned object.
                state.HitsTaken = 0;
                state.RespawnTimeLeft = 0f;
                InteractablesController.AddInteractable(transform, InteractableType.Destroyable, InteractionType.OverTime);
                OnObjectRespawned.Invoke(transform, state);
            }
        }

        public static void Deinit()
        {
            _settings = null;
            _states.Clear();
            _views.Clear();
            OnInteractionPerformed.Clear();
            OnObjectDestroyed.Clear();
            OnObjectRespawned.Clear();
        }

        private static DestroyableTypeSettings GetTypeSettings(Transform transform)
        {
            // Throws KeyNotFoundException for an unregistered transform and NullReferenceException
            // when _settings is null.
            return _settings.GetSettings(_states[transform].Type);
        }

        private static InteractionResult StartInteraction(InteractionContext context)
        {
            var typeSettings = GetTypeSettings(context.target);
            var result = new InteractionResult
            {
                interactableType = InteractableType.Destroyable,
                interactionType = InteractionType.PreInteraction,
                interactionRange = typeSettings.InteractionDistance,
                interactionAnimation = typeSettings.InteractionAnimation,
                energyCost = typeSettings.EnergyCost,
                interactionProgress01 = GetProgress(context.target)
            };

            // The tool is checked before energy, so the wrong-tool message wins when both checks
            // fail. The progress set above lets the UI show hits already taken, even on failure.
            if (!context.equippedItem.Definition.IsItemType(typeSettings.RequiredItemType, typeSettings.RequiredItemSubtype))
            {
                result.interactionFailureMessage = typeSettings.IncorrectToolMessage;
                return result;
            }

            // Only empty energy blocks the interaction; the cost is not compared, so 0.1 energy
            // against a cost of 5 still passes.
            if (context.energyAmount <= 0f)
            {
                result.interactionFailureMessage = typeSettings.NotEnoughEnergyMessage;
                return result;
            }

            result.succeded = true;
            return result;
        }

        /// <summary>
        /// One hit.
        /// </summary>
        private static InteractionResult PerformInteraction(InteractionContext context)
        {
            var state = _states[context.target];
            var typeSettings = GetTypeSettings(context.target);
            var result = new InteractionResult
            {
                interactableType = InteractableType.Destroyable,
                interactionType = InteractionType.PreInteraction,
                interactionRange = typeSettings.InteractionDistance,
                energyCost = typeSettings.EnergyCost
            };

            // A hit that arrives after destruction ends the interaction without counting, dropping
            // items or charging durability.
            if (state.IsDestroyed)
            {
                result.shouldEnd = true;
                return result;
            }

            state.HitsTaken++;
            var isTree = state.Type == DestroyableType.Tree;
            SoundController.PlayOneTimeSound(isTree ? SoundDatabase.ChopWoodSettings : SoundDatabase.ChopRockSettings, context.target.position);
            result.succeded = true;
            result.durabilityCost = typeSettings.DurabilityCost;
            OnInteractionPerformed.Invoke(context.target, state);

            // Because the test is >=, a HitsToDestroy of 0 or 1 destroys on the first hit, as does
            // a saved hit count above a threshold that has since been lowered.
            if (state.HitsTaken >= typeSettings.HitsToDestroy)
            {
                state.IsDestroyed = true;
                state.RespawnTimeLeft = typeSettings.RespawnTimeInSeconds;
                InteractablesController.RemoveInteractable(context.target);

                foreach (var drop in typeSettings.Drops)
                {
                    // Items are dropped one at a time, so a count of 3 makes three calls. The
                    // result of TryDropItem is not checked.
                    for (var i = 0; i < drop.count; i++)
                        DroppedItemsController.TryDropItem(context.target, new Item(drop.itemDef), 1f, true);
                }

                SoundController.PlayOneTimeSound(isTree ? SoundDatabase.DestroyTreeSettings : SoundDatabase.DestroyRockSettings, context.target.position);
                OnObjectDestroyed.Invoke(context.target, state);
                result.shouldEnd = true;
            }

            // Computed after any destruction, so the final hit reports full progress, for example
            // 3 of 3 giving 1.
            result.interactionProgress01 = GetProgress(context.target);
            return result;
        }

        private static float GetProgress(Transform transform)
        {
            // Max(1, …) avoids dividing by zero. Two hits out of five gives 0.4. The result is not
            // clamped to 1.
            return (float)_states[transform].HitsTaken / Mathf.Max(1, GetTypeSettings(transform).HitsToDestroy);
        }

        private static ISaveData PerformSave()
        {
            var saveData = new DestroyablesSaveData();
            foreach (var state in _states.Values)
            {
                // Untouched objects are skipped; loading treats a missing entry as a fresh state,
                // so the outcome is the same.
                if (state.HitsTaken == 0 && !state.IsDestroyed) continue;

                saveData.states.Add(new DestroyableSavedState
                {
                    id = state.ID,
                    hitsTaken = state.HitsTaken,
                    isDestroyed = state.IsDestroyed,
                    respawnTimeLeft = state.RespawnTimeLeft
                });
            }
            return saveData;
        }
    }
}
