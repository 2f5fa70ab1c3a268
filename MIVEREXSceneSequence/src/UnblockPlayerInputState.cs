/*
 * A sequence step that gives input back to the player by removing the sequence input region from
 * the Input class.
 */
using System.Collections;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Unblock Player Input State", fileName = "UnblockPlayerInputState", order = 11)]
    public class UnblockPlayerInputState : SequenceState
    {
        public override bool IsComplete() => isComplete;

        /// <summary>
        /// Removes the SceneSequence region pushed by BlockPlayerInputState and completes at once.
        /// </summary>
        public override IEnumerator Execute()
        {
            Input.RemoveRegion(Input.InputRegion.SceneSequence);
            Debug.Log("[SEQUENCE] Player input has been unblocked.");
            // Set before the coroutine ends so that RunState, which reset the flag before Execute,
            // sees the step finished on its first poll.
            isComplete = true;
            yield break;
        }
    }
}
