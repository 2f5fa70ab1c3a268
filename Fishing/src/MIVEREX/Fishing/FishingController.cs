/*
 * Tracks how many fish each fishing spot in the scene holds, saves and restores those counts,
 * refills them over game time and runs the fishing interaction. Preinit registers the save module,
 * and Init then runs with the settings. Init loads saved states, matches them to scene views by
 * ID, creates full states for new spots and registers every spot transform with the interaction
 * system. Update restores one catch per respawn interval until a spot is full again. The start
 * handler checks whether fishing may begin. The perform handler picks a random item, hands it
 * over, raises OnItemFished and removes one catch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using MIVEREX.Interactables;
using MIVEREX.Items;
using MIVEREX.SaveLoading;
using MIVEREX.Sound;
using MIVEREX.Time;
using UnityEngine;

namespace MIVEREX.Fishing
{
    /// <summary>
    /// Per-spot record that is saved and loaded. The view is not serialized, so Init reattaches it
    /// after loading.
    /// </summary>
    [Serializable]
    public class FishingSpotState
    {
        public GUID id;
        /// <summary>
        /// Catches currently available, kept between 0 and MaxFishInSpot. timeToSpawnLeft is the
        /// game time left until one more catch is added.
        /// </summary>
        public int attemptsLeft;
        public float timeToSpawnLeft;
        [NonSerialized] public FishingSpotView view;
    }
    
    public static class FishingController
    {
        [Serializable]
        private class FishingControllerSaveData : ISaveData
        {
            public List<FishingSpotState> states = new List<FishingSpotState>();
        }
        
        /// <summary>
        /// Holds every known state, including loaded states with no matching view in this scene.
        /// Update iterates this list.
        /// </summary>
        private static readonly List<FishingSpotState> fishingSpotStates = new List<FishingSpotState>();
        /// <summary>
        /// Holds only states whose view exists in this scene, keyed by transform, so interaction
        /// targets can be looked up directly.
        /// </summary>
        private static readonly Dictionary<Transform, FishingSpotState> statesByViewTransform = new Dictionary<Transform, FishingSpotState>(32);

        private const InteractableType INTERACTABLE_TYPE = InteractableType.FishingSpot;

        private static FishingSettings currentSettings;
        public static FishingSettings Settings => currentSettings;

        public static void Preinit()
        {
            SaveLoadingController.RegisterModule(typeof(FishingController), new SaveLoadingModule()
            {
                SaveDataType = typeof(FishingControllerSaveData),
                PerformSave = () =>
                {
                    // Only states with a view in this scene are saved, so loaded states with no
                    // matching view are left out of the next save.
                    return new FishingControllerSaveData()
                    {
                        states = statesByViewTransform.Values.ToList()
                    };
                }
            });
        }

        public static void Init(FishingSettings settings)
        {
            currentSettings = settings;

            // Inactive objects are included, so disabled spots keep their stock and get registered
            // too.
            FishingSpotView[] fishingSpotViews = GameObject.FindObjectsByType<FishingSpotView>(FindObjectsInactive.Include,
                                                                     FindObjectsSortMode.None);

            // Both collections are cleared first, because Dictionary.Add below throws if the same
            // transform is added again on a repeated Init.
            statesByViewTransform.Clear();
            fishingSpotStates.Clear();

            InteractionHandlerInitData fishingInteractionHandlerInitData = new InteractionHandlerInitData()
            {
                interactionStartHandler = StartInteractionWithObject,
                interactionPerformHandler = PerformInteractionWithObject,
                interactionEndHandler = EndInteractionWithObject,
                interactionDistanceHandler = GetInteractionDistance,
                isOverTimeInteraction = _ => true,
                getInteractionName = _ => currentSettings.FishingActionName,
                getInteractionContext = _ => string.Empty,
            };
            
            InteractablesController.RegisterInteractionHandler(INTERACTABLE_TYPE, fishingInteractionHandlerInitData);

            // Saved states go into the list before views are scanned, so FindStateByViewID can
            // match them by ID instead of creating fresh ones.
            if (SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(FishingController),
                                                                         out FishingControllerSaveData saveData))
            {
                foreach (FishingSpotState state in saveData.states)
                {
                    fishingSpotStates.Add(state);
                }
            }

            foreach (FishingSpotView fishingSpotView in fishingSpotViews)
            {
                FishingSpotState state = FindStateByViewID(fishingSpotView.ID);

                if (state == null)
                {
                    // A spot with no saved state starts full. For example, with the defaults it
                    // holds 7 catches and draws a timer from the 90–120 range.
                    state = new FishingSpotState()
                    {
                        id = fishingSpotView.ID,
                        attemptsLeft = currentSettings.MaxFishInSpot,
                        timeToSpawnLeft = currentSettings.FishRespawnInterval.GetRandomValue()
                    };
                    
                    fishingSpotStates.Add(state);
                }

                state.view = fishingSpotView;
                // Each view must have its own transform. Two FishingSpotView components on one
                // GameObject would make Add throw.
                statesByViewTransform.Add(fishingSpotView.transform, state);

                InteractablesController.AddInteractable(fishingSpotView.transform, INTERACTABLE_TYPE, InteractionType.Instant);
            }
        }

        /// <summary>
        /// Linear search that returns the first state with the ID, or null if none matches.
        /// </summary>
        private static FishingSpotState FindStateByViewID(GUID id)
        {
            foreach (FishingSpotState state in fishingSpotStates)
            {
                if (state.id == id)
                {
                    return state;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Update and the handlers read currentSettings, so they must not run between Deinit and
        /// the next Init. fishingSpotStates is kept until Init clears it.
        /// </summary>
        public static void Deinit()
        {
            currentSettings = null;
            statesByViewTransform.Clear();

            // Removes subscribers so handlers from a previous session do not fire after re-init.
            OnItemFished.Clear();
        }

        private static float GetInteractionDistance(Transform o) => currentSettings.DefaultInteractionDistance;

        /// <summary>
        /// Raised on each successful catch with the spot transform, its state and the definition of
        /// the caught item.
        /// </summary>
        public static ALVETRO.Event<Transform, FishingSpotState, ItemDefinition> OnItemFished = new ALVETRO.Event<Transform, FishingSpotState, ItemDefinition>(false);

        /// <summary>
        /// A timer counts down only while a spot is below its maximum. At zero, one catch is added
        /// and a new interval is drawn, with any overshoot discarded. Example: with 6 of 7 catches
        /// and a timer of 100, after 100 seconds of game time the spot holds 7 and its timer stops.
        /// </summary>
        public static void Update()
        {
            foreach (FishingSpotState state in fishingSpotStates)
            {
                if (state.attemptsLeft < currentSettings.MaxFishInSpot)
                {
                    state.timeToSpawnLeft -= GameTimeController.DeltaTime;
                    
                    if (state.timeToSpawnLeft <= 0.0f)
                    {
                        state.attemptsLeft++;
                        state.timeToSpawnLeft = currentSettings.FishRespawnInterval.GetRandomValue();
                    }
                }
            }
        }

        private static bool _showGUI = false;

        public static void OnGUI()
        {
        }

        /// <summary>
        /// Checks run in this order: tool type, tool durability, energy, then spot stock. The first
        /// failure returns with succeded false and its message. Nothing is consumed here, and the
        /// start sound plays only once every check passes.
        /// </summary>
        private static InteractionResult StartInteractionWithObject(InteractionContext interactionContext)
        {
            InteractionResult result = new InteractionResult()
            {
                interactionAnimation = Settings.InteractionAnimation,
                interactionRange = Settings.DefaultInteractionDistance,
                shouldEnd = false,
                interactableType = INTERACTABLE_TYPE,
                interactionType = Interactables.InteractionType.OverTime,
                energyCost = Settings.EnergyCost,
                interactionDuration = Settings.InteractionAnimation.length,
                succeded = false
            };

            // equippedItem is dereferenced without a check, so the caller must always supply one.
            ItemDefinition equippedItemDefinition = interactionContext.equippedItem.Definition;

            if (!equippedItemDefinition.IsItemType(Settings.RequiredItemType, Settings.RequiredItemSubtype))
            {
                result.interactionFailureMessage = Settings.IncorrectToolMessage;
                return result;
            }

            if (interactionContext.equippedItem.Durability <= 0.0f)
            {
                result.interactionFailureMessage = Settings.BrokenToolMessage;
                return result;
            }

            if (interactionContext.energyAmount < Settings.EnergyCost)
            {
                result.interactionFailureMessage = Settings.NotEnoughEnergyMessage;
                return result;
            }

            // A target that was never registered in Init fails with a fixed, unlocalized message.
            if (statesByViewTransform.TryGetValue(interactionContext.target, out FishingSpotState spotState))
            {
                if (spotState.attemptsLeft <= 0)
                {
                    result.interactionFailureMessage = Settings.FishingSpotEmpty;
                    return result;
                }
                
                SoundController.PlayOneTimeSound(SoundDatabase.StartFishingSettings, interactionContext.target.position);
            }
            else
            {
                result.interactionFailureMessage = "INVALID_FISHING_SPOT";
                result.succeded = false;
                return result;
            }

            result.succeded = true;
            return result;
        }

        /// <summary>
        /// Energy and tool type are checked again, but durability is not. A successful catch
        /// consumes one attempt and reports the tool durability and energy costs.
        /// </summary>
        private static InteractionResult PerformInteractionWithObject(InteractionContext interactionContext)
        {
            InteractionResult result = new InteractionResult()
            {
                interactionAnimation = Settings.InteractionAnimation,
                interactionRange = Settings.DefaultInteractionDistance,
                interactionType = Interactables.InteractionType.OverTime,
                interactionDuration = Settings.InteractionAnimation.length,
                shouldEnd = false,
                interactableType = INTERACTABLE_TYPE,
                succeded = false
            };
            
            // The indexer throws if the target is not registered, so this handler relies on the
            // start handler having accepted the same target.
            FishingSpotState state = statesByViewTransform[interactionContext.target];

            // This early return leaves shouldEnd false, unlike the paths below.
            if (interactionContext.energyAmount < Settings.EnergyCost)
            {
                result.interactionFailureMessage = Settings.NotEnoughEnergyMessage;
                return result;
            }
            
            ItemDefinition equippedItemDefinition = interactionContext.equippedItem.Definition;

            result.succeded = equippedItemDefinition.IsItemType(Settings.RequiredItemType, Settings.RequiredItemSubtype);

            if (result.succeded)
            {
                // Random.Range with int arguments excludes the maximum. With 3 fishable items the
                // index is 0, 1 or 2. An empty list makes the indexing throw.
                ItemDefinition definition = Settings.FishableItems[UnityEngine.Random.Range(0, Settings.FishableItems.Count)];
                ItemSettings itemSettings = ItemDatabase.GetItemSettings(definition);
                // The caught item is created at the full durability listed for it in the item
                // database.
                Item fishItem = new Item(definition, itemSettings.MaxDurability);

                // The stock is checked again because it may have dropped to zero since the start
                // handler ran. In that case nothing is given and no costs are set.
                if (statesByViewTransform.TryGetValue(interactionContext.target, out FishingSpotState spotState) && spotState.attemptsLeft > 0)
                {
                    // The item is handed over before the event fires and before the stock is
                    // decremented.
                    interactionContext.itemAdditionOrDropFunction.Invoke(fishItem, 1);
                    OnItemFished.Invoke(interactionContext.target, state, definition);
                    spotState.attemptsLeft--;
                    result.durabilityCost = Settings.ToolDurabilityCost;
                    result.energyCost = Settings.EnergyCost;
                }
                else
                {
                    result.succeded = false;
                    result.interactionFailureMessage = currentSettings.FishingSpotEmpty;
                }
                
                // The catch sound plays whether or not a fish was actually given.
                SoundController.PlayOneTimeSound(SoundDatabase.CatchFishSettings, interactionContext.target.position);
            }
            else
            {
                result.interactionFailureMessage = Settings.IncorrectToolMessage;
            }
            
            // Ends the interaction after a single attempt, so each catch requires a new
            // interaction.
            result.shouldEnd = true;
            return result;
        }

        private static void EndInteractionWithObject(Transform interactionTarget)
        {
        }
    }
}
