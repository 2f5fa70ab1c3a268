/*
 * Keeps the set of one-time hint triggers whose hints have all been shown, and persists that set
 * through the save system. Preinit registers a save module that copies the set into
 * ConditionedHitsSaveData. Init reloads the set from saved data, then initializes each database
 * trigger not in it and hooks its last-hint event. Deinit tears all triggers down. Registration
 * and lookup use the same type key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIVEREX.SaveLoading;

namespace MIVEREX.ConditionedHintsWrapper
{
    [Serializable]
    public class ConditionedHitsSaveData : ISaveData
    {
        public List<string> SeenOneTimeHints = new(16);
    }

    public static class ConditionedHitsController
    {
        #region Private Fields

        /// <summary>
        /// GUIDs of one-time triggers that have shown their last hint. The save callback and Init
        /// both use this set.
        /// </summary>
        private static readonly HashSet<string> _seenOneTimeHints = new(16);

        #endregion

        #region Public Methods

        public static void Preinit()
        {
            SaveLoadingController.RegisterModule(
                typeof(ConditionedHitsController),
                new SaveLoadingModule
                {
                    SaveDataType = typeof(ConditionedHitsSaveData),
                    PerformSave = () =>
                    {
                        // ToList fills the List field declared by the save data type with the
                        // GUIDs current at save time.
                        var cloneSaveData = new ConditionedHitsSaveData
                        {
                            SeenOneTimeHints = _seenOneTimeHints.ToList()
                        };

                        return cloneSaveData;
                    },
                }
            );
        }

        public static void Init()
        {
            // Cleared first so that Init, whether called again or run with no saved data, does not
            // keep GUIDs from an earlier session.
            _seenOneTimeHints.Clear();

            if (SaveLoadingController.TryDeserializeAndGetModuleSaveData(
                typeof(ConditionedHitsController),
                out ConditionedHitsSaveData saveData
            ))
            {
                foreach (string seenHint in saveData.SeenOneTimeHints)
                {
                    _seenOneTimeHints.Add(seenHint);
                }
            }

            foreach (ConditionedHintTrigger trigger in ConditionedHintsDatabase.ConditionedHintTriggers)
            {
                // Triggers already retired in an earlier save are neither initialized nor hooked,
                // so their hints never show again.
                if (_seenOneTimeHints.Contains(trigger.GUID))
                {
                    continue;
                }

                trigger.Init();

                // When a one-time trigger hands out its last hint, it unsubscribes itself and its
                // GUID is recorded so the next save includes it. Repeatable triggers ignore the
                // event. The base Deinit removes this listener again by clearing the event.
                trigger.OnLastHintTriggered.AddVoidListener(() =>
                {
                    if (trigger.IsOneTime)
                    {
                        trigger.Deinit();
                        _seenOneTimeHints.Add(trigger.GUID);
                    }
                });
            }
        }

        /// <summary>
        /// Calls Deinit on every trigger, including ones Init skipped as already seen.
        /// PlayerRespawnHintTrigger guards against this with its own flag.
        /// </summary>
        public static void Deinit()
        {
            foreach (ConditionedHintTrigger trigger in ConditionedHintsDatabase.ConditionedHintTriggers)
            {
                trigger.Deinit();
            }
        }

        #endregion
    }
}
