/*
 * Drives the hunger HUD from static calls on the scene's singleton instance. It takes hunger as a
 * 0 to 1 fraction and writes it straight into the bar fill. Init must run before RefreshView,
 * because RefreshView reads the stored settings for the bar color. DisplayPotential and
 * HidePotential show or clear a second bar that previews a change, and while that bar is shown
 * RefreshView shifts it by each change of the main bar.
 */
using ALVETRO;
using MIVEREX.Needs;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Hunger
{
    public class PlayerHungerIndicatorView : MonoSingleton<PlayerHungerIndicatorView>
    {
        [SerializeField] private Image hungerFallingIndicator;
        [SerializeField] private ModifierIndicatorView modifierIndicatorView;

        private PlayerHungerBaseSettings.PlayerHungerSettings settings;

        [SerializeField] private Image hungerBar;
        [SerializeField] private Image potentialHungerBar;
        [SerializeField] private Image criticalBar;
        
        private float fallRate;
        private bool isPotentialDisplayed;
        private float cachedPotentialValue;
        
        public static void Init(PlayerHungerBaseSettings.PlayerHungerSettings settings, float currentHunger, float hungerFallRate)
        {
            instance.potentialHungerBar.fillAmount = 0;
            instance.settings = settings;
            instance.modifierIndicatorView.Init(settings.ModifierTierSettings);
            RefreshView(currentHunger, hungerFallRate);
        }

        public static void RefreshView(float currentHunger, float hungerFallRate)
        {
            if (instance.isPotentialDisplayed)
            {
                // This reads the old fill before it is overwritten below, which keeps the
                // preview's gap: a preview of 0.8 over a bar of 0.5, followed by hunger of 0.45,
                // moves the preview to 0.75.
                instance.cachedPotentialValue += currentHunger - instance.hungerBar.fillAmount;
                instance.potentialHungerBar.fillAmount = instance.cachedPotentialValue;
            }

            // The falling indicator shows while any hunger remains, and the critical bar shows
            // only at zero.
            instance.hungerFallingIndicator.gameObject.SetActive(currentHunger > 0);
            instance.hungerBar.fillAmount = currentHunger;
            instance.criticalBar.gameObject.SetActive(currentHunger <= 0);
            instance.hungerBar.color = currentHunger <= instance.settings.CriticalVisualsTreshold ? instance.settings.CriticalBarViewColor : instance.settings.DefaultBarViewColor;
            
            instance.fallRate = hungerFallRate;
            instance.UpdateIndicator();
        }
        
        public static void DisplayPotential(float potentialValue)
        {
            instance.potentialHungerBar.fillAmount = potentialValue;
            instance.cachedPotentialValue = potentialValue;
            instance.isPotentialDisplayed = true;
        }

        public static void HidePotential()
        {
            instance.potentialHungerBar.fillAmount = 0;
            instance.isPotentialDisplayed = false;
            instance.cachedPotentialValue = 0;
        }
        
        private void UpdateIndicator()
        {
            modifierIndicatorView.DisplayIndicator(fallRate);
        }
    }
}
