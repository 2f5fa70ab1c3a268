using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MIVEREX.Items
{
    /// <summary>
    /// One bonus row: the bonus icon and its amount. A negative amount is marked unless it is
    /// natural for the item; hovering shows the bonus name.
    /// </summary>
    public class ItemBonusView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Image iconImage;
        [SerializeField] private TMP_Text amountText;
        [SerializeField] private Color defaultAmountColor = Color.white;
        [SerializeField] private Color negativeAmountColor = Color.red;

        private ItemBonusType _bonusType;

        /// <summary>
        /// With showSign a bare non-negative number gets a "+"; texts that carry a sign or are
        /// words stay as they are.
        /// </summary>
        public void Init(ItemBonusType type, string amount, bool isNatural = false, bool showSign = true)
        {
            _bonusType = type;
            iconImage.sprite = ItemsController.Settings.ItemBonusIcons[(int)type];

            bool isNumber = float.TryParse(amount, NumberStyles.Float, CultureInfo.InvariantCulture, out float value);
            bool isNegative = isNumber && value < 0f;
            if (showSign && isNumber && !isNegative && !amount.StartsWith("+"))
            {
                amount = "+" + amount;
            }

            amountText.SetText(amount);
            amountText.color = isNegative && !isNatural ? negativeAmountColor : defaultAmountColor;
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            TooltipInfoHoverView.SetContent(_bonusType);
            TooltipInfoHoverView.Show(transform as RectTransform);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            TooltipInfoHoverView.Hide();
        }
    }
}
