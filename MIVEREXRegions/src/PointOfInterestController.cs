/*
 * Holds the runtime state of points of interest in a dictionary keyed by GUID. Preinit registers a
 * save module whose PerformSave writes out every state. Init fills the dictionary with database
 * defaults, then lets saved states replace entries with the same GUID. The static lookups all go
 * through Instance, which is set by Init and cleared by Deinit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIVEREX.SaveLoading;
using ALVETRO;

namespace MIVEREX.Regions
{
    /// <summary>
    /// Keeps how each point of interest shows on the map and where it is, keyed by GUID; seeded
    /// from the database, then from the save.
    /// </summary>
    public class PointOfInterestController
    {
        public static PointOfInterestController Instance { get; private set; }

        /// <summary>
        /// One state per GUID; a later write with the same GUID replaces the earlier one.
        /// </summary>
        private readonly Dictionary<GUID, PointOfInterestState> _states = new Dictionary<GUID, PointOfInterestState>();

        public static void Preinit()
        {
            SaveLoadingController.RegisterModule(typeof(PointOfInterestController), new SaveLoadingModule
            {
                SaveDataType = typeof(PointOfInterestControllerSaveData),
                PerformSave = PerformSave
            });
        }

        public void Init()
        {
            Instance = this;
            _states.Clear();

            foreach (var point in PointOfInterestDatabase.Points)
            {
                _states[point.guid] = new PointOfInterestState
                {
                    guid = point.guid,
                    visibility = point.initialVisibility,
                    worldPosition = point.worldPosition
                };
            }

            if (SaveLoadingController.TryDeserializeAndGetModuleSaveData<PointOfInterestControllerSaveData>(typeof(PointOfInterestController), out var save))
            {
                // A saved state replaces the default whole. A saved GUID that the database does
                // not list is kept as well, and it is written again on the next save.
                foreach (var state in save.states)
                    _states[state.guid] = state;
            }
        }

        public void Deinit()
        {
            Instance = null;
            _states.Clear();
        }

        public static bool FindPointOfInterestState(GUID id, out PointOfInterestState state)
        {
            return Instance._states.TryGetValue(id, out state);
        }

        /// <summary>
        /// The update edits the state in place; an unknown GUID does nothing.
        /// </summary>
        public static void UpdatePointOfInterestState(GUID id, Action<PointOfInterestState> update)
        {
            if (FindPointOfInterestState(id, out var state))
                update(state);
        }

        private static ISaveData PerformSave()
        {
            // The array is built at save time, so it includes every edit made through
            // UpdatePointOfInterestState.
            return new PointOfInterestControllerSaveData
            {
                states = Instance._states.Values.ToArray()
            };
        }

        [Serializable]
        private class PointOfInterestControllerSaveData : ISaveData
        {
            public PointOfInterestState[] states;
        }
    }
}
