/*
 * Blends four post-processing volumes (day, dusk, night, interior) to match the player's location
 * and the time of day. Start sets the weights at once from InteriorController and the current day
 * period. StartVolumeUpdateRoutine fades them to the same targets over lerpDuration. Separately,
 * SetVolumeWeight records per-period overrides that LateUpdate applies every frame, and the
 * inspector buttons set all four weights directly.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using MIVEREX.Time;
using MIVEREX.Interior;


namespace MIVEREX.DayNightCycle
{
    public class PostProcessController : MonoBehaviour
    {
        [SerializeField] private Volume dayVolume;
        [SerializeField] private Volume duskVolume;
        [SerializeField] private Volume nightVolume;
        [SerializeField] private Volume interiorVolume;

        [SerializeField] private float lerpDuration = 3f;

        /// <summary>
        /// Per-period weight overrides; entries are never removed, so each keeps being applied in
        /// LateUpdate until replaced.
        /// </summary>
        private Dictionary<DayPeriod, float> weightsToChange = new();

        /// <summary>
        /// The running fade, if any, so a new fade can stop it before starting.
        /// </summary>
        private Coroutine changeVolumeRoutine;

        private void Awake()
        {

        }

        private void Start()
        {
            bool isInsideInterior = InteriorController.IsInsideInterior;
            DayPeriod currentDayPeriod = DayNightCycleController.GetCurrentDayPeriod();

            // Inside, only the interior volume shows; outside, the volume matching the current
            // period gets 1 and the rest 0.
            if (isInsideInterior)
            {               
                interiorVolume.weight = 1;
                dayVolume.weight = 0;
                nightVolume.weight = 0;
                duskVolume.weight = 0;
            }
            else
            {
                interiorVolume.weight = 0;
                dayVolume.weight = currentDayPeriod == DayPeriod.Day ? 1 : 0;
                nightVolume.weight = currentDayPeriod == DayPeriod.Night ? 1 : 0;
                duskVolume.weight = currentDayPeriod == DayPeriod.Dusk ? 1 : 0;
            }
        }

        private void OnDestroy()
        {
            
        }

        private void StartVolumeUpdateRoutine()
        {
            // Stopping the old fade keeps two coroutines from writing the weights at once; the new
            // fade starts from wherever the old one left them.
            if (changeVolumeRoutine != null)
            {
                StopCoroutine(changeVolumeRoutine);
                changeVolumeRoutine = null;
            }
            bool isInsideInterior = InteriorController.IsInsideInterior;
            DayPeriod currentDayPeriod = DayNightCycleController.GetCurrentDayPeriod();
            if (isInsideInterior)
            {
                changeVolumeRoutine = StartCoroutine(ChangeVolumeRoutine(0, 0, 0, 1));
            }
            else
            {
                changeVolumeRoutine = StartCoroutine(ChangeVolumeRoutine(
                currentDayPeriod == DayPeriod.Day ? 1 : 0,
                currentDayPeriod == DayPeriod.Night ? 1 : 0,
                currentDayPeriod == DayPeriod.Dusk ? 1 : 0,
                0
                ));
            }
        }

        private IEnumerator ChangeVolumeRoutine(float targetDayWeight, float targetNightWeight, float targetDuskWeight, float targetInteriorWeight)
        {
            float time = 0f;
            float startDayWeight = dayVolume.weight;
            float startNightWeight = nightVolume.weight;
            float startDuskVolumeWeight = duskVolume.weight;
            float startInteriorWeight = interiorVolume.weight;

            while (time < lerpDuration)
            {
                // MoveTowards clamps time at lerpDuration, so the last step lands on t = 1
                // exactly: with lerpDuration 3 and a delta of 0.5, the first frame gives t ≈ 0.167
                // and a 0-to-1 weight of about 0.167. If lerpDuration is 0 or less the loop never
                // runs and the weights stay as they were.
                time = Mathf.MoveTowards(time, lerpDuration, GameTimeController.DeltaTime);
                float t = time / lerpDuration;

                dayVolume.weight = Mathf.Lerp(startDayWeight, targetDayWeight, t);
                nightVolume.weight = Mathf.Lerp(startNightWeight, targetNightWeight, t);
                duskVolume.weight = Mathf.Lerp(startDuskVolumeWeight, targetDuskWeight, t);
                interiorVolume.weight = Mathf.Lerp(startInteriorWeight, targetInteriorWeight, t);

                yield return null;
            }
        }

        public void SetVolumeWeights(float dayWeight, float nightWeight, float duskWeight, float interiorWeight)
        {
            dayVolume.weight = dayWeight;
            nightVolume.weight = nightWeight;
            duskVolume.weight = duskWeight;
            interiorVolume.weight = interiorWeight;
        }

        void LateUpdate()
        {
            // Runs after Update and coroutines, so these overrides replace weights written earlier
            // in the frame; a weight of 0 also disables the volume.
            foreach (var (dayPeriod, weight) in weightsToChange)
            {
                var volume = GetVolumeForDayPeriod(dayPeriod);
                volume.weight = weight;
                volume.enabled = weight > 0;
            }
        }

        private Volume GetVolumeForDayPeriod(DayPeriod period)
        {
            // Values outside the four named periods map to null.
            return period switch
            {
                DayPeriod.Day => dayVolume,
                DayPeriod.Dusk => duskVolume,
                DayPeriod.Night => nightVolume,
                DayPeriod.Interior => interiorVolume,
                _ => null
            };
        }

        public void SetVolumeWeight(DayPeriod period, float weight)
        {
            weightsToChange[period] = weight;
        }

        /// <summary>
        /// Sets the override to 0 rather than removing it, so LateUpdate keeps that volume at zero
        /// weight and disabled.
        /// </summary>
        public void ResetVolumeWeight(DayPeriod period)
        {
            SetVolumeWeight(period, 0f);
        }

        /// <summary>
        /// Inspector buttons for previewing each look; they write weights directly, with no fade.
        /// </summary>
        [Button]
        private void SetDay()
        {
            SetVolumeWeights(1, 0f, 0f, 0f);
        }

        [Button]
        private void SetNight()
        {
            SetVolumeWeights(0f, 1f, 0f, 0f);
        }

        [Button]
        private void SetDusk()
        {
            SetVolumeWeights(0f, 0f, 1f, 0f);
        }

        [Button]
        private void SetInterior()
        {
            SetVolumeWeights(0f, 0f, 0f, 1f);
        }
    }

    /// <summary>
    /// Interior sits beside the times of day so it can key the interior volume in the same lookups.
    /// </summary>
    public enum DayPeriod
    {
        Day,
        Dusk,
        Night,
        Interior
    }
}
