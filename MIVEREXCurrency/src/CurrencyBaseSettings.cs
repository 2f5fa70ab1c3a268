/*
 * Holds inspector-edited currency configuration, where each entry pairs a currency type with its
 * icon and the percent of that currency lost on death. CurrencySettings answers lookups by
 * scanning its array for the first entry with a matching type. The asset class is created from the
 * editor menu and passes itself and CurrencySettings as the type arguments of BaseSettings.
 */
using System;
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Currency
{
    [Serializable]
    public class CurrencyTypeSettings
    {
        [SerializeField] private CurrencyType type;
        [SerializeField] private Sprite icon;
        [Range(0, 100)]
        [SerializeField] private float percentRemovedOnDeath;

        public CurrencyType Type => type;
        public Sprite Icon => icon;

        public float PercentRemovedOnDeath => percentRemovedOnDeath;

    }

    [Serializable]
    public class CurrencySettings
    {
        [SerializeField] private CurrencyTypeSettings[] currenciesSettings;

        public Sprite GetCurrencyIcon(CurrencyType type)
        {
            foreach (var setting in currenciesSettings)
            {
                if (setting.Type == type)
                    return setting.Icon;
            }

            // A type with no entry yields null.
            return null;
        }

        public float GetCurrencyPercentageRemovedOnDeath(CurrencyType type)
        {
            foreach (var setting in currenciesSettings)
            {
                if (setting.Type == type)
                    return setting.PercentRemovedOnDeath;
            }

            // An unconfigured type yields 0, so SubtractAmountsOnDeath takes nothing from it.
            return 0;
        }
    }

    [CreateAssetMenu(menuName = "Modules/Currency/Settings")]
    public class CurrencyBaseSettings : BaseSettings<CurrencyBaseSettings, CurrencySettings>
    {
    }

}
