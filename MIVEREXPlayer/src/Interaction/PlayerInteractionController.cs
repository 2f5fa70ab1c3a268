/*
 * Runs the player's interactions with world objects. A start request is rejected while on cooldown
 * or busy; otherwise it builds an InteractionContext holding the player's energy, the equipped
 * tool and inventory callbacks, and asks InteractablesController to start. Depending on the
 * returned InteractionType, it either performs at once or starts a coroutine that reports progress
 * and later performs the interaction. A timed action lowers the energy need's AdditionalChangeRate
 * by its cost, and EndInteractionWithCurrentTarget puts that back, stops the coroutines, raises
 * OnInteractionEnded and clears the state. All state is static, and reads of it fail until Init
 * has created the state object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ALVETRO;
using ALVETRO.Interfaces;
using MIVEREX.Hints;
using MIVEREX.Interactables;
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.Items.Tools;
using UnityEngine;
using static ALVETRO.CoroutineUtility;

namespace MIVEREX.Player.Interaction
{
    using Event = ALVETRO.Event;
    using Debug = UnityEngine.Debug;
    using Time = UnityEngine.Time;
    /// <summary>
    /// LatestInteractionResult and LatestInteractionContext are set to null whenever an action
    /// ends, and when an Instant interaction completes.
    /// </summary>
    public class PlayerInteractionState : ModuleState
    {
        /// <summary>
        /// Stamped on every start attempt that passes the guards, even one the interactable then
        /// refuses, so failed attempts also start the cooldown.
        /// </summary>
        public float LatestInteractionTime;
        public bool IsPerformingAnAction;
        public InteractionResult? LatestInteractionResult;
        public InteractionContext? LatestInteractionContext;
    }
    
    public static class PlayerInteractionController
    {
        // ======= EVENTS ============
        public static readonly Event<InteractionType> OnInteractionStarted = new(false);
        public static readonly Event OnInteractionEnded = new(false);
        public static readonly Event<float> OnInteractionProgressIncreased = new(false);

        // ======= API ===============
        public static bool IsPerformingAnAction => _playerInteractionState.IsPerformingAnAction;
        
        // ======= LOCAL ==============
        private static PlayerInteractionState _playerInteractionState;
        private static PlayerSettings _generalSettings;
        /// <summary>
        /// Set only while a PreInteraction coroutine is tracked. EndInteractionWithCurrentTarget
        /// stops it and sets it back to null.
        /// </summary>
        private static Coroutine _interactionOverTimeRoutine;
        /// <summary>
        /// Handle for the OneTimeInteraction coroutine, tracked the same way as the PreInteraction
        /// one.
        /// </summary>
        private static Coroutine _delayedInteractionRoutine;
        private static InteractableObject _objectCurrentlyBeingInteractedWith;
        private static float _currentInteractionDuration;
        private static float _currentInteractableRequiredDuration;
        /// <summary>
        /// The exact amount subtracted from the energy change rate at start. End adds it back once
        /// and zeroes it, so the rate is restored at most once per drain.
        /// </summary>
        private static float _appliedEnergyDrain;

        /// <summary>
        /// Replaces the state with a fresh instance, so IsPerformingAnAction starts as false and
        /// the cooldown timestamp starts at 0.
        /// </summary>
        public static void Init(PlayerSettings generalSettings)
        {
            _generalSettings = generalSettings;
            _playerInteractionState = new PlayerInteractionState();
            _delayedInteractionRoutine = null;
        }

        /// <summary>
        /// Listeners are cleared before ending the current action, so the OnInteractionEnded raised
        /// by that call reaches no listener.
        /// </summary>
        public static void Deinit()
        {
            OnInteractionStarted.Clear();
            OnInteractionEnded.Clear();
            OnInteractionProgressIncreased.Clear();
            EndInteractionWithCurrentTarget();
        }
        
        /// <summary>
        /// Picks the interactable closest to the player's current position; the reported distance
        /// is discarded.
        /// </summary>
        public static InteractableObject ScanForInteractableObjects()
        {
            var closestInteractable = InteractablesController.GetClosestInteractable(
                PlayerController.PlayerTransform.position,
                out float distance);

            return closestInteractable;
        }
        
        /// <summary>
        /// Returns null when obj is null, the cooldown has not elapsed, or an action is already
        /// running. Otherwise it returns the interactable's result, which the Instant case replaces
        /// with the result of the perform call.
        /// </summary>
        public static InteractionResult? StartInteractionWithObject(InteractableObject obj)
        {
            if (obj == null)
            {
                return null;
            }
            
            // The check is inclusive: with LatestInteractionTime 10 and InteractionCooldown 0.5,
            // calls up to and including Time.time 10.5 are rejected.
            if(Time.time <= _playerInteractionState.LatestInteractionTime + _generalSettings.InteractionCooldown)
            {
                return null;
            }

            if (_playerInteractionState.IsPerformingAnAction)
            {
                return null;
            }

            _playerInteractionState.LatestInteractionTime = Time.time;
            
            // When no tool is equipped, hasEquippedItem is false and the context gets null item
            // settings.
            bool hasEquippedItem = InventoryController.TryGetEquippedItemInSlot(ItemTargetSlot.Tool, out Item equippedItem);

            // The inventory operations travel as delegates, so the interactable can count, remove
            // and add items through the context alone.
            _playerInteractionState.LatestInteractionContext = new InteractionContext
            {
                target = obj.Transform,
                equippedItem = equippedItem,
                energyAmount = PlayerController.NeedStates[(int)PlayerNeed.Energy].CurrentAmount,
                equippedItemSettings = hasEquippedItem ? ItemDatabase.GetItemSettings(equippedItem.Definition) : null,
                interactionCancellationCallback = EndInteractionWithCurrentTarget,
                itemCountCheckerFunction = InventoryController.GetItemCountInStorage,
                itemRemovalFunction = InventoryController.TryRemoveItemFromStorage,
                itemAdditionOrDropFunction = (Item item, int count) =>
                {
                    // Example: with count 5 and leftOver 2, 3 items are reported through
                    // OnItemAddedWhenAddingOrDropping, and the other 2 are dropped one by one at
                    // the player's transform.
                    InventoryController.TryAddItemsToStorage(item, out int leftOver, count);
                    
                    int actuallyAdded = count - leftOver;
                    if(actuallyAdded > 0) InventoryController.OnItemAddedWhenAddingOrDropping.Invoke(item, actuallyAdded);

                    for (int i = 0; i < leftOver; i++)
                    {
                        DroppedItemsController.TryDropItem(PlayerController.PlayerTransform, item, 1, false, DroppedItemSource.Manual);
                    }
                    // Always returns 0, because anything that did not fit has been dropped.
                    return 0;
                },
                itemAdditionFunction = (Item item, int count) =>
                {
                    InventoryController.TryAddItemsToStorage(item, out int diff, count);
                    // Unlike the add-or-drop function, this returns the leftover count and drops
                    // nothing.
                    return diff;
                },
                storageContentsGetterFunction = () => InventoryController.MainStorageSlotStates
            };
            
            InteractionResult result = InteractablesController.StartInteractionWithObject(
                _playerInteractionState.LatestInteractionContext.Value);
            _playerInteractionState.LatestInteractionResult = result;
            
            // On failure, only the result is stored; there is no rotation, no cost and no event.
            if (result.succeded) 
            {
                _playerInteractionState.IsPerformingAnAction = true;
                
                // Rotate to face the target
                Vector3 targetDirection = obj.Transform.position;
                targetDirection -= PlayerController.PlayerTransform.position;
                // The height difference is removed before normalizing, so the player turns only
                // around the vertical axis.
                targetDirection.y = 0;
                targetDirection.Normalize();

                PlayerController.Rotate(targetDirection);
                
                // Fill percentage (0 - 1) passed to the progress bar, 0 = empty bar, 1 = full bar
                float progressBarValue = 0;

                // The PreInteraction case reads its wind-up and wind-down times from these
                // settings, and the durability step reads MaxDurability.
                ToolSettings toolSettings = _playerInteractionState.LatestInteractionContext.Value.equippedItemSettings as ToolSettings;
                switch (result.interactionType)
                {
                    case InteractionType.PreInteraction:
                        // The energy cost becomes a drain on the change rate while the action
                        // runs; EndInteractionWithCurrentTarget adds it back.
                        PlayerController.NeedStates[(int)PlayerNeed.Energy].AdditionalChangeRate -= result.energyCost;
                        Debug.Log($"[DEBUG] Removing {result.energyCost} additional energy change rate.");
                        
                        // Ending a tracked earlier routine restores its drain and clears the
                        // state, which is why the result is stored again on the next line.
                        if(_interactionOverTimeRoutine != null) EndInteractionWithCurrentTarget();
                        _playerInteractionState.LatestInteractionResult = result;
                        _appliedEnergyDrain = result.energyCost;
                        _interactionOverTimeRoutine = StartRoutine(InteractionOverTime(obj.Transform, toolSettings.InteractionWindUpTime, toolSettings.InteractionWindDownTime));
                        // After StartRoutine, the handle is kept only if the action is still
                        // marked as running.
                        if (!_playerInteractionState.IsPerformingAnAction) _interactionOverTimeRoutine = null;
                        progressBarValue = result.interactionProgress01;
                        break;
                    case InteractionType.Instant:
                        // The performed result replaces the start result, so its energy cost,
                        // durability cost and type drive the rest of this method. The energy is
                        // charged once, directly, and no OnInteractionEnded is raised.
                        result = InteractablesController.PerformInteractionWithObject(_playerInteractionState.LatestInteractionContext.Value);
                        PlayerController.AddNeedAmount(PlayerNeed.Energy, -result.energyCost);
                        _playerInteractionState.IsPerformingAnAction = false;
                        
                        _playerInteractionState.LatestInteractionResult = null;
                        _playerInteractionState.LatestInteractionContext = null;
                        break;
                    case InteractionType.OneTimeInteraction:
                        // The rate is lowered here too, until the action ends.
                        PlayerController.NeedStates[(int)PlayerNeed.Energy].AdditionalChangeRate -= result.energyCost;

                        if(_delayedInteractionRoutine != null) EndInteractionWithCurrentTarget();
                        _playerInteractionState.LatestInteractionResult = result;
                        _appliedEnergyDrain = result.energyCost;
                        // The coroutine waits interactionDuration seconds, performs the
                        // interaction, and then ends it.
                        _delayedInteractionRoutine = StartRoutine(DelayedInteraction(obj.Transform, result.interactionDuration));
                        if (!_playerInteractionState.IsPerformingAnAction) _delayedInteractionRoutine = null;
                        break;
                }

                // Example: durability 3, cost 5 and MaxDurability 100 clamp to 0, which unequips
                // the tool; durability 10 becomes 5 and is written back to the tool slot.
                if (result.durabilityCost > 0)
                {
                    equippedItem.Durability =
                        Mathf.Clamp(equippedItem.Durability - result.durabilityCost, 0, toolSettings.MaxDurability);

                    if (equippedItem.Durability <= 0)
                    {
                        InventoryController.UnequipItem(ItemTargetSlot.Tool);
                    }
                    else
                    {
                        InventoryController.TryOverwriteItemInEquipmentSlot(equippedItem, ItemTargetSlot.Tool);
                    }
                }

                // Raised for every successful start. The progress value stays 0 except in
                // PreInteraction, where it is the start result's progress.
                OnInteractionStarted.Invoke(result.interactionType);
                OnInteractionProgressIncreased.Invoke(progressBarValue);
            }
            
            return result;
        }
        
        /// <summary>
        /// Returns at once unless an action is running, so repeated calls stop nothing twice and
        /// restore no drain twice.
        /// </summary>
        public static void EndInteractionWithCurrentTarget()
        {
            if (!_playerInteractionState.IsPerformingAnAction)
            {
                return;
            }
            
            // The coroutines are stopped first, so neither performs an interaction after the state
            // below is cleared.
            if (_interactionOverTimeRoutine != null)
            {
                StopRoutine(_interactionOverTimeRoutine);
                _interactionOverTimeRoutine = null;
            }

            if (_delayedInteractionRoutine != null)
            {
                StopRoutine(_delayedInteractionRoutine);
                _delayedInteractionRoutine = null;
            }

            // For the timed types, the result is stored again after any earlier action ends, so
            // the drain is found here when this action ends.
            if (_playerInteractionState.LatestInteractionResult != null)
            {
                // Puts back the energy drain that was applied when the action started.
                if (_appliedEnergyDrain != 0f)
                {
                    float removedAmount = _appliedEnergyDrain;
                    _appliedEnergyDrain = 0f;
                    Debug.Log($"[DEBUG] Adding {removedAmount} additional energy change rate.");
                    PlayerController.NeedStates[(int)PlayerNeed.Energy].AdditionalChangeRate += removedAmount;
                }
            }

            // Raised while IsPerformingAnAction is still true; the state is cleared afterwards.
            OnInteractionEnded.Invoke();
            
            InteractablesController.SelectInteractable(null);
            _playerInteractionState.IsPerformingAnAction = false;
            _playerInteractionState.LatestInteractionResult = null;
            _playerInteractionState.LatestInteractionContext = null;
        }

        /// <summary>
        /// Reports wind-up progress, performs the interaction once, then waits through the
        /// wind-down.
        /// </summary>
        private static IEnumerator InteractionOverTime(Transform target, float preInterval, float postInterval)
        {
            // Wind up
            for(float t = preInterval; t > 0; t -= Time.deltaTime)
            {
                // Counts down by frame time: with preInterval 2 and t at 1.5, the progress is
                // 0.25. A preInterval of 0 skips the loop and the division.
                OnInteractionProgressIncreased.Invoke(1 - t / preInterval);
                yield return null;
            }

            // Get currently equipped item
            InventoryController.TryGetEquippedItemInSlot(ItemTargetSlot.Tool, out Item equippedItem);
            
            // Check validity of current interaction
            var localContext = _playerInteractionState.LatestInteractionContext.Value;
            // The context is a nullable value type, so Value yields a copy; it is edited on
            // localContext and then stored back.
            localContext.target = target;
            localContext.equippedItem = equippedItem;
            // An item of ItemType.None counts as no tool and gets null settings.
            localContext.equippedItemSettings =
                equippedItem.Definition.ItemType == ItemType.None ?
                    null :
                    ItemDatabase.GetItemSettings(equippedItem.Definition);
            _playerInteractionState.LatestInteractionContext = localContext;
            
            var result = InteractablesController.PerformInteractionWithObject(
                _playerInteractionState.LatestInteractionContext.Value);
            OnInteractionProgressIncreased.Invoke(result.interactionProgress01);
            
            _playerInteractionState.LatestInteractionResult = result;
            if (result.durabilityCost > 0)
            {
                // Durability here is taken through the inventory slot, while the start path edits
                // the item and writes it back.
                InventoryController.DepleteDurabilityInSlot(ItemTargetSlot.Tool, result.durabilityCost);
            }

            // When the result asks to end, End runs and the wind-down is skipped.
            if (result.shouldEnd)
            {
                EndInteractionWithCurrentTarget();
                yield break;
            }

            // Wind down
            for(float t = postInterval; t > 0; t -= Time.deltaTime)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Unlike InteractionOverTime, this always finishes by calling End, which restores the
        /// energy drain and clears the state.
        /// </summary>
        private static IEnumerator DelayedInteraction(Transform target, float duration)
        {
            for (float t = duration; t > 0; t -= Time.deltaTime)
            {
                // Example: with duration 4, after 1 second t is 3 and the progress is 0.25.
                OnInteractionProgressIncreased.Invoke(1 - t / duration);
                yield return null;
            }

            // The tool is read again after the wait, in case it changed during the delay.
            InventoryController.TryGetEquippedItemInSlot(ItemTargetSlot.Tool, out Item equippedItem);
            
            var localContext = _playerInteractionState.LatestInteractionContext.Value;
            localContext.target = target;
            localContext.equippedItem = equippedItem;
            localContext.equippedItemSettings = ItemDatabase.GetItemSettings(equippedItem.Definition);
            _playerInteractionState.LatestInteractionContext = localContext;

            var result = InteractablesController.PerformInteractionWithObject(
                _playerInteractionState.LatestInteractionContext.Value);
            _playerInteractionState.LatestInteractionResult = result;

            if (result.durabilityCost > 0)
            {
                InventoryController.DepleteDurabilityInSlot(ItemTargetSlot.Tool, result.durabilityCost);
            }
            
            EndInteractionWithCurrentTarget();
        }
    }
}
