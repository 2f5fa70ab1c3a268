using System;
using MIVEREX.Currency;
using MIVEREX.DayNightCycle;
using MIVEREX.SaveLoading;

namespace MIVEREX.SurvivedStreak
{
    [Serializable]
    public class SurvivedStreakSaveData : ISaveData
    {
        public int DaysSurvivedInARow;
        public int LastDayRecord;
        public int LastCountedDay;
    }

    /// <summary>
    /// Counts the days survived in a row: each new day adds one and pays the reward, a death
    /// (ResetStreak) starts over; the best run is kept as the record.
    /// </summary>
    public static class SurvivedStreakController
    {
        public struct SurvivalStreakInfo
        {
            public CurrencyType RewardCurrencyType;
            public int RewardCurrencyAmount;
            public bool IsRecord;
        }

        public static readonly ALVETRO.Event<SurvivalStreakInfo> OnSurvivalStreak = new ALVETRO.Event<SurvivalStreakInfo>(false);

        private static SurvivedStreakSettings _settings;
        private static SurvivedStreakSaveData _state = new SurvivedStreakSaveData();

        public static int DaysSurvivedInARow => _state.DaysSurvivedInARow;
        public static int LastDayRecord => _state.LastDayRecord;

        public static void Preinit()
        {
            var module = new SaveLoadingModule();
            module.SaveDataType = typeof(SurvivedStreakSaveData);
            module.PerformSave = () => new SurvivedStreakSaveData
            {
                DaysSurvivedInARow = _state.DaysSurvivedInARow,
                LastDayRecord = _state.LastDayRecord,
                LastCountedDay = _state.LastCountedDay
            };
            SaveLoadingController.RegisterModule(typeof(SurvivedStreakController), module);
        }

        /// <summary>
        /// Listeners subscribe before Init, so Init keeps the event.
        /// </summary>
        public static void Init(SurvivedStreakSettings settings)
        {
            _settings = settings;
            _state = SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(SurvivedStreakController), out SurvivedStreakSaveData saveData)
                ? saveData
                : new SurvivedStreakSaveData();

            DayNightCycleController.OnNewDayStarted.AddListener(OnNewDayStarted);
        }

        public static void Deinit()
        {
            DayNightCycleController.OnNewDayStarted.RemoveListener(OnNewDayStarted);
            OnSurvivalStreak.Clear();
        }

        /// <summary>
        /// The player died: the run starts over from the current day.
        /// </summary>
        public static void ResetStreak()
        {
            _state.DaysSurvivedInARow = 0;
        }

        private static void OnNewDayStarted(int day)
        {
            // A day reached again (time set back) is not counted twice.
            if (day <= _state.LastCountedDay) return;
            _state.LastCountedDay = day;

            _state.DaysSurvivedInARow++;
            bool isRecord = _state.DaysSurvivedInARow > _state.LastDayRecord;
            if (isRecord) _state.LastDayRecord = _state.DaysSurvivedInARow;

            OnSurvivalStreak.Invoke(new SurvivalStreakInfo
            {
                RewardCurrencyType = _settings.RewardCurrencyType,
                RewardCurrencyAmount = _settings.RewardCurrencyAmount,
                IsRecord = isRecord
            });
        }
    }
}
