/*
 * Keeps a registry of loot containers keyed by their Transform, fills resettable ones from
 * weighted loot pools, and acts as the Lootable handler for InteractablesController. Preinit
 * registers a save module that writes contents, flags and refill timers by container ID. Init
 * registers the handlers and calls Reinitialize to scan the scene for LootableView objects, then
 * lays any saved contents, flags and timers over the freshly rolled state. A resettable container
 * that ends up empty joins the respawn set with a random timer; Update counts that timer down
 * while the camera is far away and then rolls the container again. PerformInteractionWithObject
 * records the latest container and context, which TryTakeAllItemsFromLatestContainer and
 * ClearSlotContentsInLootable rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIVEREX.CameraSystem;
using ALVETRO;
using MIVEREX.DeliveryPoints;
using MIVEREX.Hints;
using MIVEREX.Interactables;
using MIVEREX.Items;
using MIVEREX.SaveLoading;
using MIVEREX.Time;
using UnityEngine;
using UnityEngine.Pool;

namespace MIVEREX.Lootables
{
    using Debug = UnityEngine.Debug;
	public static class LootableController
	{
		public static void Preinit()
		{
			// The save callback writes only occupied slots, each with its slot index, so a load
			// can put every stack back at the same position.
			SaveLoadingController.RegisterModule(typeof(LootableController), new SaveLoadingModule
			{
				SaveDataType = typeof(LootableSaveData),
				PerformSave = () =>
				{
					var saveData = new LootableSaveData();
					foreach (var (transform, state) in _lootables)
					{
						// Containers with a default ID are skipped because loading matches saved
						// entries to containers by ID. Temporary containers are never persisted.
						if (state.ID == default)
							continue;
						if (state.Type == LootableType.Temporary)
							continue;

						var id = state.ID;
						var storageState = new PersistentStorageState
						{
							ID = id,
							StorageState = new List<PersistentSlotState>(25),
							Searched = state.Searched,
							Activated = state.WasActivated,
						};
						for (int i = 0; i < state.ContainedItems.Count; i++)
						{
							if (state.ContainedItems[i].Item.HasValue)
							{
								var item = state.ContainedItems[i].Item.Value;
								var itemCount = state.ContainedItems[i].ContainedItemCount;
								storageState.StorageState.Add(new PersistentSlotState
								{
									Index = i,
									ItemCount = itemCount,
									Item = item,
								});
							}
						}

						saveData.StorageStates.Add(storageState);
					}

					// Refill timers are saved by container ID so a countdown resumes after loading
					// instead of starting over. Like the contents, a container with a default ID is skipped.
					foreach (var state in _respawningStates)
					{
						if (state.ID == default)
							continue;
						saveData.RespawnStates.Add(new StorageRespawnInfo
						{
							ID = state.ID,
							TimeToRespawn = state.TimeToRespawn
						});
					}

					return saveData;
				}
			});
		}

		public static LootablesSettings Settings => _settings;
		public static InteractionContext LatestInteractionContext => _latestInteractionContext;

		public static void Init(LootablesSettings lootablesSettings, LootableSaveData saveData)
		{
			_respawningStates.Clear();
			// _settings must be set before Reinitialize, which reads the default capacity from it.
			_settings = lootablesSettings;
			const InteractableType TYPE = InteractableType.Lootable;
			InteractablesController.RegisterInteractionHandler(TYPE, new InteractionHandlerInitData
			{
				interactionDistanceHandler = GetInteractionDistance,
				interactionStartHandler = StartInteractionWithObject,
				interactionPerformHandler = PerformInteractionWithObject,
				interactionEndHandler = EndInteractionWithObject,
				isOverTimeInteraction = IsOverTimeInteraction,
				getInteractionName = GetInteractionName,
				getInteractionContext = GetInteractionContext
			});

			// The scene scan must come before the save data is applied. It fills _lootables and
			// rolls resettable containers, and the loop below then replaces those rolls with the
			// saved contents.
			Reinitialize();

			// Completing a delivery point activates a lootable on the same Transform.
			// ActivateLootable ignores transforms that aren't registered.
			DeliveryPointsController.OnDeliveryPointCompleted.AddListener((transform, state) =>
			{
				ActivateLootable(transform);
			});

			// Listening to its own event is how an emptied resettable container starts its refill
			// countdown.
			OnLootableStateChanged.AddListener(LootableStateChanged);

			if (saveData != null)
			{
				// Saved respawn entries need distinct IDs, as ToDictionary throws on a duplicate
				// key.
				var respawnDict = saveData.RespawnStates.ToDictionary(entry => entry.ID);
				foreach (var kvp in _lootables)
				{
					var state = kvp.Value;
					if (state.Type == LootableType.Temporary)
						continue;

					// A container with a saved timer rejoins the respawn set with its remaining
					// time.
					if (respawnDict.TryGetValue(kvp.Value.ID, out var respawnInfo))
					{
						state.TimeToRespawn = respawnInfo.TimeToRespawn;
						_respawningStates.Add(state);
					}

					// Linear search; the first saved entry with a matching ID wins.
					PersistentStorageState? storageState = null;
					foreach (var entry in saveData.StorageStates)
					{
						if (entry.ID == state.ID)
						{
							storageState = entry;
							break;
						}
					}

					if (storageState.HasValue)
					{
						var s = storageState.Value;
						if (s.Searched)
						{
							state.SetSearched();
						}

						// ActivateLootable adds the interactable and sets the activated flag
						// again, so the flag survives the next save.
						if (s.Activated)
						{
							ActivateLootable(kvp.Key);
						}

						// Slots are cleared first so an item rolled by Reinitialize doesn't stay
						// in a slot the save left empty.
						state.ClearSlots();
						foreach (var item in s.StorageState)
						{
							state.InitSlot(item.Index, new ItemStateStack(item.Item, item.ItemCount));
						}
					}
				}
			}
		}

		/// <summary>
		/// Starts the refill timer once a resettable container with a view and a loot pool has no
		/// items left in any slot. A container that is already counting down keeps its timer, and a
		/// container with no slots counts as empty because All is true for an empty list. Example:
		/// if the duration setting returns 120, Update rerolls the container after 120 seconds of
		/// game time spent far from the camera.
		/// </summary>
		private static void LootableStateChanged(Transform transform, LootableState state)
		{
			if (state.View && state.View.LootPool && state.Type == LootableType.ResettableContainer)
			{
				if (!_respawningStates.Contains(state) && state.ContainedItems.All(item => item.ContainedItemCount == 0))
				{
					_respawningStates.Add(state);
					state.TimeToRespawn = _settings.LootableRespawnDuration.GetRandomValue();
				}
			}
		}

		/// <summary>
		/// Clears the registry and every listener on the six public events. The respawn set and
		/// settings are left alone until the next Init.
		/// </summary>
		public static void Deinit()
		{
			_lootables.Clear();
			OnNewLootableContainerCreated.Clear();
			OnInteractionPerformed.Clear();
			OnDropFromSlotRequested.Clear();
			OnLootableContainerRemoved.Clear();
			OnConsumeFromSlotRequested.Clear();
			OnLootableStateChanged.Clear();
		}

		/// <summary>
		/// The count roll uses r in [0, 99] against cumulative weight ranges [total, total + Weight),
		/// so each entry wins Weight rolls out of 100. With weights 50 and 50, r = 50 falls in the
		/// second entry. If no entry matches, zero items are picked.
		/// </summary>
		private static void RerollLootable(LootableState state, LootableItemsPool pool)
		{
			//determine loot count
			int itemCountToPick = 0;
			var r = UnityEngine.Random.Range(0, 100);
			var total = 0;
			for (var i = 0; i < pool.WeightedCountChances.Count; i++)
			{
				var current = pool.weightedCountChances[i];
				if (r >= total && r < total + current.Weight)
				{
					itemCountToPick = current.Count;
					break;
				}

				total += current.Weight;
			}

			// Builds a bag with one entry per pool unit, so a definition with CountInPool 3 is
			// three times as likely to be picked as one with CountInPool 1. Alongside it goes a
			// count table that sums CountInPool when a definition is listed twice. Both buffers
			// are shared static fields, so they are cleared at each call.
			_randomLootBuffer.Clear();
			_randomLootBufferItemCounts.Clear();
			foreach (var t in pool.ItemPool)
			{
				for (int j = 0; j < t.CountInPool; j++)
				{
					_randomLootBuffer.Add(t.ItemDefinition);
				}

				if (!_randomLootBufferItemCounts.TryAdd(t.ItemDefinition, t.CountInPool))
				{
					_randomLootBufferItemCounts[t.ItemDefinition] += t.CountInPool;
				}
			}

			// Stops early once the pool is used up.
			for (int i = 0; i < itemCountToPick && _randomLootBuffer.Count > 0; i++)
			{
				// Each pick rolls that definition's own count weights and clamps the result to
				// what remains of it. Example: A has CountInPool 3 and the roll gives 5, so 3 are
				// added, A's remaining count drops to 0 and three A entries leave the bag.
				var pickedCountIndex = UnityEngine.Random.Range(0, _randomLootBuffer.Count);
				var pickedDefinition = _randomLootBuffer[pickedCountIndex];
				int itemCount = 0;
				foreach (var item in pool.ItemPool)
				{
					if (item.ItemDefinition != pickedDefinition) continue;

					var roll = UnityEngine.Random.Range(0, 100);
					var current = 0;
					foreach (var chance in item.WeightedCountChances)
					{
						if (roll >= current && roll < current + chance.Weight)
						{
							itemCount = chance.Count;
							break;
						}

						current += chance.Weight;
					}

					itemCount = Mathf.Min(_randomLootBufferItemCounts[pickedDefinition], itemCount);
					_randomLootBufferItemCounts[pickedDefinition] -= itemCount;
				}

				var itemSettings = ItemDatabase.GetItemSettings(pickedDefinition);
				// A count of 0 adds no empty stack.
				var addedNew = itemCount == 0 || state.TryAddItem(new ItemStateStack(new Item(pickedDefinition, itemSettings.MaxDurability), itemCount));
				// List.Remove takes out one matching entry per call, so the bag shrinks by the
				// number added and later picks favour what is left. A pick that rolls 0 uses up
				// one iteration without changing the bag.
				for (var j = 0; j < itemCount; j++)
				{
					_randomLootBuffer.Remove(pickedDefinition);
				}

				// Stops as soon as the container can't take a whole stack, so later picks are
				// never rolled.
				if (!addedNew)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Every registered container except player bodies loses its interactable first. Each
		/// LootableView, active or inactive, is then matched to its existing state by Transform or
		/// given a new one. Non-resettable containers that already have state keep their contents.
		/// Registered entries with no view in the scene stay in _lootables without an interactable.
		/// </summary>
		public static void Reinitialize()
		{
			_respawningStates.Clear();
			foreach (var (transform, state) in _lootables)
			{
				// The comparison with null uses Unity's check, so destroyed objects are skipped.
				if (transform != null && !state.IsPlayerBody)
				{
					InteractablesController.RemoveInteractable(transform);
				}
			}

			var containers = UnityEngine.Object.FindObjectsByType<LootableView>(FindObjectsInactive.Include, FindObjectsSortMode.None);
			foreach (var container in containers)
			{
				if (!_lootables.TryGetValue(container.transform, out var state))
				{
					state = new LootableState(_settings.DefaultContainerItemCapacity);
					state.Init(container.LootList, container, container.Type, container.SupportsStorage, container.ID);
				}
				else if (container.Type == LootableType.ResettableContainer)
					state.ClearSlots(); // a reused state's roll replaces its contents

				if (container.Type == LootableType.ResettableContainer)
				{
					if (container.LootPool)
					{
						RerollLootable(state, container.LootPool);
					}
					else
					{
						Debug.LogWarning($"{container.name} is a container without loot pool set.");
					}
				}

				_lootables[container.transform] = state;
				// A container becomes interactable when it starts active or was activated before
				// this scan, for example by a delivery point.
				if (container.IsInitiallyActive || state.WasActivated)
				{
					InteractablesController.AddInteractable(container.transform, InteractableType.Lootable, InteractionType.Instant);
				}
			}
		}

		/// <summary>
		/// Counts down refill timers and rerolls containers whose timer reaches zero. A container
		/// less than 50 units from the main camera keeps its remaining time. Example: with 0.3
		/// seconds left and a delta of 0.5, the timer goes to -0.2 and the container is rolled this
		/// frame.
		/// </summary>
		public static void Update()
		{
			// Finished states go to a pooled list first, since removing from the HashSet while
			// iterating it would throw. The using returns the list to the pool when the method
			// ends.
			using var pool = ListPool<LootableState>.Get(out var changed);
			var deltaTime = GameTimeController.DeltaTime;
			var cameraPos = CameraController.MainCamera.transform.position;
			foreach (var state in _respawningStates)
			{
				if (Vector3.Distance(state.View.transform.position, cameraPos) < 50.0f)
					continue;
				
				state.TimeToRespawn -= deltaTime;
				if (state.TimeToRespawn <= 0.0f)
				{
					changed.Add(state);
				}
			}
			foreach (var state in changed)
			{
				// A state whose view is gone leaves the set without a reroll. Otherwise it is
				// rolled again and marked unsearched, so the next interaction is a timed search.
				if (state.View)
				{
					RerollLootable(state, state.View.LootPool);
					state.ClearSearched();
					Debug.Log($"Rerolled container {state.View.name} ({state.ID})");
				}
				_respawningStates.Remove(state);
			}
		}

		public static void OnGUI()
		{
		}
		
		/// <summary>
		/// Needs a prior PerformInteractionWithObject to set the latest container and context. Each
		/// occupied slot, last to first, is offered to the context's itemAdditionFunction, which
		/// returns how many it couldn't take, and the slot keeps that remainder. Example: a slot of
		/// 10 where 7 fit keeps 3, and the carrying-full hint is shown. The returned flag is always
		/// true.
		/// </summary>
		public static (bool success, LootableState updatedState) TryTakeAllItemsFromLatestContainer()
		{
			var allTaken = true;
			for (int i = _latestLootableStateInteractedWith.ContainedItems.Count - 1; i >= 0; i--)
			{
				var storageSlot = _latestLootableStateInteractedWith.ContainedItems[i];
				if (storageSlot.Item.HasValue)
				{
					var item = storageSlot.Item.Value;
					var itemSettings = ItemDatabase.GetItemSettings(item.Definition);
					var notAddedCount = _latestInteractionContext.itemAdditionFunction.Invoke(item, storageSlot.ContainedItemCount);
					if (notAddedCount > 0)
					{
						allTaken = false;
					}
					storageSlot.Init(item, notAddedCount);
					
					if (storageSlot.ContainedItemCount <= 0)
					{
						storageSlot.Reset();
					}
				}
			}

			if (!allTaken)
			{
				HintsViewController.ShowHint(HintsDatabase.GetHint(HintsDatabase.HintType.CommonCarryingFull), HintSource.System);
			}

			// This event also starts the refill timer if the container is now an empty resettable
			// one.
			OnLootableStateChanged.Invoke(_latestInteractionContext.target, _latestLootableStateInteractedWith);

			return (true, _latestLootableStateInteractedWith);
		}

		/// <summary>
		/// True for any registered container, whether or not it is activated or interactable.
		/// </summary>
		public static bool IsLootableActive(Transform transform)
		{
			return _lootables.ContainsKey(transform);
		}

		/// <summary>
		/// Builds a container with a fresh GUID and no view. Stacks are added at full durability,
		/// in order, until one doesn't fit completely, and the rest of the list is dropped.
		/// Dictionary.Add throws if the Transform is already registered.
		/// </summary>
		public static LootableState AddNewLootable(Transform transform, IReadOnlyList<ItemStack> contents, LootableType type, bool supportsStorage = true, bool active = true)
		{
			var newState = new LootableState(_settings.DefaultContainerItemCapacity);
			newState.Init(null, null, type, supportsStorage, GUID.Generate());
			foreach (var stack in contents)
			{
				var settings = ItemDatabase.GetItemSettings(stack.item);
				var addedAll = newState.TryAddItem(new ItemStateStack(new Item(stack.item, settings.MaxDurability), stack.count));
				if (!addedAll)
				{
					break;
				}
			}

			_lootables.Add(transform, newState);
			OnNewLootableContainerCreated.Invoke(transform, newState);
			if (active)
			{
				InteractablesController.AddInteractable(transform, InteractableType.Lootable, InteractionType.Instant);
			}

			return newState;
		}

		public struct AddLootableArgs
		{
			public Transform transform;
			public IReadOnlyList<ItemStateStack> items;
			public bool supportsStorage;
			public bool active;
			public int containerSize;
			public LootableType type;
			public GUID id;
		}
		public static LootableState AddNewLootable(in AddLootableArgs args)
		{
			// A containerSize of zero or below falls back to the default capacity. The view comes
			// from a LootableView on the Transform, if there is one. Unlike the other overload,
			// the interactable is added before the created event fires.
			var newState = new LootableState(args.containerSize > 0 ? args.containerSize : _settings.DefaultContainerItemCapacity);
			newState.Init(args.items, args.transform.GetComponent<LootableView>(), args.type, args.supportsStorage, args.id);
			_lootables.Add(args.transform, newState);
			if (args.active)
			{
				InteractablesController.AddInteractable(args.transform, InteractableType.Lootable, InteractionType.Instant);
			}

			OnNewLootableContainerCreated.Invoke(args.transform, newState);
			return newState;
		}

		/// <summary>
		/// Only raises the request; listeners do the actual dropping or consuming.
		/// </summary>
		public static void DropItemFromStorageSlot(int index)
		{
			OnDropFromSlotRequested.Invoke(index);
		}

		public static void ConsumeItemFromStorageSlot(int index)
		{
			OnConsumeFromSlotRequested.Invoke(index);
		}

		/// <summary>
		/// The changed event reports the Transform of the latest interaction rather than one looked
		/// up for state.
		/// </summary>
		public static void ClearSlotContentsInLootable(LootableState state, int slotID)
		{
			state.ResetSlot(slotID);
			OnLootableStateChanged.Invoke(_latestInteractionContext.target, state);
		}

		/// <summary>
		/// Tops up existing stacks of the same definition to StackSize, then fills empty slots,
		/// returning true once everything is placed; countNotAdded holds the remainder either way.
		/// Example: with StackSize 20 and one slot holding 15, adding 12 puts 5 there and the other
		/// 7 in the first empty slot. A topped-up slot takes value as its item. No change event is
		/// raised.
		/// </summary>
		public static bool TryAddItemsToLootable(LootableState currentLootable, Item value, out int countNotAdded, int countToAdd)
		{
			var itemSettings = ItemDatabase.GetItemSettings(value.Definition);
			countNotAdded = countToAdd;
			// An item the container refuses leaves countNotAdded equal to countToAdd.
			if (!itemSettings.CanDropToContainer(currentLootable.ID))
			{
				return false;
			}
			
			//find if has the same item already
			for (int i = 0; i < currentLootable.ContainedItems.Count; i++)
			{
				var containedState = currentLootable.ContainedItems[i];
				if (!containedState.Item.HasValue)
					continue;
				
				if (containedState.Item.Value.Definition != value.Definition)
					continue;

				var itemLeftToStackForFullStack = itemSettings.StackSize - containedState.ContainedItemCount;
				var addedCount = Mathf.Min(countNotAdded, itemLeftToStackForFullStack);
				SetSlotContentsInLootable(currentLootable, i, new ItemStateStack(value, addedCount + containedState.ContainedItemCount));
				countNotAdded -= addedCount;
				if (countNotAdded == 0)
				{
					return true;
				}
			}
			
			//else try find empty slot
			for (int i = 0; i < currentLootable.ContainedItems.Count; i++)
			{
				if (currentLootable.ContainedItems[i].Item.HasValue)
					continue;
				
				var addedCount = Mathf.Min(countNotAdded, itemSettings.StackSize);
				SetSlotContentsInLootable(currentLootable, i, new ItemStateStack(value, addedCount));
				countNotAdded -= addedCount;
				if (countNotAdded == 0)
				{
					return true;
				}
			}

			return false;
		}

		public static void SetSlotContentsInLootable(LootableState state, int slotID, ItemStateStack contents)
		{
			state.InitSlot(slotID, contents);
		}

		/// <summary>
		/// Throws if the Transform isn't registered. The removed event fires first, so listeners
		/// can still find the state in the registry.
		/// </summary>
		public static void RemoveLootContainer(Transform transform)
		{
			var state = _lootables[transform];
			OnLootableContainerRemoved.Invoke(transform, state);
			_lootables.Remove(transform);
			_respawningStates.Remove(state);
			InteractablesController.RemoveInteractable(transform);
		}

		/// <summary>
		/// Unregistered transforms are ignored. The activated flag is what Reinitialize and the
		/// save use to bring the interactable back.
		/// </summary>
		private static void ActivateLootable(Transform transform)
		{
			if (_lootables.TryGetValue(transform, out var state))
			{
				InteractablesController.AddInteractable(transform, InteractableType.Lootable, InteractionType.Instant);
				state.SetActivated();
			}
		}

		/// <summary>
		/// The player body title takes priority over the safe-storage name. Unknown transforms get
		/// an empty name.
		/// </summary>
		private static string GetInteractionName(Transform transform)
		{
			_lootables.TryGetValue(transform, out var state);

			if (state != null)
			{
				if (state.IsPlayerBody)
				{
					return _settings.PlayerBodyTitleKey;
				}
				else if (state.Type == LootableType.SafeStorage)
				{
					return _settings.InteractionNameToDisplayIfPersistent;
				}

				return _settings.InteractionNameToDisplay;
			}

			return string.Empty;
		}

		/// <summary>
		/// An empty safe storage shows the empty context right away. Other containers show it only
		/// after they have been searched.
		/// </summary>
		private static string GetInteractionContext(Transform transform)
		{
			if (_lootables.TryGetValue(transform, out var state))
			{
				if (state != null)
				{
					if (state.Type == LootableType.SafeStorage && state.ContainedItemCount <= 0)
						return _settings.ContextIfEmpty;

					if (state.Searched && state.ContainedItemCount <= 0)
						return _settings.ContextIfEmpty;
				}
			}

			return string.Empty;
		}

		private static float GetInteractionDistance(Transform obj)
		{
			return _settings.InteractionDistance;
		}

		/// <summary>
		/// An unsearched container needs a timed search; after that it opens instantly.
		/// </summary>
		private static bool IsOverTimeInteraction(Transform transform)
		{
			return !_lootables[transform].Searched;
		}

		private static InteractionResult StartInteractionWithObject(InteractionContext context)
		{
			var state = _lootables[context.target];
			// Safe storage is never searched over time, whatever its searched flag.
			var canLoot = state.Searched || state.Type == LootableType.SafeStorage;
			var interactionType = canLoot ? InteractionType.Instant : InteractionType.OneTimeInteraction;
			var interactionDuration = canLoot ? 0f : _settings.InteractionDuration;
			return new InteractionResult
			{
				succeded = true,
				interactionAnimation = _settings.InteractionAnimation,
				interactableType = InteractableType.Lootable,
				interactionType = interactionType,
				interactionRange = _settings.InteractionDistance,
				interactionDuration = interactionDuration,
			};
		}

		private static InteractionResult PerformInteractionWithObject(InteractionContext context)
		{
			var result = new InteractionResult()
			{
				succeded = true,
				interactableType = InteractableType.Lootable,
				interactionType = InteractionType.Instant,
				interactionRange = _settings.InteractionDistance,
				interactionAnimation = _settings.InteractionAnimation,
			};

			var lootableState = _lootables[context.target];
			// The container and context stored here are what TryTakeAllItemsFromLatestContainer
			// and ClearSlotContentsInLootable use until the next interaction.
			_latestLootableStateInteractedWith = lootableState;
			_latestInteractionContext = context;
			lootableState.SetSearched();
			OnInteractionPerformed.Invoke(context.target, lootableState, context.storageContentsGetterFunction.Invoke());
			
			return result;
		}
		
		private static void EndInteractionWithObject(Transform target)
		{
		}

		/// <summary>
		/// Keyed by the container's Transform; player bodies and containers added at runtime are
		/// held here alongside scene containers.
		/// </summary>
		private static readonly Dictionary<Transform, LootableState> _lootables = new(32);
		private static readonly List<ItemDefinition> _randomLootBuffer = new(32);
		private static readonly Dictionary<ItemDefinition, int> _randomLootBufferItemCounts = new(32);
		public static Event<Transform, LootableState, IReadOnlyList<IReadOnlyItem>> OnInteractionPerformed = new(false);
		public static Event<int> OnDropFromSlotRequested = new(false);
		public static Event<int> OnConsumeFromSlotRequested = new(false);
		public static Event<Transform, LootableState> OnLootableStateChanged = new(false);
		public static Event<Transform, LootableState> OnNewLootableContainerCreated = new(false);
		public static Event<Transform, LootableState> OnLootableContainerRemoved = new(false);
		private const InteractableType INTERACTABLE_TYPE = InteractableType.Lootable;
		private static LootablesSettings _settings;
		private static InteractionContext _latestInteractionContext;
		private static LootableState _latestLootableStateInteractedWith;
		/// <summary>
		/// Containers counting down to a refill. Update removes them once they are rolled, and
		/// RemoveLootContainer removes them with their container.
		/// </summary>
		private static HashSet<LootableState> _respawningStates = new();
		private static bool _showGUI = false;
	}
}
