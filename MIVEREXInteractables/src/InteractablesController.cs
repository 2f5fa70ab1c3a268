/*
 * Static registry that files interactable transforms in a spatial grid and routes interactions to
 * per-type handler data. Objects come from a pool and are keyed by world cell, then by transform,
 * so a nearest-object query scans only the cells around a position within the largest reach seen
 * so far. Handler data for a type must be registered before any object of that type is added,
 * because adding reads that type's reach. Start, perform and end calls find the target by scanning
 * all cells, then delegate to its type's handler. Deinit returns every object to the pool and
 * clears the state.
 */
#region

using System;
using System.Collections.Generic;
using ALVETRO.Pooling;
using MIVEREX.Terrain;
using Unity.Profiling;
using UnityEngine;

#endregion

namespace MIVEREX.Interactables
{
	public static class InteractablesController
	{
		/// <summary>
		/// Capacity passed to the pool when the static constructor initialises it.
		/// </summary>
		private const int MAX_INTERACTABLES_PER_SCENE = 20000;

		/// <summary>
		/// Maps a world cell index to the interactables whose position fell in that cell when they
		/// were added; the inner dictionary is keyed by transform, so a transform appears at most
		/// once per cell.
		/// </summary>
		private static Dictionary<int, Dictionary<Transform, InteractableObject>>               _partitionedInteractableObjects = new (16);
		private static readonly Dictionary<InteractableType, InteractionHandlerInitData>        _interactionHandlers            = new (8);
		private static          InteractableObject                                              _selectedInteractable           = null;
		/// <summary>
		/// Largest reach returned for any added object since the last Deinit, used as the search
		/// radius; removing objects never lowers it.
		/// </summary>
		private static          float                                                           _greatestInteractionDistance;
		/// <summary>
		/// Scratch list for cell indices, reused and cleared on each query so no new list is
		/// allocated per call.
		/// </summary>
		private static          List<int>                                                       _cellsToSearchForInteractables   = new (6);
		private static readonly ObjectPool<InteractableObject>                                  _interactablesPool              = new ();

		public static readonly ALVETRO.Event<Transform, string>     OnInteractableObjectRequestedAndFound;
		public static readonly ALVETRO.Event<Transform, InteractableType> OnInteractionSuccessfullyPerformed;
		public static readonly ALVETRO.Event<InteractableObject>           OnObjectSelected;
		public static readonly ALVETRO.Event<InteractableObject>           OnObjectDeselected;

		/// <summary>
		/// Runs once, before the class is first used; the events are created here so Deinit can
		/// clear their listeners without recreating them.
		/// </summary>
		static InteractablesController()
		{
			OnInteractableObjectRequestedAndFound = new ALVETRO.Event<Transform, string>();
			OnInteractionSuccessfullyPerformed    = new ALVETRO.Event<Transform, InteractableType>();
			OnObjectSelected                      = new ALVETRO.Event<InteractableObject>();
			OnObjectDeselected                    = new ALVETRO.Event<InteractableObject>();
			_interactablesPool.Init(MAX_INTERACTABLES_PER_SCENE, () => new InteractableObject());
		}

		/// <summary>
		/// Inner dictionaries are emptied after their objects go back to the pool, then the outer
		/// map is cleared; the reach resets to zero so later additions rebuild the search radius.
		/// </summary>
		public static void Deinit()
		{
			InteractableIconIndicator.Deinit();
			_selectedInteractable = null;

			foreach (var pair in _partitionedInteractableObjects)
			{
				foreach (var t in pair.Value)
				{
					_interactablesPool.ReturnToPool(t.Value);
				}

				pair.Value.Clear();
			}

			_partitionedInteractableObjects.Clear();
			_greatestInteractionDistance = 0;
			OnInteractableObjectRequestedAndFound.Clear();
			_interactionHandlers.Clear();
			OnObjectSelected.Clear();
			OnObjectDeselected.Clear();
		}

		public static void RegisterInteractionHandler(InteractableType type, InteractionHandlerInitData interactionHandlerInitData)
		{
			// Dictionary.Add throws ArgumentException if the type already has handler data, so a
			// type can be registered again only after Deinit.
			_interactionHandlers.Add(type, interactionHandlerInitData);
		}

		public static void AddInteractables(List<Transform> transforms, InteractableType type)
		{
			foreach (var transform in transforms)
			{
				AddInteractable(transform, type, InteractionType.Immediate);
			}
		}

		public static void AddInteractable(Transform transform, InteractableType type, InteractionType interactionType = InteractionType.Immediate)
		{
			// The cell comes from the position at this moment; RemoveInteractable recomputes it
			// the same way, so the transform must still be in that cell to be found for removal.
			int worldCellForDestructable = TerrainBaseSettings.GetWorldCellForPosition(transform.position);

			// The duplicate check runs before taking from the pool, so adding a known transform
			// again takes no pooled object.
			if (_partitionedInteractableObjects.ContainsKey(worldCellForDestructable) && _partitionedInteractableObjects[worldCellForDestructable].ContainsKey(transform))
			{
				return;
			}

			var interactableObject = _interactablesPool.GetObject();
			interactableObject.Init(transform, type, interactionType);

			if (!_partitionedInteractableObjects.ContainsKey(worldCellForDestructable))
			{
				// A cell's inner dictionary is created on first use, with an initial capacity of
				// 64.
				_partitionedInteractableObjects.Add(worldCellForDestructable, new Dictionary<Transform, InteractableObject>(64));
			}

			_partitionedInteractableObjects[worldCellForDestructable].Add(interactableObject.Transform, interactableObject);
			// Indexing throws KeyNotFoundException if this type has no handler data; the object is
			// already filed by then.
			var desiredInteractionDistance = _interactionHandlers[interactableObject.Type].interactionDistanceHandler(transform);

			// Example: reaches of 2, 5, then 3 leave the greatest reach at 5.
			if (desiredInteractionDistance > _greatestInteractionDistance)
			{
				_greatestInteractionDistance = desiredInteractionDistance;
			}
		}

		public static void RemoveInteractable(Transform transform)
		{
			int worldCellForDestructable = TerrainBaseSettings.GetWorldCellForPosition(transform.position);

			if (_partitionedInteractableObjects.ContainsKey(worldCellForDestructable) && _partitionedInteractableObjects[worldCellForDestructable].ContainsKey(transform))
			{
				// The pooled object is returned before its key is removed; both use the same cell
				// and transform lookup.
				_interactablesPool.ReturnToPool(_partitionedInteractableObjects[worldCellForDestructable][transform]);
				_partitionedInteractableObjects[worldCellForDestructable].Remove(transform);
			}
		}

		/// <summary>
		/// Returns the nearest object within its own type's reach, or null with distance
		/// float.MaxValue. The found event fires in both cases, with a null transform and an empty
		/// name when nothing qualifies.
		/// </summary>
		public static InteractableObject GetClosestInteractable(Vector3 position, out float distance)
		{
			
			Transform          targetTransform    = null;
			InteractableObject interactableObject = null;
			float              closestDistance    = float.MaxValue;

			using (new ProfilerMarker("Finding closest interactable").Auto())
			{
				_cellsToSearchForInteractables.Clear();
				// Cells are probed at the greatest reach, so an object of any type within its
				// reach lies in one of the collected cells.
				GetWorldCellsToCheckIntoList(TerrainBaseSettings.GetWorldCellForPosition(position), position, _greatestInteractionDistance, _cellsToSearchForInteractables);

				foreach (var cell in _cellsToSearchForInteractables)
				{
					if (_partitionedInteractableObjects.ContainsKey(cell))
					{
						foreach (var kvpTransformInteractableObject in _partitionedInteractableObjects[cell])
						{
							var transform = kvpTransformInteractableObject.Key;
							var currentDistance = Vector3.Distance(transform.position, position);
							var desiredInteractionDistance = _interactionHandlers[kvpTransformInteractableObject.Value.Type].interactionDistanceHandler(transform);

							// Each object is judged against its own type's reach, not the search
							// radius: with reaches 5 and 2, an object of the second type 3 units
							// away is skipped.
							if (currentDistance > desiredInteractionDistance)
							{
								continue;
							}

							// The strict comparison keeps the first object found at equal
							// distance; dictionary iteration order decides which one that is.
							if (currentDistance >= closestDistance)
							{
								continue;
							}

							closestDistance    = currentDistance;
							targetTransform    = kvpTransformInteractableObject.Key;
							interactableObject = kvpTransformInteractableObject.Value;
						}
					}
				}
			}

			distance = closestDistance;
			var name = "";

			if (interactableObject != null)
			{
				// The name is empty when the type has no handler data.
				name = _interactionHandlers.TryGetValue(interactableObject.Type, out var handler) ? handler.getInteractionName(targetTransform) : "";
			}

			OnInteractableObjectRequestedAndFound.Invoke(targetTransform, name);

			return interactableObject;
		}

		/// <summary>
		/// The own cell and eight points on the square around the position at the given distance:
		/// every cell the reach overlaps, as long as it is no longer than a cell.
		/// </summary>
		private static void GetWorldCellsToCheckIntoList(int srcCell, Vector3 position, float distance, List<int> cells)
		{
			AddCell(srcCell, cells);
			AddCell(TerrainBaseSettings.GetWorldCellForPosition(position + Vector3.forward * distance), cells);
			AddCell(TerrainBaseSettings.GetWorldCellForPosition(position + new Vector3(1, 0, 1) * distance), cells);
			AddCell(TerrainBaseSettings.GetWorldCellForPosition(position + Vector3.right * distance), cells);
			AddCell(TerrainBaseSettings.GetWorldCellForPosition(position + new Vector3(1, 0, -1) * distance), cells);
			AddCell(TerrainBaseSettings.GetWorldCellForPosition(position + Vector3.back * distance), cells);
			AddCell(TerrainBaseSettings.GetWorldCellForPosition(position + new Vector3(-1, 0, -1) * distance), cells);
			AddCell(TerrainBaseSettings.GetWorldCellForPosition(position + Vector3.left * distance), cells);
			AddCell(TerrainBaseSettings.GetWorldCellForPosition(position + new Vector3(-1, 0, 1) * distance), cells);
		}

		/// <summary>
		/// A linear Contains keeps the list free of duplicates; it holds at most nine entries.
		/// </summary>
		private static void AddCell(int cell, List<int> cells)
		{
			if (cells.Contains(cell))
			{
				return;
			}

			cells.Add(cell);
		}

		/// <summary>
		/// Changing from one object to another raises only OnObjectSelected for the new one;
		/// OnObjectDeselected fires only when the selection becomes null, and then with the
		/// previous object. Example: selecting A, then B, then null raises selected(A),
		/// selected(B), deselected(B).
		/// </summary>
		public static void SelectInteractable(InteractableObject interactableObject)
		{
			if (interactableObject == _selectedInteractable)
			{
				return;
			}

			var interactable = _selectedInteractable;
			_selectedInteractable = interactableObject;

			if (_selectedInteractable != null)
			{
				OnObjectSelected?.Invoke(_selectedInteractable);
				return;
			}

			OnObjectDeselected?.Invoke(interactable);
		}

		/// <summary>
		/// A null object or a type without handler data gives false.
		/// </summary>
		public static bool IsOverTimeInteraction(InteractableObject interactableObject)
		{
			if (interactableObject == null)
			{
				return false;
			}

			if (_interactionHandlers.TryGetValue(interactableObject.Type, out var handler))
			{
				return handler.isOverTimeInteraction(interactableObject.Transform);
			}

			return false;
		}

		/// <summary>
		/// A null object or an unregistered type gives an empty string, never null.
		/// </summary>
		public static string FindActionName(InteractableObject interactableObject)
		{
			if (interactableObject == null)
			{
				return string.Empty;
			}

			if (_interactionHandlers.TryGetValue(interactableObject.Type, out var handler))
			{
				return handler.getInteractionName(interactableObject.Transform);
			}

			return string.Empty;
		}

		public static string FindActionContext(InteractableObject interactableObject)
		{
			if (interactableObject == null)
			{
				return string.Empty;
			}

			if (_interactionHandlers.TryGetValue(interactableObject.Type, out var handler))
			{
				return handler.getInteractionContext(interactableObject.Transform);
			}

			return string.Empty;
		}

		/// <summary>
		/// The target is found by scanning every cell in turn, so the cost grows with the number of
		/// occupied cells; the first cell holding it wins.
		/// </summary>
		public static InteractionResult StartInteractionWithObject(InteractionContext interactionContext)
		{
			InteractableObject     interactable = null;
			InteractionHandlerInitData interactionHandler;

			foreach (var pair in _partitionedInteractableObjects)
			{
				if (pair.Value.TryGetValue(interactionContext.target, out interactable))
				{
					break;
				}
			}

			// If no cell holds the target, the result is a failed one.
			if (interactable == null) return default;
			// The type had handler data when the object was added, since AddInteractable reads it.
			_interactionHandlers.TryGetValue(interactable.Type, out interactionHandler);
			return interactionHandler.interactionStartHandler(interactionContext);
		}

		public static InteractionResult PerformInteractionWithObject(InteractionContext interactionContext)
		{
			InteractableObject     interactable = null;
			InteractionHandlerInitData interactionHandler;

			foreach (var pair in _partitionedInteractableObjects)
			{
				if (pair.Value.TryGetValue(interactionContext.target, out interactable))
				{
					break;
				}
			}

			// As when starting, a missing target yields default, which is Failed, and no event
			// fires.
			if (interactable == null) return default;
			_interactionHandlers.TryGetValue(interactable.Type, out interactionHandler);
			var interactionResult = interactionHandler.interactionPerformHandler(interactionContext);

			// The success event fires only after the handler has run and reported success.
			if (interactionResult.succeded)
			{
				OnInteractionSuccessfullyPerformed?.Invoke(interactionContext.target, interactable.Type);
			}

			return interactionResult;
		}

		public static void EndInteractionWithObject(InteractionContext interactionContext)
		{
			bool     foundEntry   = false;
			InteractableObject     interactable = null;
			InteractionHandlerInitData interactionHandler;

			foreach (var pair in _partitionedInteractableObjects)
			{
				if (pair.Value.TryGetValue(interactionContext.target, out interactable))
				{
					foundEntry = true;
					break;
				}
			}

			// Ending on an object that is not registered returns quietly.
			if (!foundEntry)
			{
				return;
			}

			_interactionHandlers.TryGetValue(interactable.Type, out interactionHandler);
			// The type's end handler runs first, then the caller's cancellation callback if one is
			// set.
			interactionHandler.interactionEndHandler(interactionContext.target);
			interactionContext.interactionCancellationCallback?.Invoke();
		}
	}
}
