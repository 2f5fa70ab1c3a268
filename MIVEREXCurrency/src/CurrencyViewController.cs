/*
 * Finds every currency view in the loaded scenes, fills each with its icon and current amount, and
 * then keeps them current by passing each change event to all views. Init must run after
 * CurrencyController.Init, since it reads that controller's Settings and amounts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Currency
{
    public static class CurrencyViewController
    {
        private static List<CurrencyStateView> s_currencyViews = new List<CurrencyStateView>(8);
        private static CurrencySettings _settings;

        public static void Init()
        {
            _settings = CurrencyController.Settings;
            // Inactive views are included, so hidden panels also show correct values when enabled.
            var views = Object.FindObjectsByType<CurrencyStateView>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            // The views of an earlier scene are gone, and CurrencyController.Deinit dropped the
            // listener, so each Init starts over.
            s_currencyViews.Clear();
            s_currencyViews.AddRange(views);

            foreach (var view in s_currencyViews)
            {
                var amount = CurrencyController.GetCurrencyAmount(view.TargetCurrency);
                view.SetIcon(_settings.GetCurrencyIcon(view.TargetCurrency));
                view.SetCurrencyState(view.TargetCurrency, amount);
            }
            
            CurrencyController.OnCurrencyChanged.AddListener(OnCurrencyStateChanged);
        }

        private static void OnCurrencyStateChanged(CurrencyController.CurrencyChangedInfo changedInfo)
        {
            foreach (var currencyView in s_currencyViews)
            {
                // Only the new amount is passed; the old amount in the event is unused here.
                currencyView.SetCurrencyState(changedInfo.Type, changedInfo.NewAmount);
            }
        }
    }
}
