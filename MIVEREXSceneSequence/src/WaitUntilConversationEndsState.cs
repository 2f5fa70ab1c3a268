/*
 * Sequence state that finishes when a configured conversation ends. Execute subscribes to the
 * dialogue wrapper's conversation-ended event, checks its completion flag every frame, and
 * unsubscribes once the handler has set the flag for a matching title.
 */
using System.Collections;
using MIVEREX.DialogueSystemWrapper;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Wait Until Conversation Ends State", fileName = "WaitUntilConversationEndsState", order = 4)]
    public class WaitUntilConversationEndsState : SequenceState
    {
        [SerializeField] private ConversationData conversationData;

        public override bool IsComplete()
        {
            return isComplete;
        }

        public override IEnumerator Execute()
        {
            // With no conversation assigned, the state logs an error and completes at once without
            // subscribing.
            if (conversationData == null)
            {
                Debug.LogError("[SEQUENCE] ConversationData is null. Cannot wait for conversation to end.");
                isComplete = true;
                yield break;
            }

            Debug.Log($"[SEQUENCE] Waiting for conversation: {conversationData.conversationTitle} to end.");
            DialogueWrapperController.OnConversationEnded.AddListener(OnConversationEnded);
            // When other conversations end, isComplete stays false and the loop keeps yielding one
            // frame at a time.
            while (!isComplete)
            {
                yield return null;
            }
            DialogueWrapperController.OnConversationEnded.RemoveListener(OnConversationEnded);
        }

        private void OnConversationEnded(string conversationTitle)
        {
            if (conversationTitle == conversationData.conversationTitle)
            {
                Debug.Log($"[SEQUENCE] Conversation {conversationTitle} has ended.");
                isComplete = true;
            }
        }
    }
}
