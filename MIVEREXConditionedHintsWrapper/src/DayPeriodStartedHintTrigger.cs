/*
 * Shows a hint when a configured day period starts while the player is inside or outside, as set
 * on the asset. The trigger unsubscribes after the first match.
 */
using MIVEREX.DayNightCycle;
using MIVEREX.Hints;
using MIVEREX.Interior;
using UnityEngine;

namespace MIVEREX.ConditionedHintsWrapper
{
    [CreateAssetMenu(
        menuName = "Modules/Hints/DayPeriodStartedHintTrigger",
        fileName = "DayPeriodStartedHintTrigger",
        order = 0
    )]
    public class DayPeriodStartedHintTrigger : ConditionedHintTrigger
    {
        #region Public Methods

        public override void Init() => DayNightCycleController.OnDayPeriodStarted.AddListener(Trigger);

        public override void Deinit()
        {
            base.Deinit();
            DayNightCycleController.OnDayPeriodStarted.RemoveListener(Trigger);
        }

        #endregion

        #region Private Fields

        [SerializeField]
        private DayPeriod dayPeriod;
        [SerializeField]
        private bool isPlayerOutside;

        #endregion

        #region Private Methods

        /// <summary>
        /// The parameter shadows the serialized dayPeriod field, so Check reaches the field through
        /// this.dayPeriod.
        /// </summary>
        private void Trigger(DayPeriod dayPeriod)
        {
            if (Check(dayPeriod))
            {
                HintsViewController.ShowHint(hintText: GetCurrentHint());
                Deinit();
            }
        }

        /// <summary>
        /// With isPlayerOutside true, IsInsideInterior must be false; with it false,
        /// IsInsideInterior must be true. The hint therefore fires in only one of the two places.
        /// </summary>
        private bool Check(DayPeriod dayPeriod) => InteriorController.IsInsideInterior == !isPlayerOutside
            && dayPeriod == this.dayPeriod;

        #endregion
    }
}
