/*
 * Drives the temperature HUD from static calls on the scene's singleton instance. It takes
 * temperature as a 0 to 1 fraction and writes it straight into the bar fill. Init stores the
 * settings, primes the modifier indicator with the rate tiers and refreshes once; RefreshView
 * needs those settings for the bar color. A preview bar set by DisplayPotential follows each
 * change of the main bar until HidePotential clears it.
 */
using ALVETRO;
using MIVEREX.Needs;
using MIVEREX.Temperature;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.PlayerTemperature
{
    public class PlayerTemperatureView : MonoSingleton<PlayerTemperatureView>
    {
        [SerializeField]
        private ModifierIndicatorView modifierIndicatorView;

        [SerializeField]
        private Image temperatureBar;

        [SerializeField]
        private Image potentialTemperatureBar;

        [SerializeField]
        private Image criticalBar;

        private PlayerTemperatureBaseSettings.PlayerTemperatureSettings settings;

        private float fallRate;
        private bool isPotentialDisplayed;
        private float cachedPotentialValue;

        public static void Init(PlayerTemperatureBaseSettings.PlayerTemperatureSettings tempSettings, float currentPlayerTemperature, float currentFallRate)
        {
            instance.potentialTemperatureBar.fillAmount = 0;
            instance.settings = tempSettings;
            instance.modifierIndicatorView.Init(tempSettings.ModifierTierSettings);
            RefreshView(currentPlayerTemperature, currentFallRate);
        }

        public static void RefreshView(float currentPlayerTemp, float currentFallRate)
        {
            if (instance.isPotentialDisplayed)
            {
                // This reads the fill before it is overwritten: a preview of 0.7 over a bar of
                // 0.6, followed by a temperature of 0.5, moves the preview to 0.6.
                instance.cachedPotentialValue += currentPlayerTemp - instance.temperatureBar.fillAmount;
                instance.potentialTemperatureBar.fillAmount = instance.cachedPotentialValue;
            }

            instance.temperatureBar.fillAmount = currentPlayerTemp;
            instance.criticalBar.gameObject.SetActive(currentPlayerTemp <= 0);
            // At zero, the whole modifier indicator object is hidden and the critical bar is shown
            // instead.
            instance.modifierIndicatorView.gameObject.SetActive(currentPlayerTemp > 0);
            // The critical color applies at or below the threshold, so a value equal to the
            // threshold already counts as critical.
            instance.temperatureBar.color = currentPlayerTemp <= instance.settings.CriticalVisualsTreshold ? instance.settings.CriticalBarViewColor : instance.settings.DefaultBarViewColor;
            instance.fallRate = currentFallRate;
            instance.UpdateIndicator();
        }

        private void UpdateIndicator()
        {
            modifierIndicatorView.DisplayIndicator(fallRate);
        }

        public static void DisplayPotential(float potentialValue)
        {
            instance.potentialTemperatureBar.fillAmount = potentialValue;
            instance.cachedPotentialValue = potentialValue;
            instance.isPotentialDisplayed = true;
        }

        public static void HidePotential()
        {
            instance.potentialTemperatureBar.fillAmount = 0;
            instance.isPotentialDisplayed = false;
            instance.cachedPotentialValue = 0;
        }
    }
}
