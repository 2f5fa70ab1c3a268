/*
 * Draws one need's bar for the need chosen in correspondingPlayerNeed. Refresh sets the fill and
 * critical colour, lights a number of rate arrows that matches a signed stage, and shows an empty
 * marker at zero. SetPotentialAmount previews a change against the amounts stored by the last
 * Refresh, so it must follow Refresh within the frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Player
{
    public class PlayerNeedView : MonoBehaviour
    {
        [SerializeField] private PlayerNeed correspondingPlayerNeed;
        /// <summary>
        /// PlayerStatsViewController uses this as the dictionary key when it gathers the views.
        /// </summary>
        public PlayerNeed CorrespondingPlayerNeed => correspondingPlayerNeed;

        [SerializeField] private Image fullIndicator;
        [SerializeField] private Image criticalIndicator;
        [SerializeField] private Image potentialPositiveIndicator;
        [SerializeField] private Image potentialNegativeIndicator;
        [SerializeField] private GameObject[] negativeChangeRateIndicators;
        [SerializeField] private GameObject[] positiveChangeRateIndicators;
        [SerializeField] private Color criticalColor;
        [SerializeField] private Image emptyIndicatorImage;

        private float _currentAmount;
        private float _maxAmount;

        public void Refresh(float currentAmount, float maxAmount, int changeRateStage, float criticalThresholdPercent = 0.0f)
        {
            _currentAmount = currentAmount;
            _maxAmount = maxAmount;
            fullIndicator.fillAmount = currentAmount / maxAmount;
            potentialPositiveIndicator.fillAmount = fullIndicator.fillAmount;
            potentialNegativeIndicator.fillAmount = fullIndicator.fillAmount;

            fullIndicator.color = _currentAmount / _maxAmount > criticalThresholdPercent ? Color.white : criticalColor;

            for (int i = 0; i < negativeChangeRateIndicators.Length; ++i)
            {
                // A negative stage lights that many arrows from the start of the list; for
                // example, -2 lights indices 0 and 1. No negative arrow lights while the amount is
                // 0 or below.
                bool isActive = _currentAmount > 0.0f && changeRateStage < 0 && i < changeRateStage * -1;
                if (negativeChangeRateIndicators[i].activeSelf != isActive)
                {
                    negativeChangeRateIndicators[i].SetActive(isActive);
                }
            }

            for (int i = 0; i < positiveChangeRateIndicators.Length; ++i)
            {
                // Positive arrows ignore the amount. A stage larger than the array, such as 3 with
                // two arrows, lights all of them.
                bool isActive = changeRateStage > 0 && i < changeRateStage;
                if (positiveChangeRateIndicators[i].activeSelf != isActive)
                {
                    positiveChangeRateIndicators[i].SetActive(isActive);
                }
            }
            
            // Shown at zero and also for negative amounts.
            emptyIndicatorImage.enabled = _currentAmount <= 0.0f;
        }

        public void SetPotentialAmount(float potentialAmount)
        {
            if (System.Math.Abs(potentialAmount - _currentAmount) < float.Epsilon)
            {
                return;
            }

            // Same preview rule as the health bar: a loss lowers the main fill, and a gain extends
            // only the positive indicator.
            if (potentialAmount < _currentAmount)
            {
                fullIndicator.fillAmount = potentialAmount / _maxAmount;
                potentialPositiveIndicator.fillAmount = fullIndicator.fillAmount;
            }
            else
            {
                potentialPositiveIndicator.fillAmount = potentialAmount / _maxAmount;
            }
        }
    }
}
