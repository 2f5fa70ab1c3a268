/*
 * Holds the survived-streak reward, a currency type and an amount paid for each day survived,
 * which SurvivedStreakController copies into every OnSurvivalStreak event.
 */
using System;
using ALVETRO;
using MIVEREX.Currency;
using UnityEngine;

namespace MIVEREX.SurvivedStreak
{
    [Serializable]
    public class SurvivedStreakSettings
    {
        [SerializeField] private CurrencyType rewardCurrencyType;
        /// <summary>
        /// Paid for every day survived in a row.
        /// </summary>
        [SerializeField] private int rewardCurrencyAmount;

        public CurrencyType RewardCurrencyType => rewardCurrencyType;
        public int RewardCurrencyAmount => rewardCurrencyAmount;
    }

    /// <summary>
    /// The asset itself adds nothing; its data sits in the SurvivedStreakSettings it is paired
    /// with.
    /// </summary>
    [CreateAssetMenu(menuName = "Modules/SurvivedStreak/Settings")]
    public class SurvivedStreakBaseSettings : BaseSettings<SurvivedStreakBaseSettings, SurvivedStreakSettings>
    {
    }
}
