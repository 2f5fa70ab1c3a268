using MIVEREX.SaveLoading;

namespace MIVEREX.Time
{
    /// <summary>
    /// The game clock every gameplay rate multiplies by. It runs from StartTimer on, stands still
    /// while the game is paused, and is scaled by SetTimeScale. Pause and scale are logical only:
    /// the engine's Time.timeScale is left alone, so UI animations keep running.
    /// </summary>
    public static class GameTimeController
    {
        public class GameTimeState : ALVETRO.ModuleState
        {
            public bool GamePaused;
            public bool TimerStarted;
            public float TimeScale = 1f;
            public float GameTime;
            public float DeltaTime;
        }

        public static readonly ALVETRO.Event OnGamePaused = new ALVETRO.Event();
        public static readonly ALVETRO.Event OnGameResumed = new ALVETRO.Event();

        public static GameTimeState ModuleState { get; } = new GameTimeState();

        /// <summary>
        /// This frame's game delta: 0 before StartTimer and while paused.
        /// </summary>
        public static float DeltaTime => ModuleState.DeltaTime;

        public static float GetGameTime() => ModuleState.GameTime;

        public static void Preinit()
        {
            SaveLoadingController.RegisterModule(typeof(GameTimeController), new SaveLoadingModule
            {
                SaveDataType = typeof(GameTimeSaveData),
                PerformSave = () => new GameTimeSaveData { gameTime = ModuleState.GameTime }
            });
        }

        /// <summary>
        /// Null save data starts a new game at game time 0.
        /// </summary>
        public static void Init(GameTimeSaveData saveData)
        {
            ModuleState.GameTime = saveData?.gameTime ?? 0f;
            ModuleState.DeltaTime = 0f;
            ModuleState.TimeScale = 1f;
            ModuleState.TimerStarted = false;
            ModuleState.GamePaused = false;
        }

        public static void StartTimer()
        {
            ModuleState.TimerStarted = true;
        }

        /// <summary>
        /// Call first thing every frame, before anything reads the time.
        /// </summary>
        public static void UpdateGameTime()
        {
            ModuleState.DeltaTime = ModuleState.TimerStarted && !ModuleState.GamePaused
                ? UnityEngine.Time.deltaTime * ModuleState.TimeScale
                : 0f;
            ModuleState.GameTime += ModuleState.DeltaTime;
        }

        public static void LateUpdate()
        {
            // Nothing is deferred to the end of the frame: pause, scale and skips apply at once.
        }

        /// <summary>
        /// A flag, not a counter: one ResumeGame lifts any number of pauses, and a resume without a
        /// pause does nothing. The events fire only when the flag changes.
        /// </summary>
        public static void PauseGame()
        {
            ModuleState.DeltaTime = 0f;

            if (ModuleState.GamePaused)
            {
                return;
            }

            ModuleState.GamePaused = true;
            OnGamePaused.Invoke();
        }

        public static void ResumeGame()
        {
            if (!ModuleState.GamePaused)
            {
                return;
            }

            ModuleState.GamePaused = false;
            OnGameResumed.Invoke();
        }

        public static void SetTimeScale(float scale)
        {
            ModuleState.TimeScale = scale;
        }

        /// <summary>
        /// Moves game time forward at once, for example while the player sleeps.
        /// </summary>
        public static void SkipGameTime(float seconds)
        {
            ModuleState.GameTime += seconds;
        }

        /// <summary>
        /// ModuleState.ClearAll resets only properties, so the state's fields are reset here.
        /// </summary>
        public static void Deinit()
        {
            ModuleState.DeltaTime = 0f;
            ModuleState.TimeScale = 1f;
            ModuleState.TimerStarted = false;
            ModuleState.GamePaused = false;

            OnGamePaused.Clear();
            OnGameResumed.Clear();
        }
    }
}
