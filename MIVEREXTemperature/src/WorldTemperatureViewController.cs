/*
 * Keeps the scene's temperature and snowstorm presentation in step with
 * WorldTemperatureController. Init must run first: it reads the controller's settings, collects
 * every WorldTemperatureStateView (inactive ones included) and the first SnowstormView, and
 * subscribes to the snowstorm activation and deactivation events. Update pushes the current world
 * temperature to each collected view on every call. The snowstorm handlers set particle intensity
 * from the settings and start, resume or pause the looped ambience.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Sound;
using UnityEngine;

namespace MIVEREX.Temperature
{
    public static class WorldTemperatureViewController
    {
        private static WorldTemperatureSettings _settings = null;
        private static List<WorldTemperatureStateView> _temperatureStateViews = new(8);
        private static SnowstormView _snowstormView = null;
        
        public static void Init()
        {
            _settings = WorldTemperatureController.Settings;

            var temperatureStateViews = UnityEngine.Object.FindObjectsByType<WorldTemperatureStateView>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            // Cleared before refilling, so calling Init again does not add the same views twice.
            _temperatureStateViews.Clear();
            _temperatureStateViews.AddRange(temperatureStateViews);
            
            // Every snowstorm method below drives only this one view.
            _snowstormView = UnityEngine.Object.FindFirstObjectByType<SnowstormView>();
            
            WorldTemperatureController.OnSnowstormActivated.AddListener(OnSnowstormActivated);
            WorldTemperatureController.OnSnowstormDeactivated.AddVoidListener(OnSnowstormDeactivated);
        }

        public static void Deinit()
        {
            
        }

        public static void Update()
        {
            foreach (WorldTemperatureStateView temperatureStateView in _temperatureStateViews)
            {
                temperatureStateView.SetTempValue(WorldTemperatureController.CurrentWorldTemperature);
            }
        }

        public static void ToggleSnowstormVisualsAndAudio(bool enabled)
        {
            _snowstormView.SetParticlesEnabled(enabled);

            if (enabled)
            {
                // Re-enabling pauses the ambience first, then reapplies particle and audio state
                // for the current snowstorm status, so a storm whose level plays ambient audio
                // resumes it.
                SoundController.PauseSpecificAudio(SoundDatabase.SnowstormAmbienceSettings);
                
                if (WorldTemperatureController.IsAnySnowstormActive)
                    OnSnowstormActivated(WorldTemperatureController.CurrentSnowstormLevel);
                else 
                    OnSnowstormDeactivated();
            }
            else
            {
                SoundController.PauseSpecificAudio(SoundDatabase.SnowstormAmbienceSettings);
            }
        }
        
        private static void OnSnowstormActivated(int level)
        {
            // The level picks per-level settings: ParticleIntensity drives the particles and
            // PlaysAmbientAudio decides the sound.
            var snowstormEventSettings = _settings.GetSnowstormEventSettings(level);
            _snowstormView.SetParticleSettings(snowstormEventSettings.ParticleIntensity);

            if (snowstormEventSettings.PlaysAmbientAudio)
            {
                // A loop that has started before is resumed instead of being restarted from the
                // beginning.
                if (SoundController.HasSoundStarted(SoundDatabase.SnowstormAmbienceSettings))
                {
                    SoundController.ResumeSpecificAudio(SoundDatabase.SnowstormAmbienceSettings);
                }
                else
                {
                    SoundController.PlaySoundInLoop(SoundDatabase.SnowstormAmbienceSettings);
                }
            }
            else
            {
                SoundController.PauseSpecificAudio(SoundDatabase.SnowstormAmbienceSettings);
            }
        }
        
        private static void OnSnowstormDeactivated()
        {
            // Deactivation drops the particles to the baseline intensity instead of switching them
            // off.
            _snowstormView.SetParticleSettings(_settings.BaselineParticleIntensity);
            SoundController.PauseSpecificAudio(SoundDatabase.SnowstormAmbienceSettings);
        }
    }
}
