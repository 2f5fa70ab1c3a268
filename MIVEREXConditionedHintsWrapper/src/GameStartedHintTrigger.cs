/*
 * Shows a delayed hint when the player wakes up, but only when a new save is being started. The
 * class has no Deinit override, so Deinit only clears OnLastHintTriggered.
 */
using MIVEREX.Hints;
using MIVEREX.Player;
using MIVEREX.SaveLoading;
using UnityEngine;

namespace MIVEREX.ConditionedHintsWrapper
{
    [CreateAssetMenu(
        menuName = "Modules/Hints/GameStartedHintTrigger",
        fileName = "GameStartedHintTrigger",
        order = 1
    )]
    public class GameStartedHintTrigger : ConditionedHintTrigger
    {
        #region Public Methods

        public override void Init() => PlayerController.OnPlayerWakeUp.AddOneTimeVoidListener(() =>
            {
                // On a loaded save the listener still runs but shows nothing.
                if (SaveLoadingController.StartingNewSave)
                {
                    HintsViewController.ShowHint(GetCurrentHint(), delay: hintDelay);
                }
            }
        );

        #endregion

        #region Private Fields

        [SerializeField]
        private float hintDelay;

        #endregion
    }
}
