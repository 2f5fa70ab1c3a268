/*
 * Shows the endgame popup. It finds the first EndGamePopup in the scene, inactive ones included,
 * initialises and opens it, and completes in the same frame.
 */
using MIVEREX.EscapeMenu;
using System.Collections;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Show Endgame Popup State", fileName = "ShowEndgamePopupState", order = 5)]
    public class ShowEndgamePopupState : SequenceState
    {
        public override bool IsComplete() => isComplete;

        public override IEnumerator Execute()
        {
            // Including inactive objects means a popup whose object starts disabled can still be
            // found.
            var endgamePopup = Object.FindFirstObjectByType<EndGamePopup>(FindObjectsInactive.Include);
            if (endgamePopup != null)
            {
                Debug.Log("[SEQUENCE] Showing EndGame popup.");
                endgamePopup.Init();
                endgamePopup.Open();
            }
            else
            {
                Debug.LogError("[SEQUENCE] EndGamePopup not found in the scene.");
            }
            // Completion is set even when the popup is missing, so the error is logged but the
            // sequence moves on.
            isComplete = true;
            yield break;
        }
    }
}
