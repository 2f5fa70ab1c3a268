/*
 * Holds the player's visual configuration as one serializable block, wrapped in a settings asset
 * that can be created from the asset menu. Besides read-only getters, it offers linear lookups of
 * need visuals, need VFX and default animation settings by key. With duplicate keys, the first
 * array entry wins. On no match, each lookup returns null, and only the need-visual lookup also
 * logs an error.
 */
using System.Collections.Generic;
using ALVETRO;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Player
{
    using Debug = UnityEngine.Debug;
    [System.Serializable]
    public class PlayerVisualSettings
    {
        [SerializeField] private PlayerNeedsVisualSettings[] playerNeedsVisualSettings;
        [SerializeField, Range(0, 1)] private float hpCriticalStateThresholdPercent;
        [SerializeField] private VignetteSettings hpVFXSettings;
        [SerializeField] private NeedVFXSettings[] needVFXSettings;
        [Range(0, 1)]
        [SerializeField] private float minMovementInputMagnitude;
        [SerializeField] private float minVignetteSize;
        [SerializeField] private float maxVignetteSize;
        [SerializeField] private string vignetteRadiusProperty;
        [SerializeField] private string[] materialPropertiesToChangeOnDeath;
        /// <summary>
        /// Each PlayerState should appear once: PlayerViewController.Init keeps the first entry and
        /// logs the rest. A state missing here has no entry in its table.
        /// </summary>
        [SerializeField] private PlayerAnimationStateSettingsDefaults[] playerAnimationStateSettings;
        [SerializeField] private float footprintDisplayDuration;
        [SerializeField] private float footprintFadeOutDuration;
        
        // ===== PUBLIC DATA API ===========
        public IReadOnlyList<PlayerNeedsVisualSettings> PlayerNeedsVisualSettings => playerNeedsVisualSettings;
        public IReadOnlyList<string> MaterialPropertiesToChangeOnDeath => materialPropertiesToChangeOnDeath;
        public NeedVFXSettings[] NeedVFXSettings => needVFXSettings;
        public VignetteSettings HpVFXSettings => hpVFXSettings;
        public float HpCriticalStateThresholdPercent => hpCriticalStateThresholdPercent;
        public string VignetteRadiusProperty => vignetteRadiusProperty;
        public float MinVignetteSize => minVignetteSize;
        public float MaxVignetteSize => maxVignetteSize;
        public IReadOnlyList<PlayerAnimationStateSettingsDefaults> PlayerAnimationStateSettings => playerAnimationStateSettings;

        public float MinMovementInputMagnitude => minMovementInputMagnitude;
        public float FootprintDisplayDuration => footprintDisplayDuration;
        public float FootprintFadeOutDuration => footprintFadeOutDuration;
        // =================================

        // ===== PUBLIC API ================
        public PlayerNeedsVisualSettings GetSettingsForNeed(PlayerNeed needType)
        {
            foreach(var needVisual in playerNeedsVisualSettings)
            {
                if(needVisual.CorrespondingNeed == needType)
                {
                    return needVisual;
                }
            }

            Debug.LogError($"Settings not found for need {needType}!");
            return null;
        }

        public NeedVFXSettings GetNeedVFXSettings(PlayerNeed needType)
        {
            // Iterates the public getter, which returns the same serialized array as the field.
            foreach(var setting in NeedVFXSettings)
            {
                if(setting.TargetNeed == needType)
                {
                    return setting;
                }
            }

            return null;
        }
        
        public PlayerAnimationStateSettingsDefaults GetDefaultAnimationSettingsForState(PlayerState state)
        {
            foreach (var stateSetting in playerAnimationStateSettings)
            {
                if (stateSetting.CorrespondingState == state)
                {
                    return stateSetting;
                }
            }

            return null;
        }
    }
    
    /// <summary>
    /// The asset type adds no members; all of its data lives in the PlayerVisualSettings payload
    /// named as the second type argument.
    /// </summary>
    [CreateAssetMenu(menuName = "Modules/Player/VisualSettings")]
    public class PlayerVisualBaseSettings : BaseSettings<PlayerVisualBaseSettings, PlayerVisualSettings> {}
}
