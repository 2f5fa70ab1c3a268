/*
 * Serialized interior configuration: the list of interior IDs, one interaction range shared by
 * every entrance, and a world-space entrance position for each interior.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Interior
{
    [System.Serializable]
    public class InteriorSettings
    {
        [SerializeField]
        string[] interiorIDs;
        [SerializeField] float entranceInteractionRange;
        [SerializeField] InteriorWorldSpaceEntrancePosition[] interiorWorldSpaceEntrancePositions;

        public float EntranceInteractionRange => entranceInteractionRange;

        public IReadOnlyList<string> InteriorIDs => interiorIDs;

        /// <summary>
        /// A linear search that returns the first matching entry's position, or null when no entry
        /// has that ID.
        /// </summary>
        public Vector3? GetWorldSpaceEntrancePositionForInterior(string interiorID)
        {
            foreach (InteriorWorldSpaceEntrancePosition entrance in interiorWorldSpaceEntrancePositions)
            {
                if (entrance.InteriorID == interiorID)
                {
                    return entrance.Position;
                }
            }

            return null;
        }
    }
}
