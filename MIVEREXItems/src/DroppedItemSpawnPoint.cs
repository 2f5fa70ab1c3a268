#nullable enable

using ALVETRO.Utility;
using UnityEngine;

namespace MIVEREX.Items
{
    /// <summary>
    /// Represents a spawn point for dropped items.
    /// These are the instances that will actually spawn the items.
    /// They are to be placed near forageables.
    /// </summary>
    public class DroppedItemSpawnPoint : GUIDComponent
    {
        /// <summary>
        /// World position of the point, read live from its transform.
        /// </summary>
        public Vector3 Position => transform.position;
    }
}
