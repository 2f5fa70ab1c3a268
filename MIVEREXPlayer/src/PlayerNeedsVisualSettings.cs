/*
 * Serializable inspector data for the player's needs. Each need gets bands that map a change rate
 * onto an indicator stage from -3 to 3, plus a critical threshold fraction. Need VFX entries pair
 * a need with vignette parameters, which include the shader property names that receive intensity
 * and tint. PlayerVisualSettings holds arrays of these and looks them up by PlayerNeed; every
 * class exposes only read-only getters.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Player
{
    [System.Serializable]
    public class PlayerNeedChangeRateIndicatorStageRange
    {
        /// <summary>
        /// Both bounds live in one Vector2 so the slider edits them together: x is the lower and y
        /// the upper change-rate limit, each between -1000 and 1000.
        /// </summary>
        [SerializeField, MinMaxSlider(-1000.0f, 1000.0f)]
        private Vector2 range;
        [SerializeField, Range(-3,3)]
        private int indicatorStage;

        public float MinValue => range.x;
        public float MaxValue => range.y;
        public int IndicatorStage => indicatorStage;
    }

    [System.Serializable]
    public class PlayerNeedsVisualSettings
    {
        [SerializeField] private PlayerNeed correspondingNeed;
        [SerializeField] private PlayerNeedChangeRateIndicatorStageRange[] needChangeRateIndicatorStageRanges;
        /// <summary>
        /// Fraction of the need's range; the inspector limits it to 0..1.
        /// </summary>
        [SerializeField, Range(0, 1)] private float criticalStateThresholdPercent;

        /// <summary>
        /// Exposed as IReadOnlyList so callers can read the serialized array but cannot replace it.
        /// </summary>
        public IReadOnlyList<PlayerNeedChangeRateIndicatorStageRange> NeedChangeRateIndicatorStageRanges => needChangeRateIndicatorStageRanges;
        public PlayerNeed CorrespondingNeed => correspondingNeed;
        public float CriticalStateThresholdPercent => criticalStateThresholdPercent;
    }

    [System.Serializable]
    public class NeedVFXSettings
    {
        [SerializeField] private PlayerNeed targetNeed;
        [SerializeField] private VignetteSettings vignetteSettings;

        public PlayerNeed TargetNeed => targetNeed;
        public VignetteSettings VignetteSettings => vignetteSettings;
    }

    [System.Serializable]
    public class VignetteSettings
    {
        /// <summary>
        /// The strings below are material property names, so they must match the properties
        /// declared by the shader that draws the vignette.
        /// </summary>
        [SerializeField] private float appearBelowThreshold;
        [SerializeField] private float minVignetteIntensity;
        [SerializeField] private float maxVignetteIntensity;
        [SerializeField] private string vignetteIntensityShaderProperty;
        [SerializeField] private string vignetteTintShaderProperty;
        [SerializeField] private Color vignetteTint;

        public float AppearBelowThreshold => appearBelowThreshold;
        public float MinVignetteIntensity => minVignetteIntensity;
        public float MaxVignetteIntensity => maxVignetteIntensity;
        public Color VignetteTint => vignetteTint;
        public string VignetteIntensityShaderProperty => vignetteIntensityShaderProperty;
        public string VignetteTintShaderProperty => vignetteTintShaderProperty;
    }
}
