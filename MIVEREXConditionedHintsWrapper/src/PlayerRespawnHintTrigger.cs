/*
 * Shows a delayed hint after the player is reinitialized, once they wake up again. Init subscribes
 * to reinitialization, and each reinitialization queues a wake-up listener that shows the next
 * hint.
 */
using MIVEREX.Hints;
using MIVEREX.Player;
using UnityEngine;

namespace MIVEREX.ConditionedHintsWrapper
{
    [CreateAssetMenu(
        menuName = "Modules/Hints/PlayerRespawnHintTrigger",
        fileName = "PlayerRespawnHintTrigger",
        order = 1
    )]
    public class PlayerRespawnHintTrigger : ConditionedHintTrigger
    {
        #region Public Methods

        public override void Init()
        {
            PlayerController.OnReinitialized.AddVoidListener(OnPlayerReinitialized);
            isInitialized = true;
        }

        /// <summary>
        /// Runs on every reinitialization while subscribed, so repeated respawns keep advancing
        /// through the hint keys.
        /// </summary>
        private void OnPlayerReinitialized()
        {
            PlayerController.OnPlayerWakeUp.AddOneTimeVoidListener(
                () => HintsViewController.ShowHint(GetCurrentHint(), delay: hintDelay)
            );
        }

        public override void Deinit()
        {
            // Deinit can be called on triggers that Init never ran for. The flag limits cleanup to
            // an initialized trigger and to once per Init.
            if (isInitialized)
            {
                base.Deinit();
                PlayerController.OnReinitialized.RemoveVoidListener(OnPlayerReinitialized);
                isInitialized = false;
            }
        }

        #endregion

        #region Private Fields

        private bool isInitialized;
        [SerializeField]
        private float hintDelay;

        #endregion
    }
}
