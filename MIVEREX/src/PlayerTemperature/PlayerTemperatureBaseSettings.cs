using MIVEREX.GeneralNeeds;
using UnityEngine;

namespace MIVEREX.PlayerTemperature
{
    [CreateAssetMenu(menuName = "Modules/Needs/Temperature/Settings")]
    public class PlayerTemperatureBaseSettings : ScriptableObject
    {
        [SerializeField] private PlayerTemperatureSettings settings;
        public PlayerTemperatureSettings Settings => settings;

        /// <summary>
        /// Values are in temperature units; the views get fractions of MaxTemperature.
        /// </summary>
        [System.Serializable]
        public class PlayerTemperatureSettings
        {
            /// <summary>
            /// Must be non-zero, because it divides every percentage.
            /// </summary>
            [SerializeField] private float maxTemperature;
            /// <summary>
            /// Units per second per degree felt (clothes warmth plus world temperature): a felt
            /// -10 with a rate of 0.1 loses 1 unit a second, a felt +10 gains 1.
            /// </summary>
            [SerializeField] private float temperatureChangeRate;
            /// <summary>
            /// Applied to health only when the temperature is at zero.
            /// </summary>
            [SerializeField] private float temperatureHealthFallRate;
            [SerializeField] private ModifierTierSettings modifierTierSettings;
            [SerializeField] private Color defaultBarViewColor = Color.white;
            [SerializeField] private Color criticalBarViewColor = Color.red;
            [SerializeField] private float criticalVisualsTreshold = 0.25f;
            [SerializeField] private PlayerTemperatureVisualSettings playerTemperatureVisuals;

            public float MaxTemperature => maxTemperature;
            public float TemperatureChangeRate => temperatureChangeRate;
            public float TemperatureHealthFallRate => temperatureHealthFallRate;
            public ModifierTierSettings ModifierTierSettings => modifierTierSettings;
            public Color DefaultBarViewColor => defaultBarViewColor;
            public Color CriticalBarViewColor => criticalBarViewColor;
            public float CriticalVisualsTreshold => criticalVisualsTreshold;
            public PlayerTemperatureVisualSettings PlayerTemperatureVisuals => playerTemperatureVisuals;

            [System.Serializable]
            public class PlayerTemperatureVisualSettings
            {
                /// <summary>
                /// Maps the temperature fraction (0..1) to 0..1 between the two radii.
                /// </summary>
                [SerializeField] private AnimationCurve curveValues;
                [SerializeField] private float minColorizationRadius;
                [SerializeField] private float maxColorizationRadius;

                public AnimationCurve CurveValues => curveValues;
                public float MinColorizationRadius => minColorizationRadius;
                public float MaxColorizationRadius => maxColorizationRadius;
            }
        }
    }
}
