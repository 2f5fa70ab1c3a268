/*
 * Holds the list of sound-effect triggers as a singleton asset created from the editor menu; the
 * static SfxEventTriggers property exposes that list through Instance for the events controller to
 * filter by day.
 */
using ALVETRO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.DayNightCycle.Events
{
    [CreateAssetMenu(fileName = "DayNightCycleEventsDatabase", menuName = "Modules/DayNightCycle/EventsDatabase")]
    public class DayNightCycleEventsDatabase : ScriptableSingleton<DayNightCycleEventsDatabase>
    {
        [SerializeField] private List<DayNightCycleSfxEventTrigger> sfxEventTriggers;

        public static IEnumerable<DayNightCycleSfxEventTrigger> SfxEventTriggers => Instance.sfxEventTriggers;
    }
}
