/*
 * Keeps the on-screen player stats in step with PlayerController and drives global vignette shader
 * values. Init must run first: it finds the need views, health and stamina views, and rate
 * indicators in the scene, stores the settings, and seeds the shader globals and per-need
 * dictionaries. Deinit clears the collections and resets the HP vignette. Update refreshes every
 * view from PlayerController, adds the potential-change previews set through the Set and Clear
 * methods, and eases the HP and need vignettes along with their shared radius.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MIVEREX.Player
{
    using Time = UnityEngine.Time;
    public static class PlayerStatsViewController
    {
        /// <summary>
        /// Keyed by each view's need. Dictionary.Add throws if two views share a need, or if Init
        /// runs twice without a Deinit in between.
        /// </summary>
        private static readonly Dictionary<PlayerNeed, PlayerNeedView> _needViews = new(4);
        /// <summary>
        /// Several indicators can share one need, so each need maps to a list.
        /// </summary>
        private static readonly Dictionary<PlayerNeed, List<PlayerStatChangeRateIndicator>> _playerStatChangeRateIndicators = new(4);
        private static PlayerHealthBarView _healthView;
        private static PlayerStaminaBarView _staminaView;
        private static PlayerSettings _playerSettings;
        private static PlayerVisualSettings _playerVisualSettings;
        /// <summary>
        /// Stamina from the previous Update, used to keep the bar visible in any frame where
        /// stamina changed.
        /// </summary>
        private static float _lastFrameStaminaValue;
        private static float _currentHealthVignetteIntensity;
        private static float _currentVignetteSize;

        /// <summary>
        /// Offsets added to the current health and need amounts to get the previewed amounts.
        /// </summary>
        private static float _potentialHealthChange = 0.0f;
        private static readonly Dictionary<PlayerNeed, float> _potentialStatChanges = new(4);

        /// <summary>
        /// Eased intensity of each need's vignette, stepped by deltaTime in Update.
        /// </summary>
        private static readonly Dictionary<PlayerNeed, float> _needVFXIntensity = new(4);

        public static void Init(PlayerSettings playerSettings, PlayerVisualSettings playerVisualSettings)
        {
            _currentHealthVignetteIntensity = 0.0f;
            _currentVignetteSize = 0.0f;
            _potentialHealthChange = 0.0f;

            _playerSettings = playerSettings;
            _playerVisualSettings = playerVisualSettings;

            // Includes inactive objects, so need views that start hidden still register.
            var needViews = Object.FindObjectsByType<PlayerNeedView>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            _healthView = Object.FindAnyObjectByType<PlayerHealthBarView>();
            _staminaView = Object.FindAnyObjectByType<PlayerStaminaBarView>();
            var playerStatChangeRateIndicators = Object.FindObjectsOfType<PlayerStatChangeRateIndicator>(true);
            // The bar starts hidden with no fade. Update fades it in once stamina is below max or
            // changes.
            _staminaView.SetVisibleImmediate(false);
            // Seeding with max stamina makes a full bar on the first frame count as unchanged, so
            // it stays hidden.
            _lastFrameStaminaValue = _playerSettings.MaxStamina;

            foreach (var needView in needViews)
            {
                _needViews.Add(needView.CorrespondingPlayerNeed, needView);
            }

            foreach (var playerStatChangeRateIndicator in playerStatChangeRateIndicators)
            {
                if (!_playerStatChangeRateIndicators.ContainsKey(playerStatChangeRateIndicator.NeedType))
                {
                    _playerStatChangeRateIndicators.Add(playerStatChangeRateIndicator.NeedType, new List<PlayerStatChangeRateIndicator>(2));
                }

                _playerStatChangeRateIndicators[playerStatChangeRateIndicator.NeedType].Add(playerStatChangeRateIndicator);
            }
            
            //initialize shaders for hp
            Shader.SetGlobalFloat(_playerVisualSettings.HpVFXSettings.VignetteIntensityShaderProperty, _playerVisualSettings.HpVFXSettings.MinVignetteIntensity);
            Shader.SetGlobalColor(_playerVisualSettings.HpVFXSettings.VignetteTintShaderProperty, _playerVisualSettings.HpVFXSettings.VignetteTint);

            //initialize shaders for needs
            for (int i = 0; i < 3; ++i)
            {
                PlayerNeed needType = (PlayerNeed)i;
                // TryAdd inserts 0 on the first Init; a key left from an earlier Init is reset to
                // 0, so both paths end at 0.
                if (!_potentialStatChanges.TryAdd(needType, 0.0f))
                {
                    _potentialStatChanges[needType] = 0.0f;
                }
                
                NeedVFXSettings currentNeedVFXSettings = _playerVisualSettings.GetNeedVFXSettings(needType);
                // Needs without VFX settings get no intensity entry and no tint.
                if (currentNeedVFXSettings != null)
                {
                    // On the first Init the entry starts at the minimum intensity; a key left from
                    // an earlier Init is set to 0 instead, because Deinit does not clear this
                    // dictionary.
                    if (!_needVFXIntensity.TryAdd(needType, currentNeedVFXSettings.VignetteSettings.MinVignetteIntensity))
                    {
                        _needVFXIntensity[needType] = 0.0f;
                    }
                    
                    Shader.SetGlobalColor(currentNeedVFXSettings.VignetteSettings.VignetteTintShaderProperty, currentNeedVFXSettings.VignetteSettings.VignetteTint);
                }
            }
        }

        /// <summary>
        /// Resets only the HP intensity global. Need vignette intensities, tints and the radius
        /// global keep their last values.
        /// </summary>
        public static void Deinit()
        {
            _needViews.Clear();
            _potentialStatChanges.Clear();
            _playerStatChangeRateIndicators.Clear();
            
            //Reset Post Process
            Shader.SetGlobalFloat(_playerVisualSettings.HpVFXSettings.VignetteIntensityShaderProperty, _playerVisualSettings.HpVFXSettings.MinVignetteIntensity);
        }

        public static void Update()
        {
            int emptyNeedsCount = 0;
            
            var playerNeedStates = PlayerController.NeedStates;
            // The loop index doubles as the PlayerNeed value, so NeedStates must be ordered by the
            // enum.
            for (int needType = 0; needType < playerNeedStates.Count; ++needType)
            {
                var playerNeedState = playerNeedStates[needType];
                var playerNeedType = (PlayerNeed)needType;
                var settings = _playerSettings.GetSettingsForNeed(playerNeedType);
                var visualSettings = _playerVisualSettings.GetSettingsForNeed(playerNeedType);
                float changeRate = playerNeedState.LastDeltaPerSecond;
                // Picks the first range with Min <= rate < Max and uses stage 0 if none matches.
                // For example, ranges [-1,0) giving -1 and [-5,-1) giving -2 turn a rate of -2.5
                // into -2.
                var changeRateStage = visualSettings.NeedChangeRateIndicatorStageRanges
                    .FirstOrDefault(changeRateIndicatorRange => changeRate >= changeRateIndicatorRange.MinValue && changeRate < changeRateIndicatorRange.MaxValue)?.IndicatorStage ?? 0;
                // An empty need shows no rate stage, whatever its delta.
                changeRateStage = playerNeedState.CurrentAmount <= 0 ? 0 : changeRateStage;
                // The indexer throws if no PlayerNeedView was found for this need.
                _needViews[playerNeedType].Refresh(playerNeedState.CurrentAmount, settings.MaxAmount, changeRateStage, visualSettings.CriticalStateThresholdPercent);

                if (_playerStatChangeRateIndicators.TryGetValue(playerNeedType, out var changeRateIndicators))
                {
                    foreach (var changeRateIndicator in changeRateIndicators)
                    {
                        changeRateIndicator.UpdateChangeRateIndicators(playerNeedState.CurrentAmount, changeRateStage);
                    }
                }

                // The count reaches the health view, whose fall indicator blinks faster for each
                // empty need.
                if (playerNeedState.CurrentAmount <= 0)
                {
                    ++emptyNeedsCount;
                }
            }
            
            float hp = PlayerController.CurrentHealth;
            _healthView.RefreshView(hp, _playerSettings.MaxHealth, _playerVisualSettings.HpCriticalStateThresholdPercent, emptyNeedsCount);
            // Must follow RefreshView, which resets the potential fills that this call then
            // adjusts. For example, 40 health with +15 previews 55.
            _healthView.SetPotentialAmount(hp + _potentialHealthChange);

            float stamina = PlayerController.CurrentStamina;
            _staminaView.RefreshView(stamina, _playerSettings.MaxStamina);
            // Visible while stamina is below max or changed since the last frame. When
            // regenerating to full, the bar stays visible in the frame it reaches max and starts
            // its delayed hide the next frame.
            _staminaView.SetVisibleAnimated(stamina < _playerSettings.MaxStamina || System.Math.Abs(_lastFrameStaminaValue - stamina) > float.Epsilon);
            _lastFrameStaminaValue = stamina;

            //set potential amounts
            for (int needType = 0; needType < playerNeedStates.Count; ++needType)
            {
                PlayerNeed currentNeedType = (PlayerNeed)needType;
                // Only needs 0 to 2 are seeded by Init, so a NeedStates list with more entries
                // throws here.
                float potentialStatChange = _potentialStatChanges[currentNeedType];
                float potentialValue = playerNeedStates[needType].CurrentAmount + potentialStatChange;

                _needViews[currentNeedType].SetPotentialAmount(potentialValue);
            }
            
            bool applyVignette = false;
            
            //apply HP vignette
            var currentHP = PlayerController.CurrentHealth;
            {
                // The target is max intensity below the threshold and min otherwise. MoveTowards
                // moves at most deltaTime per frame, so a swing from 0 to 1 takes one second.
                VignetteSettings hpVignetteSettings = _playerVisualSettings.HpVFXSettings;
                float targetIntensity = currentHP < hpVignetteSettings.AppearBelowThreshold ? hpVignetteSettings.MaxVignetteIntensity : hpVignetteSettings.MinVignetteIntensity;
                _currentHealthVignetteIntensity = Mathf.MoveTowards(_currentHealthVignetteIntensity, targetIntensity, Time.deltaTime);
                Shader.SetGlobalFloat(hpVignetteSettings.VignetteIntensityShaderProperty, _currentHealthVignetteIntensity);
                applyVignette = _currentHealthVignetteIntensity != 0.0f;
            }
            // Any nonzero HP intensity, even while fading out, counts as active and sends the need
            // vignettes down the fade-to-min branch.
            applyVignette = _currentHealthVignetteIntensity != 0.0f;
            if (!applyVignette)
            {
                // Only the first listed need below its threshold targets max; every later one
                // targets min. At most one need vignette grows at a time, with priority in
                // NeedVFXSettings order.
                bool firstVFXAlreadyActive = false;
                for (int i = 0; i < _playerVisualSettings.NeedVFXSettings.Length; ++i)
                {
                    var needVFXSettings = _playerVisualSettings.NeedVFXSettings[i];
                    VignetteSettings vignetteSettings = needVFXSettings.VignetteSettings;
                    // Reads the need's state by its enum value as an index into NeedStates.
                    float needValue = playerNeedStates[(int)needVFXSettings.TargetNeed].CurrentAmount;
                    float targetValue;
                    if (!firstVFXAlreadyActive && needValue < vignetteSettings.AppearBelowThreshold)
                    {
                        targetValue = vignetteSettings.MaxVignetteIntensity;
                        firstVFXAlreadyActive = true;
                    }
                    else
                    {
                        targetValue = vignetteSettings.MinVignetteIntensity;
                    }
                    
                    // The target is always the min or the max, so stepping by deltaTime and then
                    // clamping settles exactly on it instead of oscillating.
                    if (_needVFXIntensity[needVFXSettings.TargetNeed] < targetValue)
                    {
                        _needVFXIntensity[needVFXSettings.TargetNeed] += Time.deltaTime;
                    }
                    else if (_needVFXIntensity[needVFXSettings.TargetNeed] > targetValue)
                    {
                        _needVFXIntensity[needVFXSettings.TargetNeed] -= Time.deltaTime;
                    }

                    _needVFXIntensity[needVFXSettings.TargetNeed] = Mathf.Clamp(_needVFXIntensity[needVFXSettings.TargetNeed], 
                        vignetteSettings.MinVignetteIntensity, vignetteSettings.MaxVignetteIntensity);
                    Shader.SetGlobalFloat(needVFXSettings.VignetteSettings.VignetteIntensityShaderProperty, _needVFXIntensity[needVFXSettings.TargetNeed]);
                }
                //applied second so the hp overrides the needs
                applyVignette |= firstVFXAlreadyActive;
            }
            else
            {
                //fade in to minimal on other need vignette if they are not active so that when one vignette ends, the other can easily take over
                for (int i = 0; i < _playerVisualSettings.NeedVFXSettings.Length; ++i)
                {
                    var needVFXSettings = _playerVisualSettings.NeedVFXSettings[i];
                    VignetteSettings vignetteSettings = needVFXSettings.VignetteSettings;
                    
                    float targetValue = vignetteSettings.MinVignetteIntensity;
                    
                    // Uses the same step-and-clamp rule with min as the only target, so every need
                    // intensity heads to its minimum while HP owns the screen.
                    if (_needVFXIntensity[needVFXSettings.TargetNeed] < targetValue)
                    {
                        _needVFXIntensity[needVFXSettings.TargetNeed] += Time.deltaTime;
                    }
                    else if (_needVFXIntensity[needVFXSettings.TargetNeed] > targetValue)
                    {
                        _needVFXIntensity[needVFXSettings.TargetNeed] -= Time.deltaTime;
                    }

                    _needVFXIntensity[needVFXSettings.TargetNeed] = Mathf.Clamp(_needVFXIntensity[needVFXSettings.TargetNeed], 
                        vignetteSettings.MinVignetteIntensity, vignetteSettings.MaxVignetteIntensity);
                    Shader.SetGlobalFloat(needVFXSettings.VignetteSettings.VignetteIntensityShaderProperty, _needVFXIntensity[needVFXSettings.TargetNeed]);
                }
            }
            
            //apply vignette size
            {
                // The radius eases to max while any vignette counts as active and to min
                // otherwise, at deltaTime per frame. For needs, "active" means a need is below its
                // threshold, not that its intensity is nonzero.
                float targetSize = applyVignette ? _playerVisualSettings.MaxVignetteSize : _playerVisualSettings.MinVignetteSize;
                _currentVignetteSize = Mathf.MoveTowards(_currentVignetteSize, targetSize, Time.deltaTime);
                Shader.SetGlobalFloat(_playerVisualSettings.VignetteRadiusProperty, _currentVignetteSize);
            }
        }

        public static void SetPotentialHealthChange(float amount)
        {
            // Kept until cleared; each Update adds it to current health for the preview.
            _potentialHealthChange = amount;
        }

        public static void ClearPotentialHealthChange()
        {
            _potentialHealthChange = 0.0f;
        }

        public static void SetPotentialStatChange(PlayerNeed need, float amount)
        {
            // The indexer adds a missing key instead of throwing, but Update reads only the needs
            // present in NeedStates.
            _potentialStatChanges[need] = amount;
        }

        public static void ClearPotentialStatChange(PlayerNeed need)
        {
            _potentialStatChanges[need] = 0.0f;
        }

        public static void ClearAllPotentialStatChanges()
        {
            // Zeroes the needs with enum values 0 to 2, then the health offset.
            for (int i = 0; i < 3; ++i)
            {
                PlayerNeed need = (PlayerNeed)i;
                _potentialStatChanges[need] = 0.0f;
            }
            
            ClearPotentialHealthChange();
        }

        public static void OnHitBlinkHealth()
        {
            // Requires Init; before it, _healthView is still null.
            _healthView.OnHitBlink();
        }

        public static void DoBlinkStamina()
        {
            // Restarts the stamina flash, which cancels any flash already running.
            _staminaView.DoBlink();
        }
    }
}
