#nullable enable

using System.Collections.Generic;
using ALVETRO;
using ALVETRO.Utility;
using MIVEREX.SaveLoading;
using MIVEREX.Time;
using UnityEngine;

namespace MIVEREX.Items
{
    /// <summary>
    /// Represents a zone in the environment where items can spawn.
    /// Each spawn point is a child of this game object.
    /// When re-spawned, items randomly spawn at any point, using the occupied spots percent to determine how many
    /// points should be spawned.  Occupied spawn points are kept track of and re-spawned in an interval.
    /// </summary>
    [ExecuteInEditMode]
    public class DroppedItemSpawnZone : GUIDComponent
    {
        #region Data

        [field: SerializeField]
        public ItemDefinition ItemToSpawn { get; private set; }
        [field: SerializeField, Range(0, 1)]
        public float OccupiedSpotsPercent { get; private set; } = 0.5f;
        
        #endregion

        #region Clump

        private readonly Dictionary<GUID, DroppedItemSpawnPoint> _spawnPoints = new Dictionary<GUID, DroppedItemSpawnPoint>();
        public IReadOnlyCollection<DroppedItemSpawnPoint> SpawnPoints => _spawnPoints.Values;
        public int SpawnPointCount => _spawnPoints.Count;
        /// <summary>
        /// Rounds down, e.g. 7 points at 0.5 gives 3.
        /// </summary>
        public int ExpectedOccupiedSpots => Mathf.FloorToInt(_spawnPoints.Count * OccupiedSpotsPercent);
        
        /// <summary>
        /// Collects points from child objects, inactive ones excluded; IDs already present are
        /// overwritten, so calling it twice does not add duplicates.
        /// </summary>
        public void Initialize()
        {            
            foreach (DroppedItemSpawnPoint point in transform.GetComponentsInChildren<DroppedItemSpawnPoint>())
            {
                _spawnPoints[point.ID] = point;
            }
        }
        
        public bool FindSpawnPoint(GUID id, out DroppedItemSpawnPoint spawnPoint)
        {
            return _spawnPoints.TryGetValue(id, out spawnPoint);
        }
        
        /// <summary>
        /// Called by Unity when the component is added or reset in the editor; this restores the
        /// default share.
        /// </summary>
        protected override void Reset()
        {
            base.Reset();
            OccupiedSpotsPercent = 0.5f;
        }
        
        #endregion
    }
}
