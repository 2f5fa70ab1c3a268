/*
 * A serialized pair of an interior ID and a world position, looked up by InteriorSettings; its
 * editor dropdown offers the IDs from the shared settings asset.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace MIVEREX.Interior
{
    [System.Serializable]
    public class InteriorWorldSpaceEntrancePosition
    {
        [SerializeField]
        [Dropdown(nameof(GetInteriorIDs))]
        string interiorID;
        [SerializeField]
        Vector3 position;

        public string InteriorID => interiorID;
        public Vector3 Position => position;

        IReadOnlyList<string> GetInteriorIDs()
        {
            return InteriorsSettingsBase.GetAllInteriorIDs();
        }
    }
}
