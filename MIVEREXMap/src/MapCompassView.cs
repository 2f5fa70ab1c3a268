/*
 * Turns an arrow image to a given rotation and shows or hides the whole compass object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Map
{
    public class MapCompassView : MonoBehaviour
    {
        [SerializeField] private Image arrow;

        public void Refresh(Quaternion rotation)
        {
            // Sets world rotation, not localRotation, so any parent's rotation is overridden.
            arrow.transform.rotation = rotation;
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }
    }
}
