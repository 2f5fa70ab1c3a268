/*
 * Shows one currency's icon and amount on screen, with the currency chosen in the inspector.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Currency
{
    public class CurrencyStateView : MonoBehaviour
    {
        [SerializeField] private CurrencyType targetCurrency;
        [SerializeField] private Image currencyIcon;
        [SerializeField] private TMP_Text amountText;

        public CurrencyType TargetCurrency => targetCurrency;
        
        public void SetIcon(Sprite icon)
        {
            currencyIcon.sprite = icon;
        }

        public void SetCurrencyState(CurrencyType currencyTypes, int amount)
        {
            // Updates for other currencies are ignored, which lets the view controller send every
            // change to every view.
            if (currencyTypes != targetCurrency)
                return;
            
            amountText.SetText($"{amount}");
        }
    }
}
