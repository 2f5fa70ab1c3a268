/*
 * Holds player tuning values that are set in the inspector and serialized with the settings asset,
 * and exposes them through read-only properties. It also turns a need's value into a change rate.
 * CalculateChangeRateViaGrowthFunc asks GetSettingsForNeed for that need's settings. It then picks
 * the first configured range that contains the input, scales and shifts the input, runs the
 * range's growth function from CHANGE_RATE_FUNCTION_MAP, and scales and shifts the output.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Items;
using MIVEREX.Regions;
using UnityEngine;
using NaughtyAttributes;

namespace MIVEREX.Player
{
    using Debug = UnityEngine.Debug;
    [Serializable]
    public class PlayerSettings
    {
        [Header("===== General")]
        [SerializeField] private float movementSpeed;
        [SerializeField] private List<ItemStack> playerInitialLoadout;
        [SerializeField] private float interactionCooldown;
        [SerializeField] private float movementDeltaRecordInterval;
        [SerializeField] private int movementDeltaRecordsMaxCount;
        [SerializeField] private float inputBlockDueToPickupDuration;
        [SerializeField] private float rotationSpeed;
        [SerializeField] private float sprintRotationSpeedMultiplier;

        [Header("===== Stats")]
        [Header("Health")]
        [Min(1)] [SerializeField] private float initialHealthAmount;
        [SerializeField] private float maxHealth;
        [Range(0, 1)] [InfoBox("Minimum % value of health when the game is loaded.")]
        [SerializeField] private float minHealthPercentOnGameLoad;

        [Header("Stamina/sprinting")]
        [SerializeField] private float maxStamina;
        /// <summary>
        /// Stored as a fraction of maxStamina rather than as an absolute amount, so the threshold
        /// follows changes to maximum stamina.
        /// </summary>
        [SerializeField] [Range(0, 1)] private float lowStaminaThresholdPCT = 0.30f;
        [SerializeField] private float nonSprintingStaminaChangeRatePerSecond;
        [SerializeField] private float sprintingStaminaChangeRatePerSecond;
        [SerializeField] private float sprintAdditionalEnergyChangeRatePerSecond;
        [SerializeField] private float sprintMovementSpeedMultiplier;
        [SerializeField] private float dashDistanceInMeters;
        [SerializeField] private float dashDurationInSeconds;
        [SerializeField] private float dashStaminaCost;
        [SerializeField][PointOfInterestDataReference] private GUID deadBodyPOI;

        [Header("===== Needs")]
        [SerializeField] private PlayerNeedSettings[] needsSettings;
        
        public float MovementSpeed => movementSpeed;
        public IReadOnlyList<ItemStack> PlayerInitialLoadout => playerInitialLoadout;
        public float InitialHealthAmount => initialHealthAmount;
        public float MaxStamina => maxStamina;
        /// <summary>
        /// For example, a maxStamina of 100 with the default 0.30 fraction gives a threshold of 30.
        /// </summary>
        public float LowStaminaThreshold => maxStamina * lowStaminaThresholdPCT;
        public float MaxHealth => maxHealth;
        public float NonSprintingStaminaRegenerationRatePerSecond => nonSprintingStaminaChangeRatePerSecond;
        public float SprintingStaminaRegenerationRatePerSecond => sprintingStaminaChangeRatePerSecond;
        public float SprintAdditionalEnergyChangeRatePerSecond => sprintAdditionalEnergyChangeRatePerSecond;
        public float SprintMovementSpeedMultiplier => sprintMovementSpeedMultiplier;
        public float InteractionCooldown => interactionCooldown;
        public float MovementDeltaRecordInterval => movementDeltaRecordInterval;
        public int MovementDeltaRecordsMaxCount => movementDeltaRecordsMaxCount;
        public float InputBlockDueToPickupDuration => inputBlockDueToPickupDuration;

        public float DashDistanceInMeters => dashDistanceInMeters;
        public float DashDurationInSeconds => dashDurationInSeconds;
        public float DashStaminaCost => dashStaminaCost;

        /// <summary>
        /// Maps each growth function type to its curve. EXP squares its input rather than raising e
        /// to it. The log curves return negative infinity at 0, and SQRT returns NaN for negative
        /// input, so range settings should keep the transformed input inside each curve's domain.
        /// </summary>
        private readonly Dictionary<ChangeRateFunction, Func<float, float>> CHANGE_RATE_FUNCTION_MAP = new Dictionary<ChangeRateFunction, Func<float, float>>
        {
            {ChangeRateFunction.LOG2, x => Mathf.Log(x, 2)},
            {ChangeRateFunction.LOG10, x => Mathf.Log10(x)},
            {ChangeRateFunction.LINEAR, x => x},
            {ChangeRateFunction.SQRT, x => Mathf.Sqrt(x)},
            {ChangeRateFunction.EXP, x => x * x},
        };

        public float RotationSpeed => rotationSpeed;
        public float SprintRotationSpeedMultiplier => sprintRotationSpeedMultiplier;
        public float MinHealthPercentOnGameLoad => minHealthPercentOnGameLoad;
        public GUID DeadBodyPOI => deadBodyPOI;
        
        /// <summary>
        /// Ranges are checked in array order, so where ranges overlap, the earlier one wins.
        /// Example: a LINEAR range [0,50] with input multiplier 2, input bias 0, output multiplier
        /// 0.1 and output bias -1 turns x=10 into 20, then into 20*0.1-1 = 1.
        /// </summary>
        public float CalculateChangeRateViaGrowthFunc(PlayerNeed playerNeed, float x)
        {
            // If no settings match the need, this is null, and the range check below throws when
            // it reads from it.
            PlayerNeedSettings needSettings = GetSettingsForNeed(playerNeed);
            // A need with no ranges configured has a change rate of zero instead of an error.
            if (needSettings.ChangeRateFunctionRanges == null || needSettings.ChangeRateFunctionRanges.Length == 0)
            {
                return 0;
            }

            for (int i = 0; i < needSettings.ChangeRateFunctionRanges.Length; i++)
            {
                ChangeRateFuntionRangeSettings rangeSettings = needSettings.ChangeRateFunctionRanges[i];
                // Both bounds are inclusive, so a value on a boundary shared by two ranges goes to
                // the earlier range.
                if (x >= rangeSettings.MinValue && x <= rangeSettings.MaxValue)
                {
                    ChangeRateFunction functionType = rangeSettings.ChangeRateFunction;
                    float functionInput = x * rangeSettings.FunctionInputMultiplier +
                                          rangeSettings.FunctionInputBias;
                    // A function type with no entry in the map makes this lookup throw.
                    float result = CHANGE_RATE_FUNCTION_MAP[functionType].Invoke(functionInput) *
                                   rangeSettings.FunctionOutputMultiplier + rangeSettings.FunctionOutputBias;
                    return result;
                }
            }
            
            // Reached when x falls outside every range, or is NaN, since NaN fails every
            // comparison.
            throw new InvalidOperationException($"Couldn't calculate {playerNeed} chage rate with input {x}!");
        }

        /// <summary>
        /// Linear scan that returns the first entry with a matching need type, so any later
        /// duplicates are ignored. A missing need logs an error and returns null instead of
        /// throwing.
        /// </summary>
        public PlayerNeedSettings GetSettingsForNeed(PlayerNeed needType)
        {
            foreach (PlayerNeedSettings playerNeedSettings in needsSettings)
            {
                if (playerNeedSettings.NeedType == needType)
                {
                    return playerNeedSettings;
                }
            }
            
            Debug.LogError($"Settings not found for need {needType}!");
            return null;
        }
    }
}
