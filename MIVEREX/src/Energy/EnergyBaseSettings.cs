/*
 * Keeps the energy need's tunable values in an asset created from the editor menu. The values
 * themselves sit in a nested serializable class, which the asset hands out through Settings. That
 * class covers a starting point count, the full and empty icons for each side, two fall rates, bar
 * colors with a critical threshold, and the modifier tiers and sprint settings. Every value is
 * read-only from code and is set in the inspector.
 */
using MIVEREX.GeneralNeeds;
using UnityEngine;

namespace MIVEREX.Energy
{
    [CreateAssetMenu(menuName = "Modules/Needs/Energy/Settings")]
    public class EnergyBaseSettings : ScriptableObject
    {
        [SerializeField] private EnergySettings settings;
        public EnergySettings Settings => settings;

        [System.Serializable]
        public class EnergySettings
        {
            [SerializeField] private int initialEnergyPointsCount;
            [SerializeField] private Sprite rightEnergyIcon;
            [SerializeField] private Sprite leftEnergyIcon;
            [SerializeField] private Sprite emptyRightEnergyIcon;
            [SerializeField] private Sprite emptyLeftEnergyIcon;
            [SerializeField] private float defaultFallRate;
            [SerializeField] private float healthFallRate;
            /// <summary>
            /// ModifierIndicatorView matches a rate against this tier list and takes the sprite of
            /// a tier whose lower bound is at or below the rate and whose upper bound is above it.
            /// </summary>
            [SerializeField] private ModifierTierSettings modifierTierSettings;
            [SerializeField] private SprintSettings sprintSettings;

            public int InitialEnergyPointsCount => initialEnergyPointsCount;
            public Sprite RightEnergyIcon => rightEnergyIcon;
            public Sprite LeftEnergyIcon => leftEnergyIcon;
            public Sprite EmptyRightEnergyIcon => emptyRightEnergyIcon;
            public Sprite EmptyLeftEnergyIcon => emptyLeftEnergyIcon;
            public float DefaultFallRate => defaultFallRate;
            public float HealthFallRate => healthFallRate;

            [SerializeField] private Color defaultBarViewColor = Color.white;
            [SerializeField] private Color criticalBarViewColor = Color.red;
            [SerializeField] private float criticalVisualsThreshold = 0.25f;
            
            public float CriticalVisualsThreshold => criticalVisualsThreshold;
            public Color CriticalBarViewColor => criticalBarViewColor;
            public Color DefaultBarViewColor => defaultBarViewColor;
            public ModifierTierSettings ModifierTierSettings => modifierTierSettings;
            public SprintSettings SprintSettings => sprintSettings;
        }
    }
}
