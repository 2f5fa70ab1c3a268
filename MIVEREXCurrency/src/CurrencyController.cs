/*
 * Keeps each currency's amount in a static dictionary, clamps every write at zero and announces
 * each write through OnCurrencyChanged with the old and new amounts. Preinit registers a save
 * module whose callback copies the Exp amount into a reused save object. Init seeds the
 * dictionary, restores the saved amount and sets up debug options, and Deinit drops every
 * listener. Reads and writes index the dictionary directly, so Init must have added the key first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ALVETRO;
using ALVETRO.DevTools.CommandLine;
using MIVEREX.SaveLoading;
using UnityEngine;

namespace MIVEREX.Currency
{
    public enum CurrencyType
    {
        Exp,
    }

    [Serializable]
    public class CurrencySaveData : ISaveData
    {
        public int ExpAmount;
    }

    public static class CurrencyController
    {
        public struct CurrencyChangedInfo
        {
            public CurrencyType Type;
            public int OldAmount;
            public int NewAmount;
        }

        private static readonly Dictionary<CurrencyType, int> _currencyAmounts = new Dictionary<CurrencyType, int>(4);
        private static CurrencySettings _settings = null;

        public static CurrencySettings Settings => _settings;

        public static readonly Event<CurrencyChangedInfo> OnCurrencyChanged = new Event<CurrencyChangedInfo>(false);

        private static CurrencySaveData _currencySaveData = new CurrencySaveData();
        public static void Preinit()
        {
            var module = new SaveLoadingModule();

            module.SaveDataType = typeof(CurrencySaveData);
            // Runs at save time and reads the Exp key, so a save before Init would find no entry;
            // the same CurrencySaveData instance is returned each time.
            module.PerformSave = () =>
            {
                _currencySaveData.ExpAmount = _currencyAmounts[CurrencyType.Exp];
                return _currencySaveData;
            };

            SaveLoadingController.RegisterModule(typeof(CurrencyController), module);
        }
        
        public static void Init(CurrencySettings settings, CurrencySaveData saveData)
        {
            _settings = settings;
            _currencyAmounts.Clear();

            // Seeding 0 and then adding the saved amount routes the restore through
            // SetCurrencyAmount, so a saved 120 fires one change from 0 to 120, and a negative
            // saved value lands on 0.
            _currencyAmounts.Add(CurrencyType.Exp, 0);

            if (saveData != null)
            {
                AddCurrency(CurrencyType.Exp, saveData.ExpAmount);
            }

            CurrencyDebugOptions.Init();
        }

        public static void Deinit()
        {
            OnCurrencyChanged.Clear();

            CurrencyDebugOptions.Deinit();
        }

        public static int GetCurrencyAmount(CurrencyType type)
        {
            return _currencyAmounts[type];
        }

        public static void SetCurrencyAmount(CurrencyType type, int amount)
        {
            var oldAmount = _currencyAmounts[type];

            // Negative results clamp to 0: subtracting 50 from 30 stores 0 and reports old 30, new
            // 0. The event fires even when the amount did not change.
            _currencyAmounts[type] = Mathf.Max(amount, 0);

            OnCurrencyChanged.Invoke(new CurrencyChangedInfo
            {
                Type = type,
                OldAmount = oldAmount,
                NewAmount = _currencyAmounts[type]
            });
        }

        public static bool HasEnoughCurrency(CurrencyType type, int amount)
        {
            // Equal amounts count as enough.
            return _currencyAmounts[type] >= amount;
        }

        public static void AddCurrency(CurrencyType type, int amount)
        {
            SetCurrencyAmount(type, _currencyAmounts[type] + amount);
        }

        [Command("currencylist", "lists all currencies available in the game with their number representations")]
        public static string ListCurrencies() // debug
        {
            var stringBuilder = new StringBuilder(512);
            var currencies = Enum.GetNames(typeof(CurrencyType));

            for (int i = 0; i < currencies.Length; i++)
            {
                stringBuilder.Append(currencies[i]);
                stringBuilder.Append(" -- ");
                // This is the position in GetNames order, which matches the enum value here
                // because the members use default numbering, so Exp prints as "Exp -- 0".
                stringBuilder.Append(i);
                stringBuilder.Append('\n');
            }
            
            return stringBuilder.ToString();
        }

        [Command("currencyadd", "adds the provided amount of currency given by it's number representation (use currencylist to see currencies)")]
        public static void AddCurrencyCMD(int type, int amount) // debug
        {
            // A number with no dictionary entry throws KeyNotFoundException at the lookup.
            AddCurrency((CurrencyType)type, amount);
        }

        public static void SubtractCurrency(CurrencyType type, int amount)
        {
            SetCurrencyAmount(type, _currencyAmounts[type] - amount);
        }

        /// <summary>
        /// Takes each currency's configured percentage (0 to 100), rounded down, so the player
        /// keeps at least the rest.
        /// </summary>
        public static void SubtractAmountsOnDeath()
        {
            // Loops over a copy of the keys so that writing amounts inside the loop does not touch
            // the collection being enumerated.
            foreach (var type in new List<CurrencyType>(_currencyAmounts.Keys))
            {
                // With 250 Exp and 30 percent, 250 * 30 / 100 = 75 is lost, leaving 175; this
                // needs _settings from Init.
                var lost = Mathf.FloorToInt(_currencyAmounts[type] * _settings.GetCurrencyPercentageRemovedOnDeath(type) / 100f);
                SubtractCurrency(type, lost);
            }
        }
    }
}
