/*
 * Turns off the lights of one interior and completes in the same frame. The interior is picked in
 * the inspector from a dropdown of all interior IDs.
 */
using NaughtyAttributes;
using MIVEREX.Interior;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Lights Out State", fileName = "LightsOutState", order = 1)]
    public class LightsOutState : SequenceState
    {
        /// <summary>
        /// The NaughtyAttributes dropdown fills its choices from GetInteriorIDs, so only IDs listed
        /// by the interiors settings can be picked.
        /// </summary>
        [Dropdown(nameof(GetInteriorIDs))]
        [SerializeField]
        private string interiorID;

        public override bool IsComplete() => isComplete;

        public override IEnumerator Execute()
        {
            // The message is logged before the call and does not name the interior.
            Debug.Log($"[SEQUENCE] Lights turned off.");
            InteriorViewController.SetInteriorLightsEnabled(interiorID, false);
            isComplete = true;
            yield break;
        }

        IReadOnlyList<string> GetInteriorIDs()
        {
            return InteriorsSettingsBase.GetAllInteriorIDs();
        }
    }
}
