/*
 * Starts a scene sequence once, when a chosen quest completes. Init stores the sequence id and
 * subscribes to the quest-completed event, and the handler starts the sequence and unsubscribes
 * when the completed quest's id matches.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using MIVEREX.Quests;

namespace MIVEREX.SceneSequence
{
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/Triggers/Quest Completed Sequence Trigger", fileName = "QuestCompletedSequenceTrigger", order = 1)]
    public class QuestCompletedSequenceTrigger : SequenceTrigger
    {
        /// <summary>
        /// The inspector dropdown is filled by GetAllQuestIDs, which copies every id in the quests
        /// database into a new list.
        /// </summary>
        [SerializeField, Dropdown(nameof(GetAllQuestIDs))] private string questID;
        
        public override void Init(string sequenceId)
        {
            this.sequenceId = sequenceId;
            QuestController.OnQuestCompleted.AddListener(OnQuestCompleted);
        }

        public override void Deinit()
        {
            QuestController.OnQuestCompleted.RemoveListener(OnQuestCompleted);
        }

        private void OnQuestCompleted(QuestState questState)
        {
            if (questState.QuestID == questID)
            {
                SceneSequenceController.StartSequence(sequenceId, false);
                Deinit();
            }
        }

        private List<string> GetAllQuestIDs()
        {
            return new List<string>(QuestsDatabase.GetAllQuestIDs());
        }
    }
}
