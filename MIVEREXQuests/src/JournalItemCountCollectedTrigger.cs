/*
 * Fires a quest trigger once the journal holds at least `count` items of one chosen type. OnInit
 * subscribes to journal-item-added and new-objectives events, and both paths funnel into
 * TriggerIfComplete, which reads the current totals from JournalController. The _initialized flag
 * stops repeated OnInit calls from adding duplicate listeners; OnDeinit clears it and unsubscribes
 * both handlers.
 */
using MIVEREX.Journal;
using UnityEngine;

namespace MIVEREX.Quests
{
    [CreateAssetMenu(
        menuName = "ScriptableObjects/JournalItemCountCollectedQuestTrigger",
        fileName = "JournalItemCountCollectedQuestTrigger",
        order = 1)]
    public class JournalItemCountCollectedTrigger : QuestTrigger
    {
        [SerializeField] private JournalItemType journalItemType;
        [SerializeField] private int count = 1;
        private bool _initialized;

        protected override void OnInit()
        {
            if (_initialized) return;

            JournalController.JournalItemAdded.AddListener(Execute);
            QuestController.OnNewObjectivesCreated.AddVoidListener(OnNewQuestObjectivesCreated);
            _initialized = true;
        }

        private void Execute(JournalItemType addedJournalItemType, string addedJournalItemID)
        {
            if (addedJournalItemType != journalItemType) return;

            TriggerIfComplete();
        }

        private void TriggerIfComplete()
        {
            // Only Notebook and Photo are matched, so any other configured type never fires.
            // Example: count 3 with three note IDs already present fires on Notebook.
            switch (journalItemType)
            {
                case JournalItemType.Notebook when JournalController.NotesIds.Count >= count:
                case JournalItemType.Photo when JournalController.PhotosIds.Count >= count:
                    OnTriggered?.Invoke(1);
                    break;
            }
        }

        protected override void OnDeinit()
        {
            _initialized = false;
            JournalController.JournalItemAdded.RemoveListener(Execute);
            QuestController.OnNewObjectivesCreated.RemoveVoidListener(OnNewQuestObjectivesCreated);
        }

        /// <summary>
        /// Rechecks when objectives appear, so items collected earlier can satisfy a newly created
        /// objective.
        /// </summary>
        private void OnNewQuestObjectivesCreated()
        {
            TriggerIfComplete();
        }
    }
}
