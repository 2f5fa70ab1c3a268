/*
 * Plays a voice clip for the speaking actor on each conversation line, drawing clips from a
 * shuffled per-actor bag. Init clears the bags and subscribes through
 * DialogueWrapperController.DialogueSystemEvents, so that instance must already be set. A line
 * gets no new sound while the previous managed sound is unfinished. Deinit stops any unfinished
 * sound, forgets it and clears the bags.
 */
namespace MIVEREX.DialogueSystemWrapper
{
    using System.Collections.Generic;
    using Game;
    using PixelCrushers.DialogueSystem;
    using Sound;

    public static class DialogueSoundController
    {
        /// <summary>
        /// Clips not yet played for each actor name; clips are taken from the end, and an empty bag
        /// is refilled and reshuffled on the next draw.
        /// </summary>
        private static Dictionary<string, List<AudioClipSettings>> _soundClipsByActor = new();
        private static SoundController.PlayingSoundState _lastSoundState;
        
        public static void Init()
        {
            _soundClipsByActor.Clear();
            DialogueWrapperController.DialogueSystemEvents.conversationEvents.onConversationLine.AddListener(OnConversationLine);
        }
        
        private static void OnConversationLine(Subtitle subtitle)
        {
            if (_lastSoundState is { finished: false })
            {
                return;
            }

            var clip = GetRandomClipForActor(subtitle.dialogueEntry.ActorID);
            if (clip != null)
            {
                // A repeat of the last clip can occur right after a refill; a second draw is then
                // used as is, and the first clip is not put back.
                if (clip == _lastSoundState?.clip)
                {
                    clip = GetRandomClipForActor(subtitle.dialogueEntry.ActorID);
                }
                _lastSoundState = SoundController.PlayOneTimeSound2DManaged(clip);
            }
        }
        
        private static AudioClipSettings GetRandomClipForActor(int actorID)
        {
            var actor = DialogueManager.MasterDatabase.GetActor(actorID);
            if (actor == null)
            {
                return null;
            }

            var actorName = actor.Name;
            // Example: an actor with clips A, B and C is shuffled to, say, [B, C, A] and yields A,
            // then C, then B before refilling. Only the first SoundDatabase entry with a matching
            // name is used; with no match the bag stays empty and is searched again on every call.
            if (!_soundClipsByActor.TryGetValue(actorName, out var clips) || clips.Count == 0)
            {
                if (clips == null)
                {
                    clips = new List<AudioClipSettings>();
                }
                
                foreach (var dialogueActorSounds in SoundDatabase.DialogueActorSounds)
                {
                    if (dialogueActorSounds.actorName == actorName)
                    {
                        clips.AddRange(dialogueActorSounds.clips);
                        break;
                    }
                }
                
                clips.Shuffle();
                _soundClipsByActor[actorName] = clips;
            }

            if (clips.Count > 0)
            {
                var nextClip = clips[^1];
                clips.RemoveAt(clips.Count - 1);
                return nextClip;
            }

            return null;
        }

        public static void Deinit()
        {
            if (_lastSoundState != null)
            {
                if (!_lastSoundState.finished)
                {
                    _lastSoundState.source.Stop();
                }

                _lastSoundState = null;
            }
            
            _soundClipsByActor.Clear();
        }
    }
}
