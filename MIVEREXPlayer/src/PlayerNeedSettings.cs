/*
 * Serializable inspector settings for player needs, exposed through read-only properties.
 * PlayerNeedSettings holds one need's starting and maximum amounts, its default per-second change,
 * and the health change and extra need changes per second for when it is depleted. It also holds
 * value ranges, each with its own change-rate function. AdditionalNeedChangeRate and
 * ChangeRateFuntionRangeSettings are the element types of its two arrays.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

namespace MIVEREX.Player
{
    [Serializable]
    public class AdditionalNeedChangeRate
    {
        /// <summary>
        /// Pairs a need with a per-second amount; PlayerNeedSettings lists these for when its own
        /// need is depleted.
        /// </summary>
        [SerializeField] private PlayerNeed targetNeed;
        [SerializeField] private float amountPerSecond;
        
        public PlayerNeed TargetNeed => targetNeed;
        public float AmountPerSecond => amountPerSecond;
    }
    
    [Serializable]
    public class PlayerNeedSettings
    {
        [SerializeField] private PlayerNeed needType;
        [SerializeField] private float initialAmount;
        [SerializeField] private float maxAmount;
        
        /// <summary>
        /// Range limits the value to 0–1 in the inspector, so a minimum of 25% is entered as 0.25.
        /// </summary>
        [Range(0f, 1f)]
        [InfoBox("Minimum % value of the need when the game is loaded.")]
        [SerializeField] private float minPercentOnGameLoad;
        
        [SerializeField] private float defaultChangeRatePerSecond;
        [SerializeField] private float healthChangeRatePerSecondIfDepleted;
        [SerializeField] private ChangeRateFuntionRangeSettings[] changeRateFunctionRanges;
        [SerializeField] private AdditionalNeedChangeRate[] additionalChangeRatesWhenDepleted;

        public PlayerNeed NeedType => needType;
        public float InitialAmount => initialAmount;
        public float DefaultChangeRatePerSecond => defaultChangeRatePerSecond;
        public float HealthChangeRatePerSecondIfDepleted => healthChangeRatePerSecondIfDepleted;
        public float MaxAmount => maxAmount;
        public ChangeRateFuntionRangeSettings[] ChangeRateFunctionRanges => changeRateFunctionRanges;
        public AdditionalNeedChangeRate[] AdditionalChangeRatesWhenDepleted => additionalChangeRatesWhenDepleted;
        public float MinPercentOnGameLoad => minPercentOnGameLoad;
    }

    [Serializable]
    public class ChangeRateFuntionRangeSettings
    {
        /// <summary>
        /// The slider keeps both ends within -1000 to 1000; x is read as MinValue and y as
        /// MaxValue.
        /// </summary>
        [MinMaxSlider(-1000f, 1000f)]
        [SerializeField] private Vector2 valueRange;
        [SerializeField] private ChangeRateFunction changeRateFunction;
        /// <summary>
        /// Two multiplier/bias pairs, one for the function's input and one for its output; these
        /// classes only store and expose them.
        /// </summary>
        [SerializeField] private float functionInputMultiplier;
        [SerializeField] private float functionInputBias;
        [SerializeField] private float functionOutputMultiplier;
        [SerializeField] private float functionOutputBias;
        
        public float MinValue => valueRange.x;
        public float MaxValue => valueRange.y;
        public ChangeRateFunction ChangeRateFunction => changeRateFunction;
        public float FunctionInputMultiplier => functionInputMultiplier;
        public float FunctionInputBias => functionInputBias;
        public float FunctionOutputMultiplier => functionOutputMultiplier;
        public float FunctionOutputBias => functionOutputBias;
    }
}
