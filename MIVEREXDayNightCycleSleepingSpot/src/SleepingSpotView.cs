/*
 * Shows or hides a sleeping spot's active visual, switches its colliders to match, and reports
 * whether the spot should start activated.
 */
using UnityEngine;

namespace MIVEREX.DayNightCycle.SleepingSpots {
    public class SleepingSpotView: MonoBehaviour{
        [SerializeField] private GameObject inactiveGameobject;
        [SerializeField] private GameObject activeGameobject;
        
        [SerializeField] private bool isInitiallyActive = true;
        
        public bool IsInitiallyActive => isInitiallyActive;

        public void SetActive(bool active) {
            if (activeGameobject != null)
                activeGameobject.SetActive(active);

            // Without an argument this skips colliders on inactive objects, including the spot's
            // own object.
            var componentsInChildren = gameObject.GetComponentsInChildren<Collider>();
            foreach (var componentsInChild in componentsInChildren) componentsInChild.enabled = active;

        }
    }
}
