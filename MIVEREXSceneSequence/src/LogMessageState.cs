/*
 * Writes the designer-set message to the Unity console with a "[SEQUENCE]" prefix and completes at
 * once.
 */
using System.Collections;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Log Message State", fileName = "LogMessageState", order = 0)]
    public class LogMessageState : SequenceState
    {
        [SerializeField]
        private string message;

        public override bool IsComplete() => isComplete;

        public override IEnumerator Execute()
        {
            // An empty message still logs the bare prefix.
            Debug.Log($"[SEQUENCE] {message}");
            isComplete = true;
            yield break;
        }
    }
}
