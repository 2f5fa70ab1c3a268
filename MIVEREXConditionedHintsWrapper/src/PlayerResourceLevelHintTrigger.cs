/*
 * Shows a hint whenever one player need falls to or below a threshold fraction, and rearms after
 * the need rises back above it. It stays subscribed after showing, so each new drop advances to
 * the next hint key.
 */
using MIVEREX.Hints;
using MIVEREX.Player;
using UnityEngine;

namespace MIVEREX.ConditionedHintsWrapper
{
    [CreateAssetMenu(
        menuName = "Modules/Hints/PlayerResourceLevelHintTrigger",
        fileName = "PlayerResourceLevelHintTrigger",
        order = 0
    )]
    public class PlayerResourceLevelHintTrigger : ConditionedHintTrigger
    {
        #region Public Methods

        public override void Init()
        {
            PlayerController.PlayerNeedStateChanged.AddListener(Trigger);
            isActive = true;
        }

        #endregion

        #region Private Fields

        [SerializeField]
        private float resourcePercentageLevel = 0.2f;
        [SerializeField]
        private PlayerNeed needType;

        /// <summary>
        /// Latch that stops repeats while the need stays low. Init resets it because it is not
        /// serialized.
        /// </summary>
        private bool isActive = true;

        #endregion

        #region Private Methods

        /// <summary>
        /// With a threshold of 0.2: 0.25 does nothing, 0.15 shows a hint and clears the latch, 0.1
        /// does nothing, 0.3 rearms, and 0.18 shows the next hint. Changes to other needs are
        /// ignored.
        /// </summary>
        private void Trigger(PlayerNeed need, float level)
        {
            if (Check(need, level)
                && isActive
            )
            {
                HintsViewController.ShowHint(GetCurrentHint());
                isActive = false;
            }
            else if (needType == need
                && level > resourcePercentageLevel
                && !isActive
            )
            {
                isActive = true;
            }
        }

        private bool Check(PlayerNeed need, float level) => needType == need
            && level <= resourcePercentageLevel;

        public override void Deinit()
        {
            base.Deinit();
            PlayerController.PlayerNeedStateChanged.RemoveListener(Trigger);
        }

        #endregion
    }
}
