/*
 * Tracks which region triggers contain the player and keeps a visibility state per region GUID.
 * Preinit registers the save module. Init finds the active triggers, logs setup errors and builds
 * states from the database, with saved visibility overriding them. Update then compares the player
 * position to every trigger each frame and raises the static enter, leave and discovered events.
 * Deinit clears everything, including event subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using MIVEREX.Localization;
using MIVEREX.SaveLoading;
using MIVEREX.Sound;
using UnityEngine;

namespace MIVEREX.Regions
{
    using Debug = UnityEngine.Debug;
	public class RegionsController
	{
		public static RegionsController Instance { get; private set; }

		private RegionTriggerObject[] _regionTriggers;

		/// <summary>
		/// Called on every Update. Unity's bool conversion makes a missing or destroyed player skip
		/// the frame.
		/// </summary>
		private static Func<Transform> _getPlayerTransform;

		private readonly Dictionary<GUID, RegionState> _states = new Dictionary<GUID, RegionState>();
		/// <summary>
		/// Holds instance IDs rather than GUIDs, so each trigger object raises its own enter and
		/// leave events.
		/// </summary>
		private readonly List<int> _activeRegions = new List<int>();
		public static readonly Event<RegionState> OnPlayerEnterRegion = new Event<RegionState>(false);
		public static readonly Event<RegionState> OnPlayerLeaveRegion = new Event<RegionState>(false);
		public static readonly Event<RegionState> OnPlayerDiscoveredRegion = new Event<RegionState>(false);

		public static void Preinit()
		{
			SaveLoadingController.RegisterModule(typeof(RegionsController), new SaveLoadingModule
			{
				SaveDataType = typeof(RegionsControllerSaveData),
				PerformSave = PerformSave
			});
		}

		public void Init(Func<Transform> getPlayerTransform)
		{
			Instance = this;
			_getPlayerTransform = getPlayerTransform;
			_regionTriggers = UnityEngine.Object.FindObjectsByType<RegionTriggerObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

			ValidateRegions();
			// States must exist before Update runs, since Update skips a trigger whose GUID has
			// no entry.
			InitializeStates();
		}

		public void Update()
		{
			var player = _getPlayerTransform();
			if (!player) return;

			var playerPos = player.position;

			for (var i = 0; i < _regionTriggers.Length; i++)
			{
				var region = _regionTriggers[i];
				var instId = region.GetInstanceID();

				if (region.ContainsPoint(playerPos))
				{
					// Enter fires once per entry. A trigger whose GUID has no state is never
					// added, so it raises no events at all.
					if (_activeRegions.Contains(instId)) continue;
					if (!_states.TryGetValue(region.GUID, out var state)) continue;
					_activeRegions.Add(instId);
					// Hinted and NotDiscovered both become Discovered here. The discovered event
					// and sound come before the enter event.
					if (state.visibility != RegionVisibility.Discovered)
					{
						state.visibility = RegionVisibility.Discovered;
						OnPlayerDiscoveredRegion.Invoke(state);
						SoundController.PlayOneTimeSound2D(SoundDatabase.RegionDiscoveredSettings, 1f);
					}

					OnPlayerEnterRegion.Invoke(state);
				}
				else if (_activeRegions.Contains(instId))
				{
					_activeRegions.Remove(instId);
					// This lookup finds a state because a trigger joins _activeRegions only after
					// its GUID was found in _states.
					OnPlayerLeaveRegion.Invoke(_states[region.GUID]);
				}
			}
		}

		/// <summary>
		/// Subscribers removed here must subscribe again after the next Init.
		/// </summary>
		public void Deinit()
		{
			Instance = null;
			_regionTriggers = null;
			_activeRegions.Clear();
			_states.Clear();

			OnPlayerEnterRegion.Clear();
			OnPlayerLeaveRegion.Clear();
			OnPlayerDiscoveredRegion.Clear();
		}

		/// <summary>
		/// Reads Instance, so it needs Init to have run.
		/// </summary>
		public static bool FindRegionState(GUID regionID, out RegionState state)
		{
			if (Instance._states.TryGetValue(regionID, out state))
				return true;

			return false;
		}

		/// <summary>
		/// A Hinted region counts as not visited.
		/// </summary>
		public static bool IsRegionVisited(GUID regionID)
		{
			if (FindRegionState(regionID, out var state))
			{
				return state.visibility == RegionVisibility.Discovered;
			}

			return false;
		}

		/// <summary>
		/// Only logs errors; nothing is removed. A zero GUID and a duplicate are reported
		/// exclusively of each other, but the database check runs for every trigger.
		/// </summary>
		private void ValidateRegions()
		{
			var ids = new HashSet<GUID>();
			for (var i = 0; i < _regionTriggers.Length; i++)
			{
				var region = _regionTriggers[i];

				// Check if region has a valid GUID.
				if (region.GUID == GUID.Zero)
				{
					Debug.LogError($"PoI {region} has invalid GUID set!");
				}

				// Check if region has a duplicate GUID.
				else if (ids.Contains(region.GUID))
				{
					Debug.LogError($"Multiple Regions use the same GUID! {region} uses GUID {region.GUID}");
				}

				// Check if region GUID is in database.
				if (!RegionsDatabase.FindRegionData(region.GUID, out _))
				{
					Debug.LogError($"Could not find Regions with GUID {region.GUID} in database! Probably deleted from database but not from the scene.");
				}

				ids.Add(region.GUID);
			}
		}

		/// <summary>
		/// A save entry overrides the database default. A region with startsDiscovered false that
		/// was saved as Discovered loads as Discovered, and saved GUIDs missing from the database
		/// still get a state.
		/// </summary>
		private void InitializeStates()
		{
			var regions = RegionsDatabase.Regions;
			for (var i = 0; i < regions.Count; i++)
			{
				var point = regions[i];
				_states[point.guid] = new RegionState()
				{
					guid = point.guid,
					visibility = point.startsDiscovered ? RegionVisibility.Discovered : RegionVisibility.NotDiscovered,
				};
			}

			if (SaveLoadingController.TryDeserializeAndGetModuleSaveData<RegionsControllerSaveData>(typeof(RegionsController), out var save))
			{
				for (var i = 0; i < save.regionStates.Length; i++)
				{
					var state = save.regionStates[i];
					if (!_states.ContainsKey(state.guid))
						_states[state.guid] = new RegionState(){ guid = state.guid, };

					_states[state.guid].visibility = state.visibility;
				}
			}
		}

		/// <summary>
		/// Saves every state, including those loaded for GUIDs no longer in the database.
		/// </summary>
		private static ISaveData PerformSave()
		{
			return new RegionsControllerSaveData()
			{
				regionStates = Instance._states.Values.ToArray()
			};
		}

		[Serializable]
		private class RegionsControllerSaveData : ISaveData
		{
			public RegionState[] regionStates;
		}
	}
}
