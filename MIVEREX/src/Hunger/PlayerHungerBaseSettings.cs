/*
 * Holds the hunger need's tunable values in an asset created from the editor menu, exposed through
 * Settings. The values are the maximum, the fall rate, the health and energy effects that
 * PlayerHungerController reports once hunger hits zero, rate tiers for the indicator, and bar
 * colors with a critical threshold.
 */
using MIVEREX.GeneralNeeds;
using UnityEngine;

namespace MIVEREX.Hunger
{
    [CreateAssetMenu(menuName = "Modules/Needs/Hunger/Settings")]
    public class PlayerHungerBaseSettings : ScriptableObject
    {
        [SerializeField] private PlayerHungerSettings playerHungerSettings;
        public PlayerHungerSettings Settings => playerHungerSettings;
        
        [System.Serializable]
        public class PlayerHungerSettings
        {
            [SerializeField] private float maxHunger;
            /// <summary>
            /// Units lost per unit of game time; UpdatePlayerHunger multiplies it by
            /// GameTimeController.DeltaTime.
            /// </summary>
            [SerializeField] private float hungerFallRate;
            [SerializeField] private float hungerHealthFallRate;
            [SerializeField] private float hungerEnergyFallRate;
            [SerializeField] private ModifierTierSettings modifierTierSettings;
            public float MaxHunger => maxHunger;
            public float HungerFallRate => hungerFallRate;
            public float HungerHealthFallRate => hungerHealthFallRate;
            public float HungerEnergyFallRate => hungerEnergyFallRate;
            public ModifierTierSettings ModifierTierSettings => modifierTierSettings;
            
            [SerializeField] private Color defaultBarViewColor = Color.white;
            [SerializeField] private Color criticalBarViewColor = Color.red;
            /// <summary>
            /// PlayerHungerIndicatorView switches the bar to the critical color when the hunger
            /// fraction is at or below this value.
            /// </summary>
            [SerializeField] private float criticalVisualsTreshold = 0.25f;
            public Color DefaultBarViewColor => defaultBarViewColor;
            public Color CriticalBarViewColor => criticalBarViewColor;
            public float CriticalVisualsTreshold => criticalVisualsTreshold;
        }
    }
}
