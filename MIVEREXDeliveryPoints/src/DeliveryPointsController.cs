/*
 * Tracks every delivery point in the scene, each keyed by its view's transform, and moves items
 * from an inventory, reached through injected delegates, into the point's required slots until the
 * point can be completed. Init builds a pooled state for each initially interactable view and
 * registers the interaction callbacks. PerformInteraction remembers the last point touched, and
 * the delivery, completion and lookup calls that take no target act on that point. Completing a
 * point records its ID as finished, then either drops the view or rebuilds a fresh state from the
 * view's current data. SaveData and the load branch of Init carry finished IDs, per-slot delivered
 * counts, runtime-added points and tracking across sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using ALVETRO.Pooling;
using Cysharp.Threading.Tasks;
using MIVEREX.Interactables;
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.SaveLoading;
using MIVEREX.VisualUtilities;
using UnityEngine;

namespace MIVEREX.DeliveryPoints
{
    using Debug = UnityEngine.Debug;
	/// <summary>
	/// All state is static and shared by every caller. Deinit returns states to the pool and clears
	/// the collections and most events, but it leaves the settings, the pool and the injected item
	/// delegates in place.
	/// </summary>
	public static class DeliveryPointsController
	{
		/// <summary>
		/// Raised on each Perform interaction with the view transform and its current state.
		/// </summary>
		public static readonly Event<Transform, DeliveryPointState>
			OnDeliveryPointInteractedWith = new(false);

		public static readonly Event<DeliveryPointState> OnDeliveryPointCompleteStarted = new(false);
		/// <summary>
		/// Raised with the old state just before that state goes back to the pool, so listeners
		/// should not keep the reference after the call.
		/// </summary>
		public static readonly Event<Transform, DeliveryPointState> OnDeliveryPointCompleted = new(false);
		public static readonly Event<DeliveryPointState> OnDeliveryPointStateChanged = new(false);
		/// <summary>
		/// Carries the slot index whose delivered count has reached its required count.
		/// </summary>
		public static readonly Event<DeliveryPointState, int> OnDeliveryItemStackCompleted = new(false);

		/// <summary>
		/// Reuses DeliveryPointState objects. Every GetObject here is followed by Reset, and states
		/// are returned when they leave the dictionary or when their data can't be found.
		/// </summary>
		private static readonly ObjectPool<DeliveryPointState> statePool = new();
		/// <summary>
		/// Keyed by view transform. Several views may hold states with the same DeliveryPointID,
		/// and deliveries, completion and indicator hiding act on all of them together.
		/// </summary>
		private static readonly Dictionary<Transform, DeliveryPointState> activeDeliveryPoints = new(32);
		/// <summary>
		/// Set only by PerformInteraction. The latest-point methods index the dictionary with it,
		/// so they throw if no interaction has happened yet (null key) or if that point has since
		/// left the dictionary.
		/// </summary>
		private static Transform latestDeliveryPointTransformInteractedWith;
		/// <summary>
		/// IDs of points completed in this session or loaded from a save. A completed ID stays here
		/// after its view is rebuilt with new data.
		/// </summary>
		private static HashSet<string> _finishedDeliveryPointIds = new();
		/// <summary>
		/// IDs added by AddDeliveryPoint. They are saved so a load can re-add them, and when a
		/// runtime point completes and is rebuilt, the new state's ID takes the old one's place.
		/// </summary>
		private static List<string> runtimeAddedDeliveryPoints = new();

		public static IReadOnlyDictionary<Transform, DeliveryPointState> ActiveDeliveryPoints =>
			activeDeliveryPoints;

		/// <summary>
		/// Injected by SetItemManagementFunctions and null until then, so delivery and
		/// AnyItemsCanBeDeliveredToPoint need that call first.
		/// </summary>
		private static Func<ItemDefinition, int> itemCountCheckerFunction;
		private static Func<ItemDefinition, int, bool> itemRemovalFunction;
		
		/// <summary>
		/// Public read-only access to the delegates injected by SetItemManagementFunctions.
		/// </summary>
		public static Func<IReadOnlyList<IReadOnlyItem>> ItemListGetterFunction => itemListGetterFunction;

		public static Func<int, int, (Item Item, int RemovedCount)>
			ItemRemovalFromTargetSlotFunction => itemRemovalFromTargetSlotFunction;

		public static Func<Item, int, int, bool> ItemSlotSetterFunction => itemSlotSetterFunction;

		/// <summary>
		/// One instance is reused for every save; SaveData overwrites its fields and clears its
		/// state list each time.
		/// </summary>
		private static DeliveryPointSaveData _saveData = new();
		/// <summary>
		/// Scratch list rebuilt by TrackDeliveryPoint; the same instance is handed to the tracking
		/// controller on every call.
		/// </summary>
		private static readonly List<RequiredItemData> _tempRequiredItemsData = new(8);
		
		private static Func<IReadOnlyList<IReadOnlyItem>> itemListGetterFunction;
		private static Func<int, int, (Item Item, int RemovedCount)> itemRemovalFromTargetSlotFunction;
		private static Func<Item, int, int, bool> itemSlotSetterFunction;

		private static DeliveryPointsSettings _settings;
		public static DeliveryPointsSettings Settings => _settings;

		public static void Preinit()
		{
			// Only the save callback is registered here; loading happens in Init through
			// TryDeserializeAndGetModuleSaveData.
			SaveLoadingController.RegisterModule(typeof(DeliveryPointsController), new SaveLoadingModule
			{
				PerformSave = SaveData,
				SaveDataType = typeof(DeliveryPointSaveData)
			});
		}

		private static DeliveryPointSaveData SaveData()
		{
			// Finished and runtime IDs are copied into arrays, so later changes to the live
			// collections don't alter this snapshot.
			_saveData.FinishedDeliveryPointIds = _finishedDeliveryPointIds.ToArray();
			_saveData.DeliveryPointStates.Clear();
			_saveData.RuntimeAddedDeliveryPoints = runtimeAddedDeliveryPoints.ToArray();

			// There is one entry per view transform, so a point shared by two views writes two
			// entries with the same ID.
			foreach (var entry in activeDeliveryPoints)
			{
				var state = entry.Value;
				var stateData = new DeliveryPointStateData
				{
					DeliveryPointID = state.DeliveryPointID,
					DeliveredItemCounts = state.DeliveredItemCounts.ToArray()
				};

				_saveData.DeliveryPointStates.Add(stateData);
			}
			
			// Tracking is saved only when the tracker is following a delivery point; otherwise the
			// stored ID is empty.
			_saveData.IsTrackingDeliveryPoint = RequiredItemsTrackingController.IsTracking &&
			                                    RequiredItemsTrackingController.TrackedType ==
			                                    RequiredItemsTrackingType.DeliveryPoint;
			_saveData.TrackedDeliveryPointID =
				_saveData.IsTrackingDeliveryPoint ? RequiredItemsTrackingController.TrackedID : string.Empty;

			return _saveData;
		}

		public static void Init(DeliveryPointsSettings settings)
		{
			_settings = settings;

			// The pool survives Deinit, so a second Init reuses it and keeps the first maximum
			// size.
			if (!statePool.Initialized)
			{
				statePool.Init(Settings.DeliveryPointsMaximumPoolSize, () => new DeliveryPointState());
			}

			var deliveryPointViews =
				UnityEngine.Object.FindObjectsByType<DeliveryPointView>(FindObjectsInactive.Include,
					FindObjectsSortMode.None);

			// Handlers are registered before any states exist. The getters they point to index
			// activeDeliveryPoints directly and throw for a transform that has no state.
			RegisterInteractionHandlers();
			InitializeDeliveryPointStates(deliveryPointViews);

			if (SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(DeliveryPointsController),
				    out var result))
			{
				if (result is DeliveryPointSaveData saveData)
				{
					// The loaded set replaces the live one rather than merging with it.
					_finishedDeliveryPointIds = new HashSet<string>(saveData.FinishedDeliveryPointIds);

					// Complete finished delivery points iteratively
					bool completedAny;
					// Completing a point can rebuild a new state on the same view from whatever ID
					// the view reports after OnCompleted. If that ID was also finished, it has to
					// be completed too, so passes repeat until a pass completes nothing. Example:
					// a view saved after finishing two IDs in a row completes the first, then the
					// rebuilt state with the second, and then stops.
					do
					{
						completedAny = false;
						for (int i = 0; i < activeDeliveryPoints.Count; i++)
						{
							// A fresh array is taken on each step because
							// CompleteDeliveryPointInternal removes and re-adds entries while the
							// loop runs.
							var entry = activeDeliveryPoints.ToArray()[i];
							var target = entry.Key;
							var state = entry.Value;
							if (_finishedDeliveryPointIds.Contains(state.DeliveryPointID))
							{
								CompleteDeliveryPointInternal(target, state);
								completedAny = true;
							}
						}
					} while (completedAny);

					// Restore states for original items
					if (saveData.DeliveryPointStates != null)
					{
						// Only views whose state survived the completion loop accept counts; the
						// helper skips the others.
						foreach (var stateData in saveData.DeliveryPointStates)
						{
							InitializeDeliveryPointStateFromSaveData(deliveryPointViews, stateData);
						}
					}

					// Tracking is restored after the counts, so the remaining amounts it computes
					// reflect the loaded deliveries.
					if (saveData.IsTrackingDeliveryPoint)
					{
						TrackDeliveryPoint(saveData.TrackedDeliveryPointID);
					}

					if (saveData.RuntimeAddedDeliveryPoints != null)
					{
						foreach (var runtimeID in saveData.RuntimeAddedDeliveryPoints)
						{
							// Re-adding appends the ID to runtimeAddedDeliveryPoints again, and
							// the next loop uses that list to choose which saved counts to
							// reapply.
							AddDeliveryPoint(runtimeID);
						}
					}

					// Restore states for runtime-added items
					if (saveData.DeliveryPointStates != null)
					{
						// Runtime-added points had no state during the first restore pass, so the
						// helper broke out without applying their counts. Now that
						// AddDeliveryPoint has created their states, the counts stick.
						foreach (var stateData in saveData.DeliveryPointStates)
						{
							if (runtimeAddedDeliveryPoints.Contains(stateData.DeliveryPointID))
							{
								InitializeDeliveryPointStateFromSaveData(deliveryPointViews, stateData);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Activates the first view that is not initially interactable and whose ID list contains
		/// the given ID, at the matching index. Unlike initial setup, no icon indicator is added
		/// here. A missing database entry returns the pooled state and stops without trying other
		/// views. Finding no view at all logs an error.
		/// </summary>
		public static void AddDeliveryPoint(string deliveryPointID)
		{
			foreach (var view in UnityEngine.Object.FindObjectsByType<DeliveryPointView>(FindObjectsInactive.Include,
				         FindObjectsSortMode.None))
			{
				if (!view.IsInitiallyInteractable && view.CheckIfContainsId(deliveryPointID, out int index))
				{
					var state = statePool.GetObject();
					state.Reset();
					var dataPoint = DeliveryPointDatabase.GetDeliveryPointDataById(deliveryPointID);
					if (dataPoint == null)
					{
						Debug.LogError(
							$"DeliveryPointData for {view.gameObject.name} (ID: {deliveryPointID}) not found.");
						statePool.ReturnToPool(state);
						return;
					}

					// Set before InitDeliveryPointState, which copies view.CurrentIndex into the
					// state.
					view.CurrentIndex = index;

					InitDeliveryPointState(state, dataPoint, view);

					InteractablesController.AddInteractable(view.transform, InteractableType.DeliveryPoint,
						InteractionType.Interact);
					// Recorded so SaveData stores it and a later Init can re-add it.
					runtimeAddedDeliveryPoints.Add(deliveryPointID);

					Debug.Log(
						$"[DeliveryPointsController] DeliveryPoint (ID: {deliveryPointID}) has been added.");
					return;
				}
			}

			Debug.LogError(
				$"[DeliveryPointsController] DeliveryPointView with ID {deliveryPointID} not found or already interactable.");
		}

		private static void RegisterInteractionHandlers()
		{
			// Delivery points are instant interactions with no context text, and ending one does
			// nothing.
			var initData = new InteractionHandlerInitData
			{
				interactionDistanceHandler = GetInteractionDistance,
				interactionStartHandler = StartInteraction,
				interactionPerformHandler = PerformInteraction,
				interactionEndHandler = EndInteraction,
				isOverTimeInteraction = _ => false,
				getInteractionName = GetInteractionName,
				getInteractionContext = _ => string.Empty
			};

			InteractablesController.RegisterInteractionHandler(InteractableType.DeliveryPoint, initData);
		}

		/// <summary>
		/// Only initially interactable views get a state here; the rest wait for AddDeliveryPoint.
		/// A view whose ID is missing from the database is logged and left without a state.
		/// </summary>
		private static void InitializeDeliveryPointStates(DeliveryPointView[] deliveryPointViews)
		{
			foreach (var view in deliveryPointViews)
			{
				if (view.IsInitiallyInteractable)
				{
					var state = statePool.GetObject();
					state.Reset();
					var dataPoint = DeliveryPointDatabase.GetDeliveryPointDataById(view.CurrentDeliveryPointID.ID);
					if (dataPoint == null)
					{
						Debug.LogError(view.gameObject.name + " " + view.CurrentDeliveryPointID.ID);
						statePool.ReturnToPool(state);
						continue;
					}

					InitDeliveryPointState(state, dataPoint, view);
					InteractablesController.AddInteractable(view.transform, InteractableType.DeliveryPoint,
						InteractionType.Interact);
					// Inactive points still get a state and an interactable, but no icon until
					// ActivateDeliveryPoint adds one.
					if (state.IsActive)
					{
						var iconPosition = view.transform.position + dataPoint.IndicatorOffset;
						InteractableIconIndicator.AddEntry(state.DeliveryPointID, dataPoint.Icon, iconPosition);
					}
				}
			}
		}

		/// <summary>
		/// Applies saved counts to the first view whose current ID matches. If that view has no
		/// state, no later view is tried. Counts are applied by slot index, so the saved array must
		/// line up with the slots of the state's current data.
		/// </summary>
		private static void InitializeDeliveryPointStateFromSaveData(
			DeliveryPointView[] deliveryPointViews, DeliveryPointStateData stateData)
		{
			for (int i = 0; i < deliveryPointViews.Length; i++)
			{
				var view = deliveryPointViews[i];
				if (view.CurrentDeliveryPointID.ID == stateData.DeliveryPointID)
				{
					if (!activeDeliveryPoints.TryGetValue(view.transform, out var state))
					{
						break;
					}

					for (var dIndex = 0; dIndex < stateData.DeliveredItemCounts.Length; dIndex++)
					{
						state.SetDeliveredItemCount(dIndex, stateData.DeliveredItemCounts[dIndex]);
					}

					view.SetViewState(state.IsFixed);

					return;
				}
			}
		}

		/// <summary>
		/// Load-time completion. It does the same bookkeeping as HandleCompletion, with no fade and
		/// no OnDeliveryPointCompleteStarted, and hides the indicator for this ID once.
		/// </summary>
		private static void CompleteDeliveryPointInternal(Transform target, DeliveryPointState state)
		{
			_finishedDeliveryPointIds.Add(state.DeliveryPointID);

			state.OnCompleted?.Invoke();
			InteractableIconIndicator.HideEntry(state.DeliveryPointID);

			// Removed before the branch so that InitDeliveryPointState, called inside the rebuild,
			// finds no existing entry for this transform; the helpers pool the old state
			// themselves.
			activeDeliveryPoints.Remove(target);

			var wasAddedInRuntime = false;
			if (runtimeAddedDeliveryPoints.Contains(state.DeliveryPointID))
			{
				runtimeAddedDeliveryPoints.Remove(state.DeliveryPointID);
				wasAddedInRuntime = true;
			}

			// Points flagged ShouldBeRemoved lose their interactable; all other points are rebuilt
			// on the same view.
			if (state.ShouldBeRemoved)
			{
				RemoveAndReturnToPool(target, state);
			}
			else
			{
				ResetAndReinitializeState(target, state, wasAddedInRuntime);
			}
		}

		/// <summary>
		/// Drops the completed view's interactable, then every other view sharing its ID, so a
		/// point shown in several places disappears everywhere. OnDeliveryPointCompleted fires only
		/// for the completed view.
		/// </summary>
		private static void RemoveAndReturnToPool(Transform target, DeliveryPointState state)
		{
			InteractablesController.RemoveInteractable(target);
			OnDeliveryPointCompleted.Invoke(target, state);
			statePool.ReturnToPool(state);

			// Keys are collected first because removing from a Dictionary while enumerating it
			// throws.
			var matchingEntries = new List<Transform>();
			foreach (var kvp in activeDeliveryPoints)
			{
				if (kvp.Value.DeliveryPointID == state.DeliveryPointID)
				{
					matchingEntries.Add(kvp.Key);
				}
			}

			foreach (var entry in matchingEntries)
			{
				var entryState = activeDeliveryPoints[entry];
				InteractablesController.RemoveInteractable(entry);
				statePool.ReturnToPool(entryState);
				activeDeliveryPoints.Remove(entry);
			}
		}

		/// <summary>
		/// Builds a replacement state from the view's current ID, which is read after OnCompleted
		/// has run. The old state is passed to OnDeliveryPointCompleted and then pooled, whether or
		/// not the rebuild succeeds.
		/// </summary>
		private static void ResetAndReinitializeState(Transform target, DeliveryPointState state,
			bool wasAddedInRuntime)
		{
			var view = target.GetComponent<DeliveryPointView>();

			var newState = statePool.GetObject();
			newState.Reset();
			var dataPoint = DeliveryPointDatabase.GetDeliveryPointDataById(view.CurrentDeliveryPointID.ID);

			if (dataPoint == null)
			{
				Debug.LogError("DeliveryPointData not found for ID: " + view.CurrentDeliveryPointID.ID);
				statePool.ReturnToPool(newState);
				OnDeliveryPointCompleted.Invoke(target, state);
				statePool.ReturnToPool(state);
				return;
			}

			InitDeliveryPointState(newState, dataPoint, view);
			OnDeliveryPointCompleted.Invoke(target, state);
			statePool.ReturnToPool(state);

			// The new ID inherits runtime status, so the next save lists it for re-adding.
			if (wasAddedInRuntime)
			{
				runtimeAddedDeliveryPoints.Add(newState.DeliveryPointID);
			}
		}

		/// <summary>
		/// Copies the data and view fields into the state and stores the state under the view's
		/// transform, pooling any state already stored there. The fixing flag passed in is true
		/// only for a view that has the fixing mechanic and is not yet fixed.
		/// </summary>
		private static void InitDeliveryPointState(DeliveryPointState state, DeliveryPointDatabase.DeliveryPointData data,
			DeliveryPointView view)
		{
			state.Init(
				data.RequriedItems,
				data.InteractionDistance,
				data.InteractionName,
				data.Title,
				data.ActiveDescription,
				data.CompleteButtonText,
				data.DeliveryPointID,
				data.InactiveText,
				data.PreviewImage,
				view.CurrentIndex,
				view.MaxIndex,
				view.OnAllItemsDelivered,
				data.IsInitiallyActive,
				view.IsFixingMechanic && !view.IsFixed,
				view.IsFixed
			);

			if (activeDeliveryPoints.TryGetValue(view.transform, out var existingState))
			{
				statePool.ReturnToPool(existingState);
			}

			activeDeliveryPoints[view.transform] = state;
		}

		/// <summary>
		/// Both getters index the dictionary directly, so they throw for a transform that has no
		/// state.
		/// </summary>
		private static string GetInteractionName(Transform target)
		{
			return activeDeliveryPoints[target].InteractionName;
		}

		private static float GetInteractionDistance(Transform target)
		{
			return activeDeliveryPoints[target].InteractionDistance;
		}

		private static InteractionResult StartInteraction(InteractionContext context)
		{
			return new InteractionResult
			{
				succeded = true,
				interactionRange = GetInteractionDistance(context.target),
				interactableType = InteractableType.DeliveryPoint
			};
		}

		private static InteractionResult PerformInteraction(InteractionContext context)
		{
			var target = context.target;
			var state = activeDeliveryPoints[target];
			// Remembered so the later delivery and completion calls, which take no target, act on
			// this point.
			latestDeliveryPointTransformInteractedWith = target;

			OnDeliveryPointInteractedWith.Invoke(target, state);


			return new InteractionResult
			{
				succeded = true,
				interactionRange = GetInteractionDistance(context.target),
				interactableType = InteractableType.DeliveryPoint
			};
		}

		private static void EndInteraction(Transform target)
		{
		}


		/// <summary>
		/// Moves up to the slot's remaining need from an item held by the caller, without touching
		/// the inventory. Example: a slot needs 10, has 7, and count is 5, so 3 are delivered and
		/// itemsNotDelivered is 2. A wrong item or a full slot leaves itemsNotDelivered equal to
		/// count.
		/// </summary>
		public static void TryDeliverItemsToDeliveryPointSlot(DeliveryPointState state, int slotID, Item item,
			int count,
			out int itemsNotDelivered)
		{
			itemsNotDelivered = count;

			if (state.RequiredItems[slotID].item != item.Definition)
			{
				return;
			}

			if (state.DeliveredItemCounts[slotID] >= state.RequiredItems[slotID].count)
			{
				return;
			}

			var itemDefinition = item.Definition;

			// Always positive here, because the full-slot case returned above.
			var itemDeliverCount = state.RequiredItems[slotID].count - state.DeliveredItemCounts[slotID];

			if (itemDeliverCount > 0)
			{
				var availableItems = count;

				if (availableItems > 0)
				{
					var itemsToDeliver = Mathf.Min(availableItems, itemDeliverCount);

					// Delivery goes by item definition through DeliverItem and reaches every state
					// sharing this ID, so views of the same point stay in step.
					DeliverItemsToStatesWithID(state.DeliveryPointID, itemDefinition, itemsToDeliver);

					itemsNotDelivered = itemsNotDelivered - itemsToDeliver;

					OnDeliveryPointStateChanged.Invoke(state);

					if (state.DeliveredItemCounts[slotID] >= state.RequiredItems[slotID].count)
					{
						OnDeliveryItemStackCompleted.Invoke(state, slotID);
					}
				}
			}
		}

		/// <summary>
		/// For each unfinished slot of the last touched point, takes as many matching items from
		/// the inventory as the slot still needs. Example: a slot needs 4 and the inventory has 2,
		/// so 2 are delivered and removed and the slot stays 2 short. The events fire once for each
		/// slot that received items.
		/// </summary>
		public static DeliveryPointState DeliverAvailableItemsToLatestDeliveryPoint()
		{
			var latestDeliveryPointState = activeDeliveryPoints[latestDeliveryPointTransformInteractedWith];

			for (var stackIndex = 0; stackIndex < latestDeliveryPointState.RequiredItems.Count; stackIndex++)
			{
				var itemDefinition = latestDeliveryPointState.RequiredItems[stackIndex].item;
				var itemDeliverCount = latestDeliveryPointState.RequiredItems[stackIndex].count -
				                       latestDeliveryPointState.DeliveredItemCounts[stackIndex];

				if (itemDeliverCount > 0)
				{
					var availableItems = itemCountCheckerFunction.Invoke(itemDefinition);

					if (availableItems > 0)
					{
						var itemsToDeliver = Mathf.Min(availableItems, itemDeliverCount);

						DeliverItemsToStatesWithID(latestDeliveryPointState.DeliveryPointID, itemDefinition,
							itemsToDeliver);
						itemRemovalFunction.Invoke(itemDefinition, itemsToDeliver);

						OnDeliveryPointStateChanged.Invoke(latestDeliveryPointState);

						if (latestDeliveryPointState.DeliveredItemCounts[stackIndex] >=
						    latestDeliveryPointState.RequiredItems[stackIndex].count)
						{
							OnDeliveryItemStackCompleted.Invoke(latestDeliveryPointState, stackIndex);
						}
					}
				}
			}

			return latestDeliveryPointState;
		}

		private static void DeliverItemsToStatesWithID(string deliveryPointID, ItemDefinition itemDefinition,
			int amount)
		{
			var stateWithID =
				activeDeliveryPoints.Values.Where(s => s.DeliveryPointID.Equals(deliveryPointID));

			foreach (var state in stateWithID)
			{
				state.DeliverItem(itemDefinition, amount);
			}
		}


		/// <summary>
		/// Because this method is async void, callers can't await it. Target and state are read
		/// before the await, so a new interaction during a fade doesn't change which point
		/// completes.
		/// </summary>
		public static async void TryCompleteLatestDeliveryPoint()
		{
			var lastInteractedTarget = latestDeliveryPointTransformInteractedWith;
			var lastInteractedState = activeDeliveryPoints[lastInteractedTarget];

			await CompleteDeliveryPoint(lastInteractedTarget, lastInteractedState, true);
		}

		public static DeliveryPointState FindLatestDeliveryPointState()
		{
			return activeDeliveryPoints[latestDeliveryPointTransformInteractedWith];
		}

		/// <summary>
		/// Does nothing and returns false until the state reports IsCompleted.
		/// OnDeliveryPointCompleteStarted fires before any fade.
		/// </summary>
		private static async UniTask<bool> CompleteDeliveryPoint(Transform target, DeliveryPointState state,
			bool useFade)
		{
			if (state.IsCompleted)
			{
				OnDeliveryPointCompleteStarted.Invoke(state);
				await HandleCompletion(target, state, useFade);
				return true;
			}

			return false;
		}

		private static async UniTask HandleCompletion(Transform target, DeliveryPointState state, bool useFade)
		{
			// The ID is marked finished before any await, so IsCompleted already reports true
			// during the fade.
			_finishedDeliveryPointIds.Add(state.DeliveryPointID);
			var stateIDCopy = state.DeliveryPointID;
			
			// Only points that still need fixing get the fade. Input is confined to the loading
			// region while the screen is dark, OnCompleted runs hidden, and a 500 ms pause comes
			// before the fade back in.
			if (useFade && state.NeedsFixing)
			{
				Input.PushRegion(Input.InputRegion.Generic_Loading);
				await FadeViewController.FadeOut();
				state.OnCompleted?.Invoke();
				HideIndicatorsForAllViews(state.DeliveryPointID);
				await UniTask.Delay(500);
				await FadeViewController.FadeIn();
				Input.RemoveRegion(Input.InputRegion.Generic_Loading);
			}
			else
			{
				state.OnCompleted?.Invoke();
				HideIndicatorsForAllViews(state.DeliveryPointID);
			}

			var wasAddedInRuntime = false;
			if (runtimeAddedDeliveryPoints.Contains(stateIDCopy))
			{
				runtimeAddedDeliveryPoints.Remove(stateIDCopy);
				wasAddedInRuntime = true;
			}

			// Removed before the branch for the same reason as in CompleteDeliveryPointInternal;
			// it still runs after HideIndicatorsForAllViews, so this state counts as a match
			// there.
			activeDeliveryPoints.Remove(target);

			if (state.ShouldBeRemoved)
			{
				RemoveAndReturnToPool(target, state);
			}
			else
			{
				ResetAndReinitializeState(target, state, wasAddedInRuntime);
			}
		}


		/// <summary>
		/// HideEntry is called once for each matching state, always with the same ID; if nothing
		/// matches, nothing is hidden.
		/// </summary>
		private static void HideIndicatorsForAllViews(string deliveryPointID)
		{
			foreach (var entry in activeDeliveryPoints)
			{
				if (entry.Value.DeliveryPointID == deliveryPointID)
				{
					InteractableIconIndicator.HideEntry(deliveryPointID);
				}
			}
		}

		/// <summary>
		/// Same check as IsDeliveryPointCompleted; both read the finished set, not the live states.
		/// </summary>
		public static bool IsCompleted(string deliveryPointID)
		{
			return _finishedDeliveryPointIds.Contains(deliveryPointID);
		}

		/// <summary>
		/// Returns true as soon as one unfinished slot has at least one matching item in the
		/// inventory, and false for a point with no slots.
		/// </summary>
		public static bool AnyItemsCanBeDeliveredToPoint(DeliveryPointState state)
		{
			for (var stackIndex = 0; stackIndex < state.RequiredItems.Count; stackIndex++)
			{
				if (state.DeliveredItemCounts[stackIndex] < state.RequiredItems[stackIndex].count)
				{
					var itemDeliverCount = state.RequiredItems[stackIndex].count - state.DeliveredItemCounts[stackIndex];
					var availableItems = itemCountCheckerFunction.Invoke(state.RequiredItems[stackIndex].item);
					if (itemDeliverCount > 0 && availableItems > 0)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Activates only the first inactive state with this ID and adds its icon; other views with
		/// the same ID stay inactive. IsActive is set before the data lookup, so a missing database
		/// entry leaves the state active but without an icon.
		/// </summary>
		public static void ActivateDeliveryPoint(string deliveryPointID)
		{
			Debug.Log($"[DELIVERY POINT ACTIVATION] Attempting to activate delivery point with ID: {deliveryPointID}");

			foreach (var entry in activeDeliveryPoints)
			{
				Debug.Log(
					$"[DELIVERY POINT ACTIVATION] Checking delivery point with ID: {entry.Value.DeliveryPointID}, IsActive: {entry.Value.IsActive}");
				if (entry.Value.DeliveryPointID == deliveryPointID && !entry.Value.IsActive)
				{
					Debug.Log($"[DELIVERY POINT ACTIVATION] Activating delivery point with ID: {deliveryPointID}");
					entry.Value.IsActive = true;
					var dataPoint = DeliveryPointDatabase.GetDeliveryPointDataById(deliveryPointID);
					if (dataPoint == null)
					{
						Debug.LogError($"[DELIVERY POINT ACTIVATION] Delivery point data not found for ID: {deliveryPointID}");
						return;
					}

					var iconPosition = entry.Key.position + dataPoint.IndicatorOffset;
					Debug.Log($"[DELIVERY POINT ACTIVATION] Adding interactable icon indicator at position: {iconPosition}");
					InteractableIconIndicator.AddEntry(deliveryPointID, dataPoint.Icon, iconPosition);
					Debug.Log($"[DELIVERY POINT ACTIVATION] Delivery point with ID: {deliveryPointID} has been successfully activated.");
					return;
				}
			}
		}


		/// <summary>
		/// Clears the finished IDs and the runtime-added list along with the states.
		/// OnDeliveryItemStackCompleted is not cleared here.
		/// </summary>
		public static void Deinit()
		{
			foreach (var kvp in activeDeliveryPoints)
			{
				statePool.ReturnToPool(kvp.Value);
			}

			activeDeliveryPoints.Clear();
			_finishedDeliveryPointIds.Clear();
			runtimeAddedDeliveryPoints.Clear();

			OnDeliveryPointCompleted.Clear();
			OnDeliveryPointInteractedWith.Clear();
			OnDeliveryPointStateChanged.Clear();
			OnDeliveryPointCompleteStarted.Clear();
		}
		
		/// <summary>
		/// Must run before any delivery or availability check, because the count and removal
		/// delegates are invoked directly.
		/// </summary>
		public static void SetItemManagementFunctions(
			Func<ItemDefinition, int> itemCountCheckerFunc,
			Func<ItemDefinition, int, bool> itemRemovalFunc,
			Func<int, int, (Item Item, int RemovedCount)> itemRemovalFromTargetSlotFunc,
			Func<Item, int, int, bool> itemSlotSetterFunc,
			Func<IReadOnlyList<IReadOnlyItem>> itemListGetterFunc)
		{
			itemCountCheckerFunction = itemCountCheckerFunc;
			itemRemovalFunction = itemRemovalFunc;
			itemListGetterFunction = itemListGetterFunc;
			itemRemovalFromTargetSlotFunction = itemRemovalFromTargetSlotFunc;
			itemSlotSetterFunction = itemSlotSetterFunc;
		}

		public static bool IsDeliveryPointCompleted(string deliveryPointID)
		{
			return _finishedDeliveryPointIds.Contains(deliveryPointID);
		}

		/// <summary>
		/// Tracks the first state with this ID and ignores unknown IDs. Only slots that are still
		/// short are listed, each with its required count reduced by what has been delivered.
		/// Example: a slot needs 6, has 2 delivered, and the inventory holds 3, giving
		/// RequiredCount 4 and CollectedCount 3.
		/// </summary>
		public static void TrackDeliveryPoint(string deliveryPointID)
		{
			var state = activeDeliveryPoints.Values.FirstOrDefault(s => s.DeliveryPointID.Equals(deliveryPointID));
			if (state == null)
			{
				return;
			}

			_tempRequiredItemsData.Clear();
			for (var stackIndex = 0; stackIndex < state.RequiredItems.Count; stackIndex++)
			{
				var stack = state.RequiredItems[stackIndex];
				var itemDeliverCount = stack.count - state.DeliveredItemCounts[stackIndex];
				
				if (itemDeliverCount > 0)
				{
					_tempRequiredItemsData.Add(new RequiredItemData
					{
						ItemDef = stack.item,
						RequiredCount = itemDeliverCount,
						CollectedCount = InventoryController.GetTotalItemCount(stack.item)
					});
				}
			}

			RequiredItemsTrackingController.TrackRecipe(RequiredItemsTrackingType.DeliveryPoint, state.DeliveryPointID,
				state.InteractionName, _tempRequiredItemsData);
		}
	}
}
