/*
 * Abstract base for sequence triggers, holding the sequence id that implementations keep from
 * Init.
 */
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    public abstract class SequenceTrigger : ScriptableObject
    {
        protected string sequenceId;
        
        public abstract void Init(string sequenceId);
        public abstract void Deinit();
    }
}
