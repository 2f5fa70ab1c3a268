/*
 * Starts a sound for a sequence, either looping or played once in 2D depending on a flag. The
 * audio settings come from a separate asset that other states can share.
 */
using MIVEREX.Game;
using MIVEREX.Sound;
using System.Collections;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Play Looping Sound State", fileName = "PlayLoopingSoundState", order = 1)]
    public class PlaySoundState : SequenceState
    {
        [SerializeField]
        private bool looping;

        [SerializeField]
        private SequenceAudioClipSettingsReference soundSettings;

        public override bool IsComplete() => isComplete;

        public override IEnumerator Execute()
        {
            // Looping sounds go through PlaySoundInLoop and others through PlayOneTimeSound2D.
            // Neither branch waits for the sound to finish.
            if (looping)
            {
                SoundController.PlaySoundInLoop(soundSettings.AudioClipSettings);
            }
            else
            {
                SoundController.PlayOneTimeSound2D(soundSettings.AudioClipSettings);
            }
            // Completion is set before the single yield, so the runner sees the state as done
            // after one frame.
            isComplete = true;
            yield return null;
        }
    }

    /// <summary>
    /// Wraps AudioClipSettings in its own asset, so a play state and a later StopLoopingSoundState
    /// can point at the same settings.
    /// </summary>
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/Util/SequenceAudioClipSettings", fileName = "SequenceAudioClipSettings")]
    public class SequenceAudioClipSettingsReference : ScriptableObject
    {
        [SerializeField]
        private AudioClipSettings audioClipSettings;
        public AudioClipSettings AudioClipSettings => audioClipSettings;
    }
}
