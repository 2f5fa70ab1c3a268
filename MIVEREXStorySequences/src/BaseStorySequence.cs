/*
 * Base asset for a story sequence keyed by its serialized id; Init stores the completion callback
 * that subclasses invoke with that ID, and each subclass supplies Deinit.
 */
using UnityEngine;

namespace MIVEREX.StorySequences
{
    public abstract class BaseStorySequence : ScriptableObject
    {
        public string ID => id;

        [SerializeField] protected string id;
        
        protected System.Action<string> _onSequenceCompleted;
        
        public virtual void Init(System.Action<string> onSequenceCompleted)
        {
            _onSequenceCompleted = onSequenceCompleted;
        }
        
        public abstract void Deinit();
    }
}
