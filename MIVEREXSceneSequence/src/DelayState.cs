/*
 * Holds a sequence for a set time. Execute waits delayDuration seconds and only then marks the
 * state complete, so the runner moves on only after the wait.
 */
using System.Collections;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Delay State", fileName = "DelayState", order = 1)]
    public class DelayState : SequenceState
    {
        [SerializeField]
        private float delayDuration;

        public override bool IsComplete() => isComplete;

        public override IEnumerator Execute()
        {
            // WaitForSeconds counts scaled time, so a Time.timeScale of zero stalls the sequence
            // here.
            yield return new WaitForSeconds(delayDuration);
            isComplete = true;
        }
    }
}
