/*
 * Tracks the player's energy, a pool whose maximum grows and shrinks as points are added or
 * removed and which drains over game time, plus a separate running-stamina fraction. Init must run
 * first: it sets the settings and maximum that almost every other member reads, and before it
 * EnergyPercentage divides 0 by 0. Each energy change ends in NotifyEnergyStateChanged, which
 * publishes a Food resource state holding the percentage from before and after the change. Stamina
 * changes publish on StaminaStateChanged, and a coroutine started by StartRegainingStamina refills
 * stamina frame by frame until it is full. Deinit clears both events' subscribers and resets
 * stamina to full.
 */
using ALVETRO;
using MIVEREX.Hints;
using MIVEREX.Health;
using MIVEREX.Time;
using UnityEngine;

namespace MIVEREX.Energy
{
    public static class EnergyController
    {
        /// <summary>
        /// Payload of StaminaStateChanged; PercentageStamina holds the running-stamina fraction
        /// right after the change.
        /// </summary>
        public struct CurrentPlayerStaminaState
        {
            public float PercentageStamina { get; set; }
        }

        private static float currentEnergy = 0;
        private static float maxEnergy = 0;
        private static float currentFallRate = 0;
        private static Coroutine regainStaminaCoroutine;

        /// <summary>
        /// Fraction of running stamina, starting full at 1; DrainRunningStamina floors it at 0 and
        /// RegainRunningStamina caps it at 1.
        /// </summary>
        private static float currentRunningStamina = 1.0f;
        /// <summary>
        /// Percentage from the last notification, sent as PreviousValuePercentage so listeners can
        /// compare it with the new value.
        /// </summary>
        private static float previousEnergyPercentage;

        /// <summary>
        /// A ratio, not a percent: 30 of 60 points gives 0.5.
        /// </summary>
        public static float EnergyPercentage => (currentEnergy / maxEnergy);
        public static float PreviousEnergyPercentage => previousEnergyPercentage;
        /// <summary>
        /// Reports 0 once energy is empty, even with a fall rate set, because Update stops draining
        /// at 0.
        /// </summary>
        public static float CurrentFallRate => EnergyPercentage <= 0 ? 0 : currentFallRate;
        /// <summary>
        /// Non-zero only at empty energy, so the health effect starts exactly when energy runs out.
        /// </summary>
        public static float HealthFallRateEffectValue => EnergyPercentage <= 0 ? currentSettings.HealthFallRate : 0;
        public static float CurrentEnergy => currentEnergy;
        /// <summary>
        /// Reads as 0 whenever energy is empty, whatever stamina is stored.
        /// </summary>
        public static float CurrentStamina => AnyEnergyLeft() ? currentRunningStamina : 0;

        public static Event<CurrentPlayerResourceState> EnergyStateChanged = new(false);

        public static Event<CurrentPlayerStaminaState> StaminaStateChanged = new(false);
        private static EnergyBaseSettings.EnergySettings currentSettings;

        public static void Init(EnergyBaseSettings.EnergySettings settings)
        {
            currentSettings = settings;
            // Max and current both start at the initial count, so energy begins full at ratio 1.
            maxEnergy = currentSettings.InitialEnergyPointsCount;
            currentEnergy = currentSettings.InitialEnergyPointsCount;

            // Seeds the previous value so the first notification reports full energy as the prior
            // state.
            previousEnergyPercentage = EnergyPercentage;
            currentFallRate = currentSettings.DefaultFallRate;
        }

        public static void Deinit()
        {
            EnergyStateChanged.Clear();
            StaminaStateChanged.Clear();

            currentRunningStamina = 1.0f;
            StopRegainingStamina();
        }

        #region Stamina
        public static void StopRegainingStamina()
        {
            if (regainStaminaCoroutine != null)
            {
                CoroutineUtility.StopRoutine(regainStaminaCoroutine);
            }
        }

        public static void StartRegainingStamina()
        {
            // Stopping the earlier routine first keeps a single regain loop running, so stamina
            // never refills at double speed.
            if (regainStaminaCoroutine != null)
            {
                CoroutineUtility.StopRoutine(regainStaminaCoroutine);
            }
            regainStaminaCoroutine = CoroutineUtility.StartRoutine(RegainStaminaCoroutine());
        }


        /// <summary>
        /// Each frame adds DeltaTime times SprintStaminaRegainSpeed until stamina reaches 1, then
        /// ends itself; speed 0.5 with DeltaTime 0.02 adds 0.01 per frame. The step goes through
        /// RegainRunningStamina, which throws if it exceeds 1.
        /// </summary>
        static System.Collections.IEnumerator RegainStaminaCoroutine()
        {
            while (true)
            {
                if (currentRunningStamina < 1.0f)
                {
                    RegainRunningStamina(GameTimeController.DeltaTime * currentSettings.SprintSettings.SprintStaminaRegainSpeed);
                }
                else yield break;
                // Yielding null resumes the loop on the next frame.
                yield return null;
            }
        }
        #endregion

        #region EnergyManipulation
        /// <summary>
        /// Raises the maximum and the current value by the same amount, so the missing share stays
        /// fixed: 40 of 60 plus 20 gives 60 of 80. The clamp only matters for a negative amount.
        /// </summary>
        public static void AddEnergyPoint(float amount)
        {
            maxEnergy += amount;
            currentEnergy += amount;
            currentEnergy = Mathf.Clamp(currentEnergy, 0, float.MaxValue);

            NotifyEnergyStateChanged();
        }

        public static void RemoveEnergyPoint(float amount)
        {
            // Runs only while a maximum exists and lowers max and current by the same amount;
            // neither value is clamped here.
            if (maxEnergy > 0)
            {
                maxEnergy -= amount;
                currentEnergy -= amount;

                NotifyEnergyStateChanged();
            }
        }

        public static void DepleteEnergyPoints(float amount)
        {
            // Removes at most what is left: 10 points with amount 25 end at 0, not -15. Unlike
            // RemoveEnergyPoint, the maximum is untouched.
            float valueToRemove = Mathf.Min(currentEnergy, amount);
            currentEnergy = Mathf.Clamp(currentEnergy - valueToRemove, 0, maxEnergy);

            NotifyEnergyStateChanged();
        }

        public static void DepleteStamina()
        {
            // The deplete speed is a fraction of full stamina per unit of game time and must lie
            // between 0 and 1; it is checked on every call before subtracting.
            if(currentSettings.SprintSettings.SprintStaminaDepleteSpeed < 0 ||
               currentSettings.SprintSettings.SprintStaminaDepleteSpeed > 1)
            {
                throw new System.ArgumentOutOfRangeException("SprintStaminaDepleteSpeed", "Percentage must be between 0 and 1.");
            }
            // Unlike DrainRunningStamina, this subtraction has no floor at 0.
            currentRunningStamina -= (currentSettings.SprintSettings.SprintStaminaDepleteSpeed * GameTimeController.DeltaTime);
            StaminaStateChanged.Invoke(new CurrentPlayerStaminaState() { PercentageStamina = currentRunningStamina });
        }

        public static bool AnyEnergyLeft()
        {
            return currentEnergy > 0;
        }

        /// <summary>
        /// Called with any extra fall rate on top of the current one: rate 2 plus 1 with DeltaTime
        /// 0.1 removes 0.3. At 0 energy nothing changes and no notification is sent.
        /// </summary>
        public static void Update(float additionalFallRate)
        {
            if (currentEnergy > 0)
            {
                currentEnergy -= ((currentFallRate + additionalFallRate) * GameTimeController.DeltaTime);
                currentEnergy = Mathf.Clamp(currentEnergy, 0, float.MaxValue);

                NotifyEnergyStateChanged();
            }
        }

        public static void RegainEnergyPoints(float amount)
        {
            // Recovers no more than the gap to the maximum: 50 of 60 with amount 25 ends at 60.
            float pointsToRecover = Mathf.Min(maxEnergy - currentEnergy, amount);
            currentEnergy = Mathf.Min(maxEnergy, currentEnergy + pointsToRecover);

            NotifyEnergyStateChanged();
        }
        #endregion


        #region Fall Rate
        /// <summary>
        /// Replaces the fall rate rather than adding to it, until ResetFallRate restores the
        /// default from the settings.
        /// </summary>
        public static void OverrideFallRate(float value)
        {
            currentFallRate = value;
        }

        public static void ResetFallRate()
        {
            currentFallRate = currentSettings.DefaultFallRate;
        }
        #endregion

        #region Stamina
        /// <summary>
        /// Takes a share of the stamina that remains, not of the full bar: 0.8 drained by 0.5
        /// leaves 0.4.
        /// </summary>
        public static void DrainRunningStamina(float percentage)
        {
            if (percentage < 0 || percentage > 1)
            {
                throw new System.ArgumentOutOfRangeException("percentage", "Percentage must be between 0 and 1.");
            }

            float staminaUsage = currentRunningStamina * percentage;
            currentRunningStamina = Mathf.Max(0, currentRunningStamina - staminaUsage);
            StaminaStateChanged.Invoke(new CurrentPlayerStaminaState() { PercentageStamina = currentRunningStamina });
        }
        /// <summary>
        /// Adds an absolute fraction of the full bar, capped at 1: 0.8 plus 0.3 gives 1.
        /// </summary>
        public static void RegainRunningStamina(float percentage)
        {
            if (percentage < 0 || percentage > 1)
            {
                throw new System.ArgumentOutOfRangeException("percentage", "Percentage must be between 0 and 1.");
            }
            currentRunningStamina = Mathf.Min(1, currentRunningStamina + percentage);
            StaminaStateChanged.Invoke(new CurrentPlayerStaminaState() { PercentageStamina = currentRunningStamina });

        }
        #endregion

        private static void NotifyEnergyStateChanged()
        {
            // Current and max let listeners show absolute numbers, and the previous percentage
            // lets them compare with the last state.
            EnergyStateChanged?.Invoke(new CurrentPlayerResourceState
            {
                ResourceType = HintsDatabase.PlayerResourceType.Food,
                PercentageValue = EnergyPercentage,
                CurrentValue = CurrentEnergy,
                MaxValue = maxEnergy,
                PreviousValuePercentage = PreviousEnergyPercentage
            });
            // Updated after invoking so listeners receive the old percentage as previous; swapping
            // the two steps would make previous equal current.
            previousEnergyPercentage = EnergyPercentage;
        }

        /// <summary>
        /// Converts a point amount into a fraction of the current maximum: a bonus of 15 with a max
        /// of 60 gives 0.25.
        /// </summary>
        public static float GetPercentageEnergyValue(float bonusValue)
        {
            return (bonusValue / maxEnergy);
        }

    }

}
