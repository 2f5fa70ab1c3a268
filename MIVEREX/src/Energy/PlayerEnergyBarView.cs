/*
 * Drives the on-screen energy bar as a singleton whose static methods work on the scene instance.
 * Init must come first because RefreshView reads the stored settings. The energy argument is used
 * directly as the bar's fill amount and compared against the critical threshold. A potential
 * overlay set by DisplayPotential follows later energy changes by the same delta until
 * HidePotential clears it.
 */
using UnityEngine.UI;
using ALVETRO;
using MIVEREX.Needs;

namespace MIVEREX.Energy
{
    public class PlayerEnergyBarView : MonoSingleton<PlayerEnergyBarView>
    {

        [UnityEngine.SerializeField] private Image energyFallingIndicator = null;
        [UnityEngine.SerializeField] private ModifierIndicatorView modifierIndicatorView = null;
        [UnityEngine.SerializeField] private Image energyBar = null;
        [UnityEngine.SerializeField] private Image criticalBar = null;
        [UnityEngine.SerializeField] private Image potentialEnergyBar = null;

        private EnergyBaseSettings.EnergySettings settings;
        private float fallRate;

        private bool isPotentialDisplayed = false;
        private float cachedPotentialValue = 0;

        public static void Init(EnergyBaseSettings.EnergySettings settings, float currentEnergy, float energyFallRate)
        {
            instance.settings = settings;
            instance.potentialEnergyBar.fillAmount = 0;

            instance.modifierIndicatorView.Init(settings.ModifierTierSettings);
            RefreshView(currentEnergy, energyFallRate);
        }

        public static void RefreshView(float currentEnergy, float energyFallRate)
        {
            if (instance.isPotentialDisplayed)
            {
                // Shifts the overlay by however far the bar moved, keeping its offset above real
                // energy: overlay 0.7 with the bar going from 0.5 to 0.4 becomes 0.6. It must run
                // before energyBar is updated below, because it reads the old fill.
                instance.cachedPotentialValue += currentEnergy - instance.energyBar.fillAmount ;
                instance.potentialEnergyBar.fillAmount = instance.cachedPotentialValue;
            }

            // The critical bar appears only at empty energy, and the fall-rate indicator hides at
            // the same point.
            instance.criticalBar.gameObject.SetActive(currentEnergy <= 0);

            instance.energyBar.fillAmount = currentEnergy;
            instance.fallRate = energyFallRate;
            instance.modifierIndicatorView.gameObject.SetActive(currentEnergy > 0);

            // Switches to the critical colour at or below the threshold, compared against the same
            // value used for the fill.
            instance.energyBar.color = currentEnergy <= instance.settings.CriticalVisualsThreshold ? instance.settings.CriticalBarViewColor : instance.settings.DefaultBarViewColor;
            instance.UpdateIndicator();
        }

        private void UpdateIndicator()
        {
            modifierIndicatorView.DisplayIndicator(fallRate);
        }

        /// <summary>
        /// The cached value lets RefreshView move the overlay along with energy changes.
        /// </summary>
        public static void DisplayPotential(float potentialValue)
        {
            instance.potentialEnergyBar.fillAmount = potentialValue;
            instance.cachedPotentialValue = potentialValue;
            instance.isPotentialDisplayed = true;
        }

        public static void HidePotential()
        {
            instance.potentialEnergyBar.fillAmount = 0;
            instance.isPotentialDisplayed = false;
            instance.cachedPotentialValue = 0;
        }
    }

}
