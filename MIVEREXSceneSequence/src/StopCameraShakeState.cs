/*
 * Stops camera shake by calling the camera controller's StopCameraShake, and completes in the same
 * frame.
 */
using System.Collections;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Stop Camera Shake State", fileName = "StopCameraShakeState", order = 9)]
    public class StopCameraShakeState : SequenceState
    {
        public override bool IsComplete() => isComplete;

        public override IEnumerator Execute()
        {
            Debug.Log($"[SEQUENCE] Stopping camera shake");
            CameraSystem.CameraController.StopCameraShake();
            // Completion does not depend on a shake being active.
            isComplete = true;
            yield break;
        }
    }
}
