/*
 * Shows the scene objects bound to this state. It finds every SequenceEnableViewObjects component,
 * inactive ones included, activates each one whose selected state ID equals this state's Id, and
 * then completes.
 */
using System.Collections;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Spawn Objects State", fileName = "SpawnObjectsState", order = 9)]
    public class SpawnObjectsState : SequenceState
    {
        public override bool IsComplete() => isComplete;

        public override IEnumerator Execute()
        {
            // Passing true includes inactive objects; without it, disabled targets would not be
            // found.
            var objects = Object.FindObjectsOfType<SequenceEnableViewObjects>(true);
            foreach (var enableObject in objects)
            {
                // Id is the "sequence_index_name" string built by SequenceState.Init, so the
                // component's value must match it exactly.
                if (enableObject.SelectedStateID == Id && enableObject.gameObject != null)
                {
                    enableObject.gameObject.SetActive(true);
                    Debug.Log($"[SEQUENCE] Enabled object with ID {Id}: {enableObject.name}");
                }
            }
            isComplete = true;
            yield break;
        }
    }
}
