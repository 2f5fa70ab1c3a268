/*
 * Shows a warmth bonus as "+N°C" text, an icon and a hover trigger, and every one of these
 * references may be null. Init clears and hides the text and sets up the hover trigger.
 * DisplayWarmthIndicator shows all three parts, and Hide hides them again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Items
{
    public class WarmthIndicator : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI temperatureText = null;
        [SerializeField] private Image typeIcon = null;
        [SerializeField] private CustomInfoHoverTrigger customInfoHoverTrigger = null;

        public void Init()
        {
            if (temperatureText != null)
            {
                temperatureText.text = string.Empty;

                temperatureText.gameObject.SetActive(false);
            }

            if (customInfoHoverTrigger != null)
            {
                // The hover tooltip targets this indicator's own rect and always shows the clothes
                // temperature bonus name.
                customInfoHoverTrigger.Init(transform as RectTransform, ItemsController.Settings.ClothesTemperatureBonusDisplayName);
            }
        }

        public void DisplayWarmthIndicator(int temperature)
        {
            if (typeIcon != null)
            {
                typeIcon.enabled = true;
            }

            if (temperatureText != null)
            {
                // A temperature of 5 gives "+5°C"; the plus sign is added whatever the value.
                temperatureText.text = "+" + temperature.ToString() + "°C";

                temperatureText.gameObject.SetActive(true);
            }

            if (customInfoHoverTrigger != null)
            {
                customInfoHoverTrigger.gameObject.SetActive(true);
            }
        }

        public void Hide()
        {
            // The icon is hidden by disabling its Image component, while the text and the trigger
            // deactivate their GameObjects. Init leaves the icon and the trigger in whatever state
            // they start in.
            if (typeIcon != null)
            {
                typeIcon.enabled = false;
            }

            if (temperatureText != null)
            {
                temperatureText.gameObject.SetActive(false);
            }

            if (customInfoHoverTrigger != null)
            {
                customInfoHoverTrigger.gameObject.SetActive(false);
            }
        }
    }
}
