/*
 * Marks a spot where building is forbidden within range, distance inclusive.
 */
using UnityEngine;

namespace MIVEREX.Building
{
    public class BuildingBlockerEffect : MonoBehaviour
    {
        public float range = 5.0f;

        public bool IsInRange(Vector3 position)
        {
            return Vector3.Distance(transform.position, position) <= range;
        }
    }
}
