/*
 * A sequence step that passes its two serialized values to the camera controller to begin a shake,
 * then reports complete so the runner can go on to the next step in the same frame.
 */
using System.Collections;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Start Camera Shake State", fileName = "StartCameraShakeState", order = 8)]
    public class StartCameraShakeState : SequenceState
    {
        /// <summary>
        /// Both values default to 1 and are passed on unchanged; this code applies no range check
        /// to either one.
        /// </summary>
        [SerializeField]
        private float intensity = 1.0f;

        [SerializeField]
        private float frequency = 1.0f;

        public override bool IsComplete() => isComplete;

        /// <summary>
        /// The state does not wait for the shake. StopCameraShakeState calls the matching stop.
        /// </summary>
        public override IEnumerator Execute()
        {
            Debug.Log($"[SEQUENCE] Starting camera shake with intensity: {intensity} and frequency: {frequency}");
            CameraSystem.CameraController.StartCameraShake(intensity, frequency);
            isComplete = true;
            yield break;
        }
    }
}
