/*
 * Tracks the player's health as process-wide static state. Init copies the settings and fills
 * current health to the configured maximum. Each mutator records the old percentage, changes
 * current or maximum health, then raises HealthStateChanged with a snapshot of both values, so
 * listeners get the before and after percentages together. Deinit calls Clear on the event and
 * does not touch the values, so a later Init is what resets them.
 */
using ALVETRO;
using MIVEREX.Hints;
using UnityEngine;

namespace MIVEREX.Health
{
    public static class HealthController
    {
        public static ALVETRO.Event<CurrentPlayerResourceState> HealthStateChanged = new ALVETRO.Event<CurrentPlayerResourceState>();

        private static float maxValue;
        private static float currentValue;
        private static float currentFallRate;
        private static float previousValuePercentage;
        private static HealthBaseSettings.HealthSettings currentSettings;
        public static float CurrentPercentageHealth => currentValue / maxValue;
        public static float CurrentFallrate => currentFallRate;

        public static void Init(HealthBaseSettings.HealthSettings settings)
        {
            currentSettings = settings;
            previousValuePercentage = CurrentPercentageHealth;
            maxValue = currentSettings.InitialHealthPointsCount;
            currentValue = maxValue;
        }

        public static void Deinit()
        {
            HealthStateChanged.Clear();
        }

        /// <summary>
        /// Raising both by one shifts the percentage: 3 of 5 (0.6) becomes 4 of 6 (about 0.67).
        /// </summary>
        public static void AddHealthPoint()
        {
            previousValuePercentage = CurrentPercentageHealth;
            maxValue++;
            currentValue++;
            NotifyHealthStateChanged();
        }

        /// <summary>
        /// Lowers the maximum and caps current to it, so the percentage does not exceed 1.
        /// </summary>
        public static void RemoveHealthPoint()
        {
            previousValuePercentage = CurrentPercentageHealth;
            if (maxValue > 0)
            {
                maxValue--;
                currentValue = Mathf.Min(currentValue, maxValue);
            }

            NotifyHealthStateChanged();
        }

        public static void DepleteHealthPointsWithFallRate(float fallrate)
        {
            previousValuePercentage = CurrentPercentageHealth;
            // Capping at current health keeps it from going below zero and stores the amount
            // actually taken: with 0.3 left and a rate of 1, CurrentFallrate becomes 0.3 and
            // health 0. The rate is applied as given, with no time scaling here.
            currentFallRate = Mathf.Min(fallrate, currentValue);
            currentValue -= currentFallRate;
            NotifyHealthStateChanged();
        }
        
        public static void DepleteHealthPoints(float amount)
        {
            previousValuePercentage = CurrentPercentageHealth;
            amount = Mathf.Min(amount, currentValue);
            currentValue -= amount;
            NotifyHealthStateChanged();
        }

        public static void RegainHealthPoints(float amount)
        {
            previousValuePercentage = CurrentPercentageHealth;
            var emptyHealthPointsValue = maxValue - currentValue;
            // Regain is capped by the missing amount: with a maximum of 10, current 8 and amount
            // 5, only 2 is added.
            currentValue += Mathf.Min(amount, emptyHealthPointsValue);
            NotifyHealthStateChanged();
        }
        
        private static void NotifyHealthStateChanged()
        {
            HealthStateChanged?.Invoke(new CurrentPlayerResourceState
            {
                ResourceType = HintsDatabase.PlayerResourceType.Health,
                PercentageValue = CurrentPercentageHealth,
                CurrentValue = currentValue,
                MaxValue = maxValue,
                PreviousValuePercentage = previousValuePercentage
            });
        }
        
        /// <summary>
        /// Expresses an amount as a fraction of the current health maximum: 2 against a maximum of
        /// 8 gives 0.25.
        /// </summary>
        public static float GetPercentageEnergyValue(float bonusValue) => bonusValue / maxValue;
    }
}
