/*
 * Shows a hint the first time the player is teleported to the entrance whose ID matches the
 * configured one, then unsubscribes.
 */
using MIVEREX.Hints;
using MIVEREX.Interior;
using UnityEngine;

namespace MIVEREX.ConditionedHintsWrapper
{
    [CreateAssetMenu(
        menuName = "Modules/Hints/UseEntranceHintTrigger",
        fileName = "UseEntranceHintTrigger",
        order = 0
    )]
    public class UseEntranceHintTrigger : ConditionedHintTrigger
    {
        #region Public Methods

        public override void Init() => InteriorController.PlayerTeleportedToEntrance.AddListener(Trigger);

        public override void Deinit()
        {
            base.Deinit();
            InteriorController.PlayerTeleportedToEntrance.RemoveListener(Trigger);
        }

        #endregion

        #region Private Fields

        [SerializeField]
        private int entranceId;

        #endregion

        #region Private Methods

        private void Trigger(EntranceState entrance)
        {
            // Teleports to other entrances leave the trigger listening. On a match, GetCurrentHint
            // runs before Deinit, so its last-hint event reaches the controller before the event
            // is cleared.
            if (Check(entrance.ID))
            {
                HintsViewController.ShowHint(GetCurrentHint());
                Deinit();
            }
        }

        private bool Check(int enteredEntranceID) => entranceId == enteredEntranceID;

        #endregion
    }
}
