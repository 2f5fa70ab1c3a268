// Stand-in for WalkManifold's WalkManifold.ManifoldCharacterController: moves its transform by the displacement (no walkable-ground solving).
using UnityEngine;

namespace WalkManifold
{
    public class ManifoldCharacterController : MonoBehaviour
    {
        public void Move(Vector3 displacement) => transform.position += displacement;

        /// <summary>No position history is kept here.</summary>
        public void ResetPositionHistory() { }

        /// <summary>No floor is tracked here.</summary>
        public void ResetCurrentFloor() { }
    }
}
