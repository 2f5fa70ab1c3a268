/*
 * Stops the sound named by a shared settings asset, and finishes only when SoundController reports
 * back through the callback passed to StopSound.
 */
using MIVEREX.Sound;
using System.Collections;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Stop Looping Sound State", fileName = "StopLoopingSoundState", order = 2)]
    public class StopLoopingSoundState : SequenceState
    {
        [SerializeField]
        private SequenceAudioClipSettingsReference soundSettings;

        public override bool IsComplete() => isComplete;

        public override IEnumerator Execute()
        {
            // Until the callback sets isComplete, RunState keeps polling every frame, so a
            // callback that never fires holds the sequence here.
            yield return SoundController.StopSound(soundSettings.AudioClipSettings, true, () =>
            {
                isComplete = true;
            });
        }
    }
}
