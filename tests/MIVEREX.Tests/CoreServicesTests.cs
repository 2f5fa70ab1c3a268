using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALVETRO;
using MIVEREX;
using MIVEREX.Localization;
using MIVEREX.SaveLoading;
using MIVEREX.Sound;
using MIVEREX.Time;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using InputRegion = MIVEREX.Input.InputRegion;

/// <summary>
/// Saving, game time, localization, sound and input, started with GlobalDispatcher.Start's calls for
/// them, in its order, on the shipped data/ and a fresh save folder.
/// </summary>
public class CoreServicesTests : IDisposable
{
    [Serializable]
    private class ProbeSaveData : ISaveData
    {
        public List<string> names = new List<string>();
        public Vector3 position;
    }

    private readonly string _saveFolder = Path.Combine(Path.GetTempPath(), "miverex-core-" + Guid.NewGuid().ToString("N"));

    public CoreServicesTests()
    {
        Engine.Reset();
        Engine.PersistentDataPath = _saveFolder;
        StartServices();
    }

    public void Dispose()
    {
        StopServices();
        Engine.Reset();
        if (Directory.Exists(_saveFolder))
        {
            Directory.Delete(_saveFolder, true);
        }
    }

    private static void StartServices()
    {
        GlobalSaveData.Init();
        SaveLoadingController.Init();
        LocalizationController.Init();
        MIVEREX.Input.Init(InputBaseSettings.Settings);
        SoundController.Init();
        GameTimeController.Preinit();
    }

    private static void StopServices()
    {
        GameTimeController.Deinit();
        SoundController.Deinit();
        MIVEREX.Input.Deinit();
        LocalizationController.Deinit();
    }

    /// <summary>
    /// One engine frame, then the game clock's tick as MainSceneDispatcher.Update does it.
    /// </summary>
    private static void Frames(int count, float deltaTime)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame(deltaTime);
            GameTimeController.UpdateGameTime();
        }
    }

    private static void RegisterProbe(Func<ISaveData> performSave)
    {
        SaveLoadingController.RegisterModule(typeof(CoreServicesTests), new SaveLoadingModule
        {
            SaveDataType = typeof(ProbeSaveData),
            PerformSave = performSave
        });
    }

    #region Saving

    [Fact]
    public void SavedModulesAreReadBackInANewStart()
    {
        Assert.True(SaveLoadingController.StartingNewSave);
        Assert.False(SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(GameTimeController), out ISaveData nothing));
        Assert.Null(nothing);

        GameTimeController.Init(null);
        GameTimeController.StartTimer();
        Frames(4, 0.25f);
        RegisterProbe(() => new ProbeSaveData { names = { "axe", "rope" }, position = new Vector3(1f, 2f, 3f) });
        SaveLoadingController.SaveAllModules();
        Assert.True(SaveLoadingController.StartingNewSave);

        StopServices();
        StartServices();
        RegisterProbe(() => null);

        Assert.False(SaveLoadingController.StartingNewSave);
        Assert.True(SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(GameTimeController), out var gameTimeSaveData));
        GameTimeController.Init(gameTimeSaveData as GameTimeSaveData);
        Assert.Equal(1f, GameTimeController.GetGameTime(), 3);

        Assert.True(SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(CoreServicesTests), out ProbeSaveData probe));
        Assert.Equal(new[] { "axe", "rope" }, probe.names);
        Assert.Equal(new Vector3(1f, 2f, 3f), probe.position);
    }

    [Fact]
    public void AModuleThatReturnsNothingKeepsItsStoredData()
    {
        RegisterProbe(() => new ProbeSaveData { names = { "first" } });
        SaveLoadingController.SaveAllModules();
        RegisterProbe(() => null);
        SaveLoadingController.SaveAllModules();

        StopServices();
        StartServices();
        RegisterProbe(() => null);

        Assert.True(SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(CoreServicesTests), out ProbeSaveData probe));
        Assert.Equal(new[] { "first" }, probe.names);
    }

    [Fact]
    public void AnUnregisteredModuleOrAnotherTypeReadsNothing()
    {
        RegisterProbe(() => new ProbeSaveData());
        SaveLoadingController.SaveAllModules();
        StopServices();
        StartServices();

        Assert.False(SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(CoreServicesTests), out ISaveData unregistered));
        Assert.Null(unregistered);

        RegisterProbe(() => null);
        Assert.False(SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(CoreServicesTests), out GameTimeSaveData wrongType));
        Assert.Null(wrongType);
    }

    #endregion

    #region Game time

    [Fact]
    public void GameTimeAdvancesOnlyOnceStartedAndStandsStillWhilePaused()
    {
        int paused = 0, resumed = 0;
        GameTimeController.OnGamePaused.AddVoidListener(() => paused++);
        GameTimeController.OnGameResumed.AddVoidListener(() => resumed++);
        GameTimeController.Init(null);

        Frames(3, 0.5f);
        Assert.Equal(0f, GameTimeController.GetGameTime());

        GameTimeController.StartTimer();
        Frames(2, 0.5f);
        Assert.Equal(1f, GameTimeController.GetGameTime(), 3);
        Assert.Equal(0.5f, GameTimeController.DeltaTime, 3);

        GameTimeController.PauseGame();
        GameTimeController.PauseGame();
        Frames(2, 0.5f);
        Assert.True(GameTimeController.ModuleState.GamePaused);
        Assert.Equal(0f, GameTimeController.DeltaTime);
        Assert.Equal(1f, GameTimeController.GetGameTime(), 3);

        GameTimeController.ResumeGame();
        GameTimeController.ResumeGame();
        Frames(1, 0.5f);
        Assert.Equal(1.5f, GameTimeController.GetGameTime(), 3);
        Assert.Equal((1, 1), (paused, resumed));
    }

    [Fact]
    public void TimeScaleAndSkipMoveOnlyGameTime()
    {
        GameTimeController.Init(new GameTimeSaveData { gameTime = 100f });
        GameTimeController.StartTimer();

        GameTimeController.SetTimeScale(0f);
        Frames(2, 0.5f);
        Assert.Equal(100f, GameTimeController.GetGameTime(), 3);
        Assert.Equal(1f, UnityEngine.Time.timeScale);

        GameTimeController.SetTimeScale(2f);
        Frames(1, 0.5f);
        GameTimeController.SkipGameTime(60f);
        Assert.Equal(161f, GameTimeController.GetGameTime(), 3);
    }

    [Fact]
    public void DeinitLiftsThePauseAndDropsTheListeners()
    {
        int paused = 0;
        GameTimeController.OnGamePaused.AddVoidListener(() => paused++);
        GameTimeController.Init(null);
        GameTimeController.PauseGame();

        GameTimeController.Deinit();
        GameTimeController.PauseGame();

        Assert.True(GameTimeController.ModuleState.GamePaused);
        Assert.Equal(1, paused);
        GameTimeController.Deinit();
        Assert.False(GameTimeController.ModuleState.GamePaused);
    }

    #endregion

    #region Localization

    [Fact]
    public void KeysGiveTheirEnglishTextAndALanguageChangeIsAnnounced()
    {
        Assert.Equal("Backpack is full", LocalizationController.GetLocalizedString("HUD_NOTIFICATION_BACKPACK_FULL"));

        var announced = new List<string>();
        LocalizationController.OnLanguageChanged.AddListener(announced.Add);
        LocalizationController.SetLanguage("English");
        LocalizationController.SetLanguage("Deutsch");

        Assert.Equal(new[] { "Deutsch" }, announced);
        Assert.Equal("Deutsch", LocalizationController.CurrentLanguage);
        Assert.Equal("Backpack is full", LocalizationController.GetLocalizedString("HUD_NOTIFICATION_BACKPACK_FULL"));
    }

    [Fact]
    public void EmptyAndUnknownKeys()
    {
        Assert.Equal("", LocalizationController.GetLocalizedString(""));
        Assert.Equal("", LocalizationController.GetLocalizedString(null));
        Assert.Equal("NO_SUCH_KEY", LocalizationController.GetLocalizedString("NO_SUCH_KEY"));
    }

    [Fact]
    public void EveryKeyTheCodeNamesHasAText()
    {
        string[] keys =
        {
            "EQ_BACKPACK_RIGHT_BUTTON_CONSUME", "EQ_BACKPACK_RIGHT_BUTTON_USE",
            "HUD_CHARACTER_PROMPT_BUILD_PLACE", "HUD_CHARACTER_PROMPT_BUILD_CANCEL",
            "HUD_NOTIFICATION_ITEM_COLLECTED", "HUD_NOTIFICATION_ITEM_DISCOVERED", "HUD_NOTIFICATION_DELIVERY_POINT_FIXED",
            "HUD_NOTIFICATION_ITEM_BROKEN", "HUD_NOTIFICATION_BACKPACK_FULL", "HUD_NOTIFICATION_QUEST_DISCOVERED",
            "HUD_NOTIFICATION_QUEST_STARTED", "HUD_NOTIFICATION_QUEST_COMPLETED", "HUD_NOTIFICATION_OBJECTIVE_STARTED",
            "HUD_NOTIFICATION_DAYS_SURVIVED", "HUD_NOTIFICATION_DAYS_SURVIVED_HIGHEST_STREAK", "HUD_NOTIFICATION_NOTE_DISCOVERED",
            "HUD_NOTIFICATION_PHOTO_DISCOVERED", "HUD_NOTIFICATION_EXP_COLLECTED", "HUD_NOTIFICATION_CHARACTER_DISCOVERED",
            "HUD_NOTIFICATION_WAYPOINT_REACHED",
        };

        Assert.Empty(keys.Where(key => LocalizationController.GetLocalizedString(key) == key));
    }

    #endregion

    #region Sound

    /// <summary>
    /// The AudioSource the sound controller plays the given clip on.
    /// </summary>
    private static AudioSource SourceOf(MIVEREX.Game.AudioClipSettings settings) =>
        UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Single(source => source.clip == settings.Clip);

    [Fact]
    public void AManagedOneShotFinishesAtTheEndOfItsClip()
    {
        SoundController.PlayOneTimeSound2DManaged(SoundDatabase.ButtonClickSettings);
        SoundController.PlayingSoundState state = SoundController.PlayOneTimeSound2DManaged(SoundDatabase.LowStaminaSettings);

        Assert.False(state.finished);
        Assert.True(state.source.isPlaying);
        Frames(5, 0.1f);
        Assert.False(state.finished);
        Frames(7, 0.1f);
        Assert.True(state.finished);
    }

    [Fact]
    public void MissingSettingsPlayNothing()
    {
        SoundController.PlayOneTimeSound(null, Vector3.zero, 1.1f);
        SoundController.PlayOneTimeSound2D(null);
        SoundController.PlaySoundInLoop(null);

        Assert.Null(SoundController.PlayOneTimeSound2DManaged(null));
        Assert.Null(SoundController.PlayOneTimeSound2DManaged(new MIVEREX.Game.AudioClipSettings()));
        Assert.False(SoundController.HasSoundStarted(null));
    }

    [Fact]
    public void ALoopFadesInPausesResumesAndStopsWithItsFadeOut()
    {
        var music = SoundDatabase.MusicSettings;
        SoundController.PlaySoundInLoop(music);
        SoundController.PlaySoundInLoop(music);
        AudioSource source = SourceOf(music);

        Frames(30, 0.1f);
        Assert.True(source.isPlaying);
        Assert.Equal(music.BaseVolume, source.volume, 3);

        SoundController.PauseSpecificAudio(music);
        Frames(2, 0.1f);
        Assert.False(source.isPlaying);
        Assert.True(SoundController.HasSoundStarted(music));
        SoundController.PlaySoundInLoop(music);
        Assert.True(source.isPlaying);

        bool stopped = false;
        CoroutineUtility.StartRoutine(SoundController.StopSound(music, false, () => stopped = true));
        Assert.False(SoundController.HasSoundStarted(music));
        Frames(5, 0.1f);
        Assert.False(stopped);
        Assert.True(source.isPlaying);
        Frames(20, 0.1f);
        Assert.True(stopped);
        Assert.False(source.isPlaying);
    }

    [Fact]
    public void StoppingASoundThatIsNotPlayingCallsBackAtOnce()
    {
        bool stopped = false;
        CoroutineUtility.StartRoutine(SoundController.StopSound(SoundDatabase.CreditsMusic, true, () => stopped = true));

        Assert.True(stopped);
    }

    [Fact]
    public void MuteSilencesOnlyWhatRunsNow()
    {
        SoundController.PlaySoundInLoop(SoundDatabase.MusicSettings);
        SoundController.MuteAllRunningSounds();
        SoundController.PlaySoundInLoop(SoundDatabase.CreditsMusic);

        Assert.True(SourceOf(SoundDatabase.MusicSettings).mute);
        Assert.False(SourceOf(SoundDatabase.CreditsMusic).mute);
        SoundController.UnmuteAllSounds();
        Assert.False(SourceOf(SoundDatabase.MusicSettings).mute);
    }

    #endregion

    #region Input

    private class RegionProbe
    {
        public int Entered, Exited, Inputs;
        public bool SawInteraction;

        public InputRegionHandler Handler() => new InputRegionHandler
        {
            OnRegionEntered = () => Entered++,
            OnRegionExited = () => Exited++,
            HandleInput = actions =>
            {
                Inputs++;
                SawInteraction |= actions.Interaction.WasPressedThisFrame();
            }
        };
    }

    [Fact]
    public void OnlyTheTopRegionGetsInputAndPoppingItReturnsToTheOneBelow()
    {
        var main = new RegionProbe();
        var popup = new RegionProbe();
        MIVEREX.Input.RegisterRegionHandler(InputRegion.Main, main.Handler());
        MIVEREX.Input.RegisterRegionHandler(InputRegion.CookingMenu, popup.Handler());

        MIVEREX.Input.PushRegion(InputRegion.DynamicSystems);
        MIVEREX.Input.ControlScheme.Default.Interaction.StandInPress();
        MIVEREX.Input.DispatchInputToRegions();
        Assert.Equal((1, 0, 1, true), (main.Entered, main.Exited, main.Inputs, main.SawInteraction));

        MIVEREX.Input.PushRegion(InputRegion.CookingPopup);
        MIVEREX.Input.DispatchInputToRegions();
        Assert.Equal((1, 1, 1), (main.Entered, main.Exited, main.Inputs));
        Assert.Equal((1, 1), (popup.Entered, popup.Inputs));

        MIVEREX.Input.RemoveRegion(InputRegion.CookingMenu);
        MIVEREX.Input.DispatchInputToRegions();
        Assert.Equal((2, 2), (main.Entered, main.Inputs));
        Assert.Equal(1, popup.Exited);
    }

    [Fact]
    public void EachInputBlockSwallowsInputUntilItIsRemoved()
    {
        var main = new RegionProbe();
        MIVEREX.Input.RegisterRegionHandler(InputRegion.Main, main.Handler());
        MIVEREX.Input.PushRegion(InputRegion.Main);

        MIVEREX.Input.PushRegion(InputRegion.SequenceLock);
        MIVEREX.Input.PushRegion(InputRegion.WakeUp);
        MIVEREX.Input.RemoveRegion(InputRegion.SequenceLock);
        MIVEREX.Input.DispatchInputToRegions();
        Assert.Equal(0, main.Inputs);

        MIVEREX.Input.RemoveRegion(InputRegion.WakeUp);
        MIVEREX.Input.DispatchInputToRegions();
        Assert.Equal(1, main.Inputs);
    }

    [Fact]
    public void ClearingHandlersKeepsTheBlocksAndARegionWithoutHandlersThrows()
    {
        MIVEREX.Input.RegisterRegionHandler(InputRegion.Main, new RegionProbe().Handler());
        MIVEREX.Input.ClearHandlers();
        MIVEREX.Input.ClearRegionStack();

        MIVEREX.Input.PushRegion(InputRegion.SLEEPING);
        Assert.Throws<KeyNotFoundException>(() => MIVEREX.Input.PushRegion(InputRegion.Main));
    }

    [Fact]
    public void EveryActionHasAKeyboardAndAGamepadBindingWithAGlyph()
    {
        foreach (UnityEngine.InputSystem.InputAction action in MIVEREX.Input.ControlScheme.asset)
        {
            foreach (var state in new[] { MIVEREX.Input.InputState.KeyboardMouse, MIVEREX.Input.InputState.Gamepad })
            {
                Assert.True(MIVEREX.Input.FindInputBindingForState(out var binding, action, state), $"{action.name} {state}");
                Assert.NotNull(InputGlyphDatabase.FindGlyphForInputBinding(binding));
            }
        }
    }

    #endregion
}
