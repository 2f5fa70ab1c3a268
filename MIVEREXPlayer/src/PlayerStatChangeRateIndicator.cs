/*
 * Lights the rate arrows for one need, tagged by _needType, using the same rule as PlayerNeedView.
 * A negative stage n lights the first n negative arrows, but only while the amount is above zero.
 * A positive stage n lights the first n positive arrows.
 */
using UnityEngine;

namespace MIVEREX.Player
{
    public class PlayerStatChangeRateIndicator : MonoBehaviour
    {
        [SerializeField] private GameObject[] negativeChangeRateIndicators;
        [SerializeField] private GameObject[] positiveChangeRateIndicators;
        [SerializeField] private PlayerNeed _needType;
        public PlayerNeed NeedType => _needType;

        public void UpdateChangeRateIndicators(float currentAmount, int changeRateStage)
        {
            for (int i = 0; i < negativeChangeRateIndicators.Length; ++i)
            {
                bool isActive = currentAmount > 0.0f && changeRateStage < 0 && i < (-changeRateStage);
                // Checks activeSelf first so SetActive is called only when the state actually
                // changes.
                if (negativeChangeRateIndicators[i].activeSelf != isActive)
                {
                    negativeChangeRateIndicators[i].SetActive(isActive);
                }
            }

            for (int i = 0; i < positiveChangeRateIndicators.Length; ++i)
            {
                bool isActive = changeRateStage > 0 && i < changeRateStage;
                if (positiveChangeRateIndicators[i].activeSelf != isActive)
                {
                    positiveChangeRateIndicators[i].SetActive(isActive);
                }
            }
        }
    }
}
