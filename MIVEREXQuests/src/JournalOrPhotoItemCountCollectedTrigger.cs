/*
 * Fires a quest trigger once notes and photos together reach `count`, using the same
 * subscribe-on-init, unsubscribe-on-deinit pattern guarded by _initialized. Journal additions and
 * new objectives both lead to one combined-total check.
 */
using MIVEREX.Journal;
using UnityEngine;

namespace MIVEREX.Quests
{
    [CreateAssetMenu(
        menuName = "ScriptableObjects/JournalOrPhotoItemCountCollectedTrigger",
        fileName = nameof(JournalOrPhotoItemCountCollectedTrigger),
        order = 1)]
    public class JournalOrPhotoItemCountCollectedTrigger : QuestTrigger
    {
        [SerializeField] private int count = 1;
        private bool _initialized;

        protected override void OnInit()
        {
            if (_initialized) return;

            JournalController.JournalItemAdded.AddListener(Execute);
            QuestController.OnNewObjectivesCreated.AddVoidListener(OnNewQuestObjectivesCreated);
            _initialized = true;
        }

        /// <summary>
        /// The added item's type and ID are ignored, so any journal addition causes a recheck.
        /// </summary>
        private void Execute(JournalItemType addedJournalItemType, string addedJournalItemID)
        {
            TriggerIfComplete();
        }

        private void TriggerIfComplete()
        {
            // Example: count 3 with one note and two photos gives 3 >= 3, so it fires. Every later
            // event fires again while the total stays at or above count.
            if (JournalController.NotesIds.Count + JournalController.PhotosIds.Count >= count)
            {
                OnTriggered?.Invoke(1);
            }
        }

        protected override void OnDeinit()
        {
            _initialized = false;
            JournalController.JournalItemAdded.RemoveListener(Execute);
            QuestController.OnNewObjectivesCreated.RemoveVoidListener(OnNewQuestObjectivesCreated);
        }

        private void OnNewQuestObjectivesCreated()
        {
            TriggerIfComplete();
        }
    }
}
