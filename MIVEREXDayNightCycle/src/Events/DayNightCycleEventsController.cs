/*
 * Schedules each sound-effect trigger for the current day and raises OnSfxEventFired when the time
 * of day reaches it. Init clears any pending waits and schedules triggers for
 * DayNightCycleController.CurrentDay. It then subscribes so that each new day schedules its own
 * triggers. Deinit stops pending waits and clears the event's listeners. Each trigger waits in a
 * coroutine that polls the time, kept in a shared list so it can be stopped.
 */
using ALVETRO;
using MIVEREX.Game;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MIVEREX.DayNightCycle.Events
{
    public static class DayNightCycleEventsController
    {
        public static readonly Event<DayNightCycleSfxEventTrigger> OnSfxEventFired = new(false);

        /// <summary>
        /// Handles of pending trigger coroutines; finished ones stay listed until Init or Deinit
        /// clears the list.
        /// </summary>
        private static readonly List<Coroutine> _awaitingEventTriggers = new(8);

        public static void Init()
        {
            // Stopping earlier waits first keeps a repeated Init from firing the same trigger
            // twice.
            foreach (var coroutine in _awaitingEventTriggers)
            {
                CoroutineUtility.StopRoutine(coroutine);
            }
            _awaitingEventTriggers.Clear();

            WaitEventForTheDay(DayNightCycleController.CurrentDay);

            DayNightCycleController.OnNewDayStarted.AddListener(OnNewDayStarted);
        }

        public static void Deinit()
        {
            foreach (var coroutine in _awaitingEventTriggers)
            {
                CoroutineUtility.StopRoutine(coroutine);
            }
            _awaitingEventTriggers.Clear();
            
            OnSfxEventFired.Clear();
        }

        public static void WaitEventForTheDay(int currentDay)
        {
            var currentTime = DayNightCycleController.GetTimeInCurrentDay();
            // Triggers already passed today are skipped: at time 10, a trigger at 12 is scheduled,
            // one at 5 is not, and one at exactly 10 is kept.
            var eventsToTrigger = DayNightCycleEventsDatabase.SfxEventTriggers
                .Where(trigger => trigger.Day == currentDay && trigger.Time >= currentTime);

            foreach (var eventToTrigger in eventsToTrigger)
            {
                var coroutine = CoroutineUtility.StartRoutine(C_FireSfxEventOnTimeOfDay(eventToTrigger));
                _awaitingEventTriggers.Add(coroutine);
            }
        }

        private static IEnumerator C_FireSfxEventOnTimeOfDay(DayNightCycleSfxEventTrigger sfxEventTrigger)
        {
            // Checked once per frame, so the event fires on the first frame at or after the
            // trigger time.
            while (DayNightCycleController.GetTimeInCurrentDay() < sfxEventTrigger.Time)
            {
                yield return null;
            }

            OnSfxEventFired?.Invoke(sfxEventTrigger);
        }

        private static void OnNewDayStarted(int day)
        {
            WaitEventForTheDay(day);
        }
    }

    [System.Serializable]
    public class DayNightCycleSfxEventTrigger
    {
        [SerializeField] private int day;
        [SerializeField] private float time;
        [SerializeField] private AudioClipSettings audioClip;
        [SerializeField, LocalizationKeyReference] private string hintTextKey;

        public int Day => day;
        public float Time => time;
        public AudioClipSettings AudioClip => audioClip;
        /// <summary>
        /// Resolved through localization on every access rather than stored.
        /// </summary>
        public string HintText => Localization.LocalizationController.GetLocalizedString(hintTextKey);
    }
}
