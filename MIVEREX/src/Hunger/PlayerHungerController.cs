/*
 * Tracks hunger as static state that starts full and only moves between zero and the maximum. Init
 * copies the settings, and UpdatePlayerHunger drains hunger by the fall rate scaled by game delta
 * time. RegainHunger and DepleteHunger move it by fixed unit amounts. Each of these records the
 * prior percentage first and then raises HungerStateChanged with a snapshot. Once hunger reaches
 * zero, the two effect properties return the configured health and energy rates, which other needs
 * can read.
 */
using ALVETRO;
using MIVEREX.Health;
using MIVEREX.Hints;
using MIVEREX.Time;
using UnityEngine;

namespace MIVEREX.Hunger
{
    public static class PlayerHungerController
    {
        private static PlayerHungerBaseSettings.PlayerHungerSettings currentSettings;

        private static float playerHunger;

        private static float maxHungerUnits;
        private static float currentFallRate;
        private static float hungerHealthFallRate;
        private static float hungerEnergyFallRate;

        public static PlayerHungerBaseSettings.PlayerHungerSettings CurrentSettings => currentSettings;
        public static float CurrentFallRate => currentFallRate;
        public static float CurrentPercentageHunger => playerHunger / maxHungerUnits;
        /// <summary>
        /// Gated on empty hunger: at 0 this returns the configured rate, and at 0.1 it returns 0.
        /// </summary>
        public static float HealthFallRateEffectValue => playerHunger <= 0 ? hungerHealthFallRate : 0;
        public static float EnergyFallRateEffectValue => playerHunger <= 0 ? hungerEnergyFallRate : 0;

        public static ALVETRO.Event<CurrentPlayerResourceState> HungerStateChanged = new ALVETRO.Event<CurrentPlayerResourceState>();

        private static float previousHungerPercentage;

        public static void Init(PlayerHungerBaseSettings.PlayerHungerSettings settings)
        {
            currentSettings = settings;

            maxHungerUnits = settings.MaxHunger;
            playerHunger = maxHungerUnits;
            currentFallRate = settings.HungerFallRate;
            hungerHealthFallRate = settings.HungerHealthFallRate;
            hungerEnergyFallRate = settings.HungerEnergyFallRate;
            // Computed after the maximum and current value are set, so it starts at 1 for any
            // nonzero maximum.
            previousHungerPercentage = CurrentPercentageHunger;
        }

        public static void Deinit()
        {
            HungerStateChanged.Clear();
        }

        public static void UpdatePlayerHunger()
        {
            // The previous percentage is taken before the change, so listeners get the value from
            // before it.
            previousHungerPercentage = CurrentPercentageHunger;
            // Clamping keeps hunger in range: 10 units with rate 2 and delta 0.5 gives 9, while
            // 0.4 units with the same step gives 0, not -0.6.
            playerHunger = Mathf.Clamp(playerHunger - currentFallRate * GameTimeController.DeltaTime, 0, maxHungerUnits);
            NotifyHungerStateChanged();
        }

        /// <summary>
        /// Divides by the settings' maximum, which Init also copied into maxHungerUnits.
        /// </summary>
        public static float GetPercentageHungerValue(float value) => value / currentSettings.MaxHunger;
        public static void RegainHunger(float regainValueInUnits)
        {
            previousHungerPercentage = CurrentPercentageHunger;
            playerHunger += regainValueInUnits;
            // Clamping caps a regain at the maximum: 95 of 100 plus 20 ends at 100.
            playerHunger = Mathf.Clamp(playerHunger, 0,maxHungerUnits);
            NotifyHungerStateChanged();
        }

        public static void DepleteHunger(float depletionValueInUnits)
        {
            previousHungerPercentage = CurrentPercentageHunger;
            playerHunger -= depletionValueInUnits;
            playerHunger = Mathf.Clamp(playerHunger, 0, maxHungerUnits);
            NotifyHungerStateChanged();
        }

        private static void NotifyHungerStateChanged()
        {
            HungerStateChanged?.Invoke(new CurrentPlayerResourceState
            {
                ResourceType = HintsDatabase.PlayerResourceType.Hunger,
                PercentageValue = CurrentPercentageHunger,
                CurrentValue = playerHunger,
                MaxValue = maxHungerUnits,
                PreviousValuePercentage = previousHungerPercentage
            });
        }
    }
}
