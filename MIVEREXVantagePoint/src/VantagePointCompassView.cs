/*
 * Rotates a UI arrow to the given Euler angles, setting its world rotation rather than its local
 * rotation.
 */
using UnityEngine;
using MIVEREX;

namespace MIVEREX.VantagePoint
{
    public class VantagePointCompassView : MonoBehaviour
    {
        [SerializeField] private RectTransform arrow = null;

        public void UpdateArrow(Vector3 eulerRotation)
        {
            this.arrow.rotation = Quaternion.Euler(eulerRotation);
        }
    }
}
