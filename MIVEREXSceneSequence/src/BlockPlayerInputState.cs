/*
 * A sequence step that blocks player input through the Input class; the steps after it run while
 * input stays blocked.
 */
using System.Collections;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Block Player Input State", fileName = "BlockPlayerInputState", order = 10)]
    public class BlockPlayerInputState : SequenceState
    {
        public override bool IsComplete() => isComplete;

        /// <summary>
        /// Pushes the SceneSequence input region. UnblockPlayerInputState removes the same region.
        /// </summary>
        public override IEnumerator Execute()
        {
            Input.PushRegion(Input.InputRegion.SceneSequence);
            Debug.Log("[SEQUENCE] Player input has been blocked.");
            // RunState clears this flag before each Execute, so it must be set here again on every
            // run.
            isComplete = true;
            yield break;
        }
    }
}
