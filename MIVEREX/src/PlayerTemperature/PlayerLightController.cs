/*
 * Fades the player's character light to the intensity and color configured for the current day
 * period, and turns it off while the player is inside an interior. The controller listens for a
 * day period starting and for the interior state changing. Both go through one handler, which
 * stops any running fade before it turns the light off or starts a new two-second fade.
 */
using ALVETRO;
using MIVEREX.DayNightCycle;
using MIVEREX.Interior;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.PlayerTemperature
{
    using Time = UnityEngine.Time;
    public class PlayerLightController : MonoBehaviour
    {
        [SerializeField] private Light characterLight;

        private float _baseLightIntensity;
        private DayNightCycleSettings _settings;

        private void Awake()
        {
            // Configured intensities act as multipliers of this starting value, so a base of 2
            // with a multiplier of 0.5 fades to 1.
            _baseLightIntensity = characterLight.intensity;
            _settings = BaseSettings<DayNightCycleBaseSettings, DayNightCycleSettings>.Settings;
        }

        private void Start()
        {
            DayNightCycleController.OnDayPeriodStarted.AddListener(OnDayPeriodStarted);
            InteriorController.PlayerInteriorStateChanged.AddListener(OnInteriorStateChanged);
        }

        private void OnDestroy()
        {
            DayNightCycleController.OnDayPeriodStarted.RemoveListener(OnDayPeriodStarted);
            InteriorController.PlayerInteriorStateChanged.RemoveListener(OnInteriorStateChanged);
        }

        private void OnInteriorStateChanged(bool isInInterior, InteriorEffect interiorEffect)
        {
            // Re-evaluates the current period so that leaving an interior restores the light.
            OnDayPeriodStarted(DayNightCycleController.GetCurrentDayPeriod());
        }

        private void OnDayPeriodStarted(DayPeriod period)
        {
            // Stops any fade still running so that two fades never write the light at the same
            // time.
            StopAllCoroutines();
            if (InteriorController.IsInsideInterior)
            {
                characterLight.intensity = 0f;
                characterLight.enabled = false;
                return;
            }    
            // If no entry matches the period, the light keeps whatever state it already has.
            foreach (var timeOfDaySettings in _settings.TimesOfDaySettings)
            {
                if (timeOfDaySettings.TimeOfDay == period)
                {
                    StartCoroutine(ChangeCharacterLightSettings(timeOfDaySettings.CharacterLightIntensity, timeOfDaySettings.CharacterLightColor));
                    return;
                }
            }
        }

        private IEnumerator ChangeCharacterLightSettings(float targetIntensity, Color targetColor)
        {
            var time = 0f;
            var duration = 2f;

            var startIntensity = characterLight.intensity;
            var startColor = characterLight.color;

            characterLight.enabled = true;

            while (time < duration)
            {
                // MoveTowards caps time at the duration, so the last frame lerps at exactly 1.
                time = Mathf.MoveTowards(time, duration, Time.deltaTime);

                characterLight.intensity = Mathf.Lerp(startIntensity, _baseLightIntensity * targetIntensity, time / duration);
                characterLight.color = Color.Lerp(startColor, targetColor, time / duration);

                yield return null;
            }

            // The light is disabled only when the fade ends at zero intensity.
            characterLight.enabled = characterLight.intensity > 0;
        }

    }
}
