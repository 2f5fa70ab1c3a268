/*
 * Serializable pair of an actor name and that actor's clip settings, listed in SoundDatabase's
 * dialogue section.
 */
using System.Collections.Generic;
using MIVEREX.Game;
using UnityEngine;

namespace MIVEREX.Sound
{
    [System.Serializable]
    public class DialogueActorSounds
    {
        public string actorName;
        public List<AudioClipSettings> clips;
    }
}
