/*
 * Maps the player's temperature to visuals on each update. Init stores the visual settings and
 * curve and finds the state view, including inactive objects, so Update must not run before it.
 * Update evaluates the curve at the current temperature, lerps between the minimum and maximum
 * colorization radius and passes the result on. It then shows clothes protection times the warmth
 * multiplier plus world temperature. OnGUI prints the two inputs as debug labels.
 */
using System;
using MIVEREX.Items.Clothes;
using MIVEREX.Temperature;
using UnityEngine;

namespace MIVEREX.PlayerTemperature
{
    public static class PlayerTemperatureViewController
    {
        private static AnimationCurve transitionCurve;
        private static PlayerTemperatureBaseSettings.PlayerTemperatureSettings.PlayerTemperatureVisualSettings settings;

        private static PlayerTemperatureStateView _playerTemperatureStateView;

        public static void Init(PlayerTemperatureBaseSettings.PlayerTemperatureSettings.PlayerTemperatureVisualSettings tempSettings)
        {
            settings = tempSettings;
            transitionCurve = settings.CurveValues;
            _playerTemperatureStateView = UnityEngine.Object.FindObjectOfType<PlayerTemperatureStateView>(true);
        }

        public static void Update()
        {
            // Mathf.Lerp clamps its factor, so curve outputs beyond 0 to 1 still give a radius
            // within the two bounds.
            var _radius = Mathf.Lerp(settings.MinColorizationRadius, settings.MaxColorizationRadius, transitionCurve.Evaluate(PlayerTemperatureController.CurrentPlayerTemperature));
            PlayerTemperatureVisuals.SetVisuals(_radius);
            _playerTemperatureStateView.SetTempValue(PlayerTemperatureController.ClothesModifier * ClothesDatabase.WarmthOverallProtectionMultiplier + WorldTemperatureController.CurrentWorldTemperature);
        }

        public static void OnGUI()
        {
            GUILayout.Label($"Clothes mod: {PlayerTemperatureController.ClothesModifier}", ALVETRO.EditorGUI.DebugGUIResources.WhiteTextDarkBackground40);
            GUILayout.Label($"World temp: {WorldTemperatureController.CurrentWorldTemperature}", ALVETRO.EditorGUI.DebugGUIResources.WhiteTextDarkBackground40);
        }
    }
}
