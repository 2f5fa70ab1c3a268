/*
 * Passes collider entries from area trigger views to any subscribers. When a collider tagged
 * Player enters an area, OnAreaTriggered fires with that area's ID and a line is logged.
 */
using ALVETRO;
using UnityEngine;

namespace MIVEREX.AreaTriggers
{
    using Debug = UnityEngine.Debug;
    public static class AreaTriggerController
    {
        public static Event<AreaTriggerID> OnAreaTriggered = new Event<AreaTriggerID>(false);
        private const string TARGET_TAG = "Player";

        public static void OnTriggerEntered(AreaTriggerID id, Collider other)
        {

            // Colliders with other tags are ignored, so they raise no event and write no log.
            if (other.CompareTag(TARGET_TAG))
            {
                OnAreaTriggered.Invoke(id);
                Debug.Log("[AreaTrigger] Area trigger " + id.ID + " triggered!");
            }

        }

        public static void Deinit()
        {
            OnAreaTriggered.Clear();
        }
    }
}
