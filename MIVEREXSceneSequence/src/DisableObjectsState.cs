/*
 * Hides the scene objects bound to this state. It scans the scene for SequenceDisableViewObjects
 * components and deactivates the game object of each one whose selected state name equals this
 * state's Id.
 */
using System.Collections;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Disable Objects State", fileName = "DisableObjectsState", order = 8)]
    public class DisableObjectsState : SequenceState
    {
        public override bool IsComplete() => isComplete;

        public override IEnumerator Execute()
        {
            // Without the include-inactive argument, only active objects are returned, and objects
            // that are already hidden are not visited.
            var allDisableObjects = Object.FindObjectsOfType<SequenceDisableViewObjects>();
            foreach (var disableObject in allDisableObjects)
            {
                // Id is the string that SequenceState.Init builds from sequence id, index and
                // name, such as "Cave_3_UnnamedState", so the component's value must match it
                // exactly.
                if (disableObject.SelectedStateName == Id && disableObject.gameObject != null)
                {
                    disableObject.gameObject.SetActive(false);
                    Debug.Log($"[SEQUENCE] Disabled object with ID {Id}: {disableObject.name}");
                }
            }
            isComplete = true;
            yield break;
        }
    }
}
