/*
 * Forwards each collider entering this object's trigger to AreaTriggerController, along with the
 * ID set in the inspector.
 */
using NaughtyAttributes;
using UnityEngine;

namespace MIVEREX.AreaTriggers
{
    public class AreaTriggerView : MonoBehaviour
    {
        [SerializeField] private AreaTriggerID ID;

        public void OnTriggerEnter(Collider other)
        {
            AreaTriggerController.OnTriggerEntered(ID, other);
        }
    }
}
