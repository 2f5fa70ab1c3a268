/*
 * A sequence step that force-starts the conversation held in its serialized data through the
 * dialogue wrapper and logs that conversation's title.
 */
using MIVEREX.DialogueSystemWrapper;
using System.Collections;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Start Conversation State", fileName = "StartConversationState", order = 3)]
    public class StartConversationState : SequenceState
    {
        [SerializeField]
        private ConversationData conversationData;

        public override bool IsComplete() => isComplete;

        /// <summary>
        /// Completes right after the forced start, so the next state does not wait for the
        /// conversation to end.
        /// </summary>
        public override IEnumerator Execute()
        {
            // A missing asset is logged and the step still completes; without setting isComplete
            // here, the runner would poll IsComplete every frame and the sequence would never move
            // on.
            if (conversationData == null)
            {
                Debug.LogError("[SEQUENCE] ConversationData is null. Cannot start conversation.");
                isComplete = true;
                yield break;
            }
            DialogueWrapperController.ForceStartConversation(conversationData);
            Debug.Log($"[SEQUENCE] Starting conversation: {conversationData.conversationTitle}");
            isComplete = true;
            yield break;
        }
    }
}
