/*
 * Opens the first CombatTutorialPopup found in the scene, inactive ones included, and completes in
 * the same frame.
 */
using MIVEREX.CombatTutorial;
using System.Collections;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Show Placeholder Popup State", fileName = "ShowPlaceholderPopupState", order = 6)]
    public class ShowPlaceholderPopupState : SequenceState
    {
        public override bool IsComplete() => isComplete;

        public override IEnumerator Execute()
        {
            // Including inactive objects means a popup whose object starts disabled can still be
            // found.
            var placeholderPopup = Object.FindFirstObjectByType<CombatTutorialPopup>(FindObjectsInactive.Include);
            if (placeholderPopup != null)
            {
                Debug.Log("[SEQUENCE] Showing Placeholder popup.");
                placeholderPopup.Open();
            }
            else
            {
                Debug.LogError("[SEQUENCE] PlaceholderPopup not found in the scene.");
            }
            // Completion is set even when the popup is missing, so the error is logged but the
            // sequence moves on.
            isComplete = true;
            yield break;
        }
    }
}
