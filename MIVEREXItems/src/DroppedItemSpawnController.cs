/*
 * Static controller that keeps forage items present at the points of every spawn zone in the
 * scene, and saves and restores that across sessions. Each spawn point has a state holding the ID
 * of the dropped item it spawned and a respawn countdown, and each zone has a count of occupied
 * points, where a point counts as occupied if it has an item or is counting down. Preinit
 * registers the save module, and Init collects the zones, restores or seeds the point states and
 * listens for pickups. Update then tops each zone back up to its expected count by starting
 * countdowns at free points, and spawns items whose countdown has ended while the point is out of
 * view. A pickup frees its point and lowers the zone's count, so a later Update refills it.
 */
#nullable enable

using System;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Items;
using MIVEREX.SaveLoading;
using MIVEREX.Time;
using UnityEngine;
using UnityEngine.Pool;

namespace MIVEREX.Items
{
    using Debug = UnityEngine.Debug;
    public static class DroppedItemSpawnController
    {
        /// <summary>
        /// Per-point state. Only the three IDs and the timer are serialized; the scene references
        /// are reattached in Init each time the scene loads.
        /// </summary>
        [Serializable]
        public class DroppedItemSpawnPointState
        {
            public GUID SpawnPointID;
            public float TimeToRespawn;
            public GUID SpawnedObjectID;
            
            [NonSerialized]
            public DroppedItemSpawnPoint SpawnPointObject;
            [NonSerialized]
            public DroppedItemSpawnZone SpawnZone;

            /// <summary>
            /// True while a countdown is running. Update sets the timer to 0.01 when it cannot
            /// spawn yet, which keeps this true until the item actually appears.
            /// </summary>
            public bool IsRespawning => TimeToRespawn > 0;
        }
        
        [Serializable]
        private class DroppedItemSpawnControllerSaveData : ISaveData
        {
            public List<DroppedItemSpawnPointState> spawnPointStates = new List<DroppedItemSpawnPointState>();
        }
        
        /// <summary>
        /// Init reads back data of the type registered here, and PerformSave is the callback that
        /// produces it.
        /// </summary>
        public static void Preinit()
        {
            SaveLoadingController.RegisterModule(typeof(DroppedItemSpawnController), new SaveLoadingModule()
            {
                SaveDataType = typeof(DroppedItemSpawnControllerSaveData),
                PerformSave = PerformSave
            });
        }
        
        /// <summary>
        /// Holds every zone found in the scene, including inactive ones.
        /// </summary>
        private static readonly List<DroppedItemSpawnZone> _spawnZones = new List<DroppedItemSpawnZone>();
        /// <summary>
        /// State for each spawn point, keyed by spawn point ID. Holds both restored and newly
        /// created states.
        /// </summary>
        private static readonly Dictionary<GUID, DroppedItemSpawnPointState> _spawnPointStates = new Dictionary<GUID, DroppedItemSpawnPointState>();
        /// <summary>
        /// Occupied-point count for each zone, keyed by zone ID. Update compares it against the
        /// zone's ExpectedOccupiedSpots.
        /// </summary>
        private static readonly Dictionary<GUID, int> _spawnZonesOccupiedPoints = new Dictionary<GUID, int>();
        /// <summary>
        /// Points whose countdown is running, paired with the definition to spawn there. Update
        /// removes an entry once it tries to spawn at that point.
        /// </summary>
        private static readonly List<(DroppedItemSpawnPointState spawnPointState, ItemDefinition ItemDefinition)> _spawnPointsToUpdate = new List<(DroppedItemSpawnPointState spawnPointState, ItemDefinition ItemDefinition)>();
        /// <summary>
        /// Lets OnItemPickedUp map a picked-up dropped item back to the point that spawned it.
        /// </summary>
        private static readonly Dictionary<GUID, DroppedItemSpawnPointState> _spawnPointsBySpawnedItem = new Dictionary<GUID, DroppedItemSpawnPointState>();
        
        public static void Init()
        {
            _spawnZones.AddRange(UnityEngine.Object.FindObjectsByType<DroppedItemSpawnZone>(FindObjectsInactive.Include, FindObjectsSortMode.None));
            DroppedItemsController.onItemPickedUp.AddListener(OnItemPickedUp);
            
            // Initialize
            foreach (DroppedItemSpawnZone zone in _spawnZones)
            {
                // Zones fill their spawn point lists here, so this must run before the loop below
                // reads SpawnPoints.
                zone.Initialize();
            }
            
            bool needsInitialInit = true;
            if (SaveLoadingController.TryDeserializeAndGetModuleSaveData<DroppedItemSpawnControllerSaveData>(typeof(DroppedItemSpawnController),
                    out DroppedItemSpawnControllerSaveData saveData))
            {
                needsInitialInit = false;
                
                foreach (DroppedItemSpawnPointState pointState in saveData.spawnPointStates)
                {
                    // Saved states are loaded first so the zone loop can match them to scene
                    // points by ID.
                    _spawnPointStates[pointState.SpawnPointID] = pointState;
                }
            }

            foreach (DroppedItemSpawnZone spawnZone in _spawnZones)
            {
                int occupiedCount = 0;
                Item spawnItem = new Item(spawnZone.ItemToSpawn);
                
                foreach (DroppedItemSpawnPoint spawnPoint in spawnZone.SpawnPoints)
                {
                    bool newSpawnPoint;
                    // A point with no saved state gets an empty one: no item and no timer.
                    if (!_spawnPointStates.TryGetValue(spawnPoint.ID, out DroppedItemSpawnPointState spawnPointState))
                    {
                        newSpawnPoint = true;
                        spawnPointState = new DroppedItemSpawnPointState()
                        {
                            SpawnPointObject = spawnPoint,
                            SpawnPointID = spawnPoint.ID,
                            SpawnedObjectID = default,
                            TimeToRespawn = 0,
                        };
                        _spawnPointStates[spawnPoint.ID] = spawnPointState;
                    }
                    else
                    {
                        spawnPointState.SpawnPointObject = spawnPoint;
                        newSpawnPoint = false;
                    }
                    
                    // Create dropped item, if there was one.
                    if (spawnPointState.SpawnedObjectID.IsValid)
                    {
                        // Recreates the saved item under its saved ID with wasRestored set.
                        // Because the item is Predefined, the view controller plays no drop sound
                        // for it. The yaw is a random whole number of degrees in [-180, 180).
                        DroppedItem droppedItem = DroppedItemsController.CreateDroppedItem(new CreateDroppedItemArgs()
                        {
                            source = spawnPoint.transform,
                            id = spawnPointState.SpawnedObjectID,
                            item = spawnItem,
                            dropSource = DroppedItemSource.Predefined,
                            autoPickup = false,
                            wasRestored = true,
                            worldPosition = spawnPoint.transform.position,
                            worldRotation = Quaternion.Euler(0, UnityEngine.Random.Range(-180, 180), 0)
                        });
                        
                        _spawnPointsBySpawnedItem[droppedItem.ID] = spawnPointState;
                        occupiedCount++;
                    }
                    else if (spawnPointState.TimeToRespawn > 0)
                    {
                        occupiedCount++;
                        _spawnPointsToUpdate.Add((spawnPointState, spawnZone.ItemToSpawn));
                    }
                    
                    spawnPointState.SpawnZone = spawnZone;
                }
                
                _spawnZonesOccupiedPoints[spawnZone.ID] = occupiedCount;
                
                // When save data exists, the counts rebuilt above stand and no seeding happens,
                // even if the saved list was empty. In that case Update refills the zones later
                // with random countdowns.
                if (!needsInitialInit)
                {
                    continue;
                }

                // Fresh game: shuffle all of the zone's points and queue the first
                // ExpectedOccupiedSpots of them. For example, 7 points at 0.5 gives floor(3.5) =
                // 3. Their timers are still 0, so they spawn in the Update call below if they are
                // off screen.
                List<DroppedItemSpawnPointState> spawnPointsToUpdate = new List<DroppedItemSpawnPointState>();
                foreach (DroppedItemSpawnPoint spawnPoint in spawnZone.SpawnPoints)
                {
                    spawnPointsToUpdate.Add(_spawnPointStates[spawnPoint.ID]);
                }
                
                // Pick N random forageables to spawn. 
                spawnPointsToUpdate.Shuffle();

                int spawnCount = spawnZone.ExpectedOccupiedSpots;
                for (int i = 0; i < spawnCount; i++)
                {
                    _spawnPointsToUpdate.Add((spawnPointsToUpdate[i], spawnZone.ItemToSpawn));
                }
                
                _spawnZonesOccupiedPoints[spawnZone.ID] = spawnCount;
            }

            if (needsInitialInit)
            {
                // Spawns the seeded items right away. The top-up pass finds nothing to do, because
                // each zone's count already equals its expected value.
                Update();
            }
        }

        private static void OnItemPickedUp(DroppedItem itemState, bool autoPickedUp)
        {
            if (_spawnPointsBySpawnedItem.TryGetValue(itemState.ID, out DroppedItemSpawnPointState spawnPointState))
            {
                // Clear out state, so next time this is saved, the forageable
                // will show as expired, instead of picked up.
                spawnPointState.SpawnedObjectID = default;
                _spawnPointsBySpawnedItem.Remove(itemState.ID);
                // Lowering the count makes the next Update start a countdown at a free point in
                // this zone.
                _spawnZonesOccupiedPoints[spawnPointState.SpawnZone.ID] -= 1;
            }
        }

        public static void Update()
        {
            // Check missing spawns
            foreach (DroppedItemSpawnZone zone in _spawnZones)
            {
                // For example, if 3 points are expected and 1 is occupied, 2 countdowns are
                // started.
                int occupiedSpotsRequired = zone.ExpectedOccupiedSpots - _spawnZonesOccupiedPoints[zone.ID];
                if (occupiedSpotsRequired > 0)
                {
                    using PooledObject<List<DroppedItemSpawnPoint>> pointsWithoutForageable = ListPool<DroppedItemSpawnPoint>.Get(out List<DroppedItemSpawnPoint> pointsWithoutForageableList);

                    // Free points are those with no item and no countdown. Points with no state at
                    // all also count as free.
                    foreach (DroppedItemSpawnPoint spawnPoint in zone.SpawnPoints)
                    {
                        if (_spawnPointStates.TryGetValue(spawnPoint.ID, out DroppedItemSpawnPointState spawnPointState))
                        {
                            if (spawnPointState.IsRespawning || spawnPointState.SpawnedObjectID.IsValid)
                            {
                                continue;
                            }
                        }
                        
                        pointsWithoutForageableList.Add(spawnPoint);
                    }
                    
                    pointsWithoutForageableList.Shuffle();
                                    
                    // Each countdown gets its own random length from the item's respawn interval.
                    MinMaxRange respawnInterval = ItemDatabase.GetItemSettings(zone.ItemToSpawn).RespawnInterval;
                    for (int i = 0; i < occupiedSpotsRequired; i++)
                    {
                        // Init gave every point of every zone a state, so this lookup finds one.
                        DroppedItemSpawnPointState spawnPoint = _spawnPointStates[pointsWithoutForageableList[i].ID];
                        
                        // Use a random value within the respawn interval,
                        // so they don't all respawn at the same time.
                        spawnPoint.TimeToRespawn = respawnInterval.GetRandomValue();
                        _spawnPointsToUpdate.Add((spawnPoint, zone.ItemToSpawn));
                    }
                    
                    // The new countdowns count as occupied straight away, so the next frame does
                    // not start more of them.
                    _spawnZonesOccupiedPoints[zone.ID] += occupiedSpotsRequired;
                }
            }

            Camera mainCamera = CameraSystem.CameraController.MainCamera;
            
            // Update respawning forageables.
            for (int i = _spawnPointsToUpdate.Count - 1; i >= 0; i--)
            {
                var (spawnPoint, definition) = _spawnPointsToUpdate[i];
                spawnPoint.TimeToRespawn -= GameTimeController.DeltaTime;

                if (spawnPoint.TimeToRespawn <= 0)
                {
                    // Check whether spawn point is visible (assumes that if the spawn point is visible
                    // then the dropped item will be visible as well).
                    Vector3 viewportPos = mainCamera.WorldToViewportPoint(spawnPoint.SpawnPointObject.transform.position);
                    const float VIEWPORT_MARGIN = 0.1f;
                    bool isOffViewport = viewportPos.x < -VIEWPORT_MARGIN || viewportPos.x > 1 + VIEWPORT_MARGIN ||
                                         viewportPos.y < -VIEWPORT_MARGIN || viewportPos.y > 1 + VIEWPORT_MARGIN;
                    
                    if (isOffViewport)
                    {
                        // Spawn

                        _spawnPointsToUpdate.RemoveAt(i);
                        
                        // The entry is removed before the attempt, so a failed spawn is not
                        // retried from this list.
                        var (success, droppedItem) = DroppedItemsController.TryDropItem(spawnPoint.SpawnPointObject.transform, new Item(definition),
                            minDropCheckRadius: 0.1f, autoPickup: false, dropSource: DroppedItemSource.Predefined);

                        if (success)
                        {
                            spawnPoint.SpawnedObjectID = droppedItem.ID;
                            _spawnPointsBySpawnedItem[droppedItem.ID] = spawnPoint;
                        }
                        else
                        {
                            // On failure the point stays free and the count drops, so a later
                            // Update picks a point again for this zone.
                            _spawnZonesOccupiedPoints[spawnPoint.SpawnZone.ID] -= 1;
                            Debug.LogError($"DroppedItemSpawn failed for item {(spawnPoint.SpawnPointObject.transform.parent != null ? $"{spawnPoint.SpawnPointObject.transform.parent.name}/" : "")}{spawnPoint.SpawnPointObject.gameObject.name}");
                        }
                    }
                    else
                    {
                        // While the point is visible, the timer is kept just above zero. It is
                        // checked again on a later Update, and the point stays marked as
                        // respawning in the meantime.
                        spawnPoint.TimeToRespawn = 0.01f;
                    }
                }
            }
        }
        
        /// <summary>
        /// Clears all static state so the next Init starts empty.
        /// </summary>
        public static void Deinit()
        {
            _spawnZones.Clear();
            _spawnPointStates.Clear();
            _spawnZonesOccupiedPoints.Clear();
            _spawnPointsToUpdate.Clear();
            _spawnPointsBySpawnedItem.Clear();
        }
        
        /// <summary>
        /// Points that are neither occupied nor respawning are left out of the save. On load they
        /// get fresh empty states in Init.
        /// </summary>
        private static ISaveData PerformSave()
        {
            var saveData = new DroppedItemSpawnControllerSaveData();

            foreach ((GUID key, DroppedItemSpawnPointState spawnPointState) in _spawnPointStates)
            {
                // Only save this point if it has forageable or is resapawning
                if (spawnPointState.SpawnedObjectID.IsValid || spawnPointState.IsRespawning)
                {
                    saveData.spawnPointStates.Add(spawnPointState);
                }
            }

            return saveData;
        }
    }
}
