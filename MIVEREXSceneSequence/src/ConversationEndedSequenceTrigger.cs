/*
 * Starts a scene sequence once, when a chosen conversation ends. Init stores the sequence id and
 * subscribes to the dialogue wrapper's conversation-ended event, and the handler compares each
 * ended title with the configured conversation's title.
 */
using MIVEREX.DialogueSystemWrapper;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/Triggers/Conversation Ended Sequence Trigger", fileName = "ConversationEndedSequenceTrigger", order = 0)]
    public class ConversationEndedSequenceTrigger : SequenceTrigger
    {
        [SerializeField] private ConversationData conversation;
        
        public override void Init(string sequenceId)
        {
            this.sequenceId = sequenceId;
            DialogueWrapperController.OnConversationEnded.AddListener(OnConversationEnded);
        }

        public override void Deinit()
        {
            DialogueWrapperController.OnConversationEnded.RemoveListener(OnConversationEnded);
        }

        private void OnConversationEnded(string conversationTitle)
        {
            if (conversationTitle == conversation.conversationTitle)
            {
                SceneSequenceController.StartSequence(sequenceId, false);
                // Unsubscribing right after starting means the trigger fires only once per Init.
                Deinit();
            }
        }
    }
}
