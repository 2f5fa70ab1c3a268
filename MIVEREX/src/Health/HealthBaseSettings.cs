/*
 * Holds the health need's tunable values in an asset created from the editor menu, exposed through
 * Settings. The values are the starting point count, a slow and a fast fall rate, and the bar
 * colors with a critical-visuals threshold.
 */
using UnityEngine;

namespace MIVEREX.Health
{
    [CreateAssetMenu(menuName = "Modules/Needs/Health/Settings")]
    public class HealthBaseSettings : ScriptableObject
    {
        [SerializeField] private HealthSettings settings;
        public HealthSettings Settings => settings;

        [System.Serializable]
        public class HealthSettings
        {
            [SerializeField] private float initialHealthPointsCount;
            [SerializeField] private float slowHealthFallRate;
            [SerializeField] private float fastHealthFallRate;
            public float InitialHealthPointsCount => initialHealthPointsCount;
            public float SlowHealthFallRate => slowHealthFallRate;
            public float FastHealthFallRate => fastHealthFallRate;
        
            [SerializeField] private Color defaultBarViewColor = Color.white;
            [SerializeField] private Color criticalBarViewColor = Color.red;
            /// <summary>
            /// Field initializers only seed a newly created asset; values saved in the inspector
            /// replace them.
            /// </summary>
            [SerializeField] private float criticalVisualsThreshold = 0.25f;
            
            public Color DefaultBarViewColor => defaultBarViewColor;
            public Color CriticalBarViewColor => criticalBarViewColor;
            public float CriticalVisualsThreshold => criticalVisualsThreshold;
        }
    }
}
