/*
 * Deactivates its GameObject once a configured quest is completed, checking after each
 * quest-completed event while enabled and once a frame after Start.
 */
using System.Collections;
using MIVEREX.Quests;
using UnityEngine;

namespace MIVEREX.SceneSequence.GameEndings
{
    public class DisableIfQuestFinished : MonoBehaviour
    {
        [SerializeField] private string questID;
        
        private void OnEnable()
        {
            QuestController.OnQuestCompleted.AddVoidListener(UpdateState);
        }
        
        private void OnDisable()
        {
            QuestController.OnQuestCompleted.RemoveVoidListener(UpdateState);
        }

        private IEnumerator Start()
        {
            // The first check runs one frame after Start rather than during it.
            yield return null;
            UpdateState();
        }

        private void UpdateState()
        {
            if (QuestController.IsQuestCompleted(questID))
            {
                gameObject.SetActive(false);
            }
        }
    }
}
