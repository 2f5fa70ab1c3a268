/*
 * Each test boots the game on the shipped data with its own temp save folder, then drives it
 * through static controllers and by stepping engine frames. Saving is checked across two starts on
 * the same folder, with a probe module registered under this test class's type. Game time, sound
 * and input tests count callbacks or read live AudioSources and region handlers. Leaving the main
 * scene shows which static state a scene change clears and which it keeps. Dispose stops the game
 * and deletes the folder if it exists, so tests share no saved state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALVETRO;
using MIVEREX;
using MIVEREX.Localization;
using MIVEREX.SaveLoading;
using MIVEREX.SceneManagement;
using MIVEREX.Sound;
using MIVEREX.Tests;
using MIVEREX.Time;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using InputRegion = MIVEREX.Input.InputRegion;

/// <summary>
/// Saving, game time, localization, sound and input, in the game started as the host starts it,
/// on the shipped data/ and a fresh save folder.
/// </summary>
public class CoreServicesTests : IDisposable
{
    /// <summary>
    /// This is a probe save module with a list and a Vector3. It is serializable so the save round
    /// trip can carry both back unchanged.
    /// </summary>
    [Serializable]
    private class ProbeSaveData : ISaveData
    {
        public List<string> names = new List<string>();
        public Vector3 position;
    }

    /// <summary>
    /// A fresh path is made per test instance, and GameFixture.Start creates it on disk.
    /// </summary>
    private readonly string _saveFolder = GameFixture.NewSaveFolder();

    public void Dispose()
    {
        GameFixture.Stop();
        if (Directory.Exists(_saveFolder))
        {
            Directory.Delete(_saveFolder, true);
        }
    }

    /// <summary>
    /// The game started and past the wake-up cutscene: the game clock runs and the gameplay region is on top.
    /// </summary>
    private void StartPlaying()
    {
        GameFixture.Start(_saveFolder);
        Engine.Run(10f);
    }

    /// <summary>
    /// Steps the engine count times with a fixed deltaTime, so game time can be predicted: 2 frames
    /// of 0.5 s add 1 s.
    /// </summary>
    private static void Frames(int count, float deltaTime)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame(deltaTime);
        }
    }

    /// <summary>
    /// The module is keyed by this test class's type. Registering again replaces how it saves, as
    /// the saving test does when it switches to a save that returns null.
    /// </summary>
    private static void RegisterProbe(Func<ISaveData> performSave)
    {
        SaveLoadingController.RegisterModule(typeof(CoreServicesTests), new SaveLoadingModule
        {
            SaveDataType = typeof(ProbeSaveData),
            PerformSave = performSave
        });
    }

    /// <summary>The scene change that ends the main scene (MainSceneDispatcher.Deinit), done.</summary>
    private static void LeaveTheMainScene()
    {
        // One frame after the load request is enough for the main scene to be replaced and its
        // deinit work done.
        LevelController.LoadScene("MainMenu", LoadSceneMode.Single);
        Engine.Frame(GameFixture.FRAME);
    }

    #region Saving

    [Fact]
    public void SavedModulesAreReadBackInANewStart()
    {
        // Without clicking play the game is new: StartingNewSave is set and there is nothing saved
        // for any module, so the lookup fails with a null result.
        GameFixture.Start(_saveFolder, clickPlay: false);
        Assert.True(SaveLoadingController.StartingNewSave);
        Assert.False(SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(GameTimeController), out ISaveData nothing));
        Assert.Null(nothing);

        // Written by the game's first save; a later save where the module returns nothing keeps it.
        RegisterProbe(() => new ProbeSaveData { names = { "axe", "rope" }, position = new Vector3(1f, 2f, 3f) });
        // Clicking play writes the first save, which includes the probe's list and position.
        Assert.True(GameFixture.ClickPlay());
        Engine.Run(10f);
        RegisterProbe(() => null);
        // This save gets null from the probe, and the earlier probe data must survive it.
        // StartingNewSave stays true for the rest of this run.
        SaveLoadingController.SaveAllModules();
        float gameTime = GameTimeController.GetGameTime();
        Assert.True(gameTime > 0f);
        Assert.True(SaveLoadingController.StartingNewSave);
        GameFixture.Stop();

        GameFixture.Start(_saveFolder);
        // The second start on the same folder loads the save instead of starting new.
        Assert.False(SaveLoadingController.StartingNewSave);
        // The loaded game's clock goes on from the saved time through the frames of the start.
        Assert.InRange(GameTimeController.GetGameTime(), gameTime, gameTime + 3 * GameFixture.FRAME);

        // Before the probe is registered in this run, its saved data is not handed out, even
        // though it is on disk.
        Assert.False(SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(CoreServicesTests), out ISaveData unregistered));
        Assert.Null(unregistered);
        RegisterProbe(() => null);
        // With the module registered, asking for the wrong save type fails and returns null, and
        // asking for ProbeSaveData returns the saved values.
        Assert.False(SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(CoreServicesTests), out GameTimeSaveData wrongType));
        Assert.Null(wrongType);
        Assert.True(SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(CoreServicesTests), out ProbeSaveData probe));
        Assert.Equal(new[] { "axe", "rope" }, probe.names);
        Assert.Equal(new Vector3(1f, 2f, 3f), probe.position);
    }

    #endregion

    #region Game time

    [Fact]
    public void GameTimeAdvancesOnlyOnceStartedAndStandsStillWhilePaused()
    {
        GameFixture.Start(_saveFolder);
        int paused = 0, resumed = 0;
        GameTimeController.OnGamePaused.AddVoidListener(() => paused++);
        GameTimeController.OnGameResumed.AddVoidListener(() => resumed++);

        // The clock starts at the end of the wake-up cutscene.
        Frames(3, 0.5f);
        // During the cutscene, 1.5 s of frames leave game time at exactly 0.
        Assert.Equal(0f, GameTimeController.GetGameTime());

        Engine.Run(10f);
        float started = GameTimeController.GetGameTime();
        Assert.True(started > 0f);
        Frames(2, 0.5f);
        // Two frames of 0.5 s add 1 s, and DeltaTime reports the last frame's 0.5.
        Assert.Equal(started + 1f, GameTimeController.GetGameTime(), 3);
        Assert.Equal(0.5f, GameTimeController.DeltaTime, 3);

        // Pausing twice fires OnGamePaused only once, and while paused both DeltaTime and game
        // time stand still.
        GameTimeController.PauseGame();
        GameTimeController.PauseGame();
        Frames(2, 0.5f);
        Assert.True(GameTimeController.ModuleState.GamePaused);
        Assert.Equal(0f, GameTimeController.DeltaTime);
        Assert.Equal(started + 1f, GameTimeController.GetGameTime(), 3);

        // Resuming twice fires OnGameResumed once. One 0.5 s frame then brings the total to
        // started + 1.5.
        GameTimeController.ResumeGame();
        GameTimeController.ResumeGame();
        Frames(1, 0.5f);
        Assert.Equal(started + 1.5f, GameTimeController.GetGameTime(), 3);
        Assert.Equal((1, 1), (paused, resumed));
    }

    [Fact]
    public void TimeScaleAndSkipMoveOnlyGameTime()
    {
        StartPlaying();
        float started = GameTimeController.GetGameTime();

        // Game time scale 0 freezes only the game clock: Unity's own timeScale stays 1.
        GameTimeController.SetTimeScale(0f);
        Frames(2, 0.5f);
        Assert.Equal(started, GameTimeController.GetGameTime(), 3);
        Assert.Equal(1f, UnityEngine.Time.timeScale);

        // At scale 2, one 0.5 s frame adds 1 s and the skip adds 60, which gives started + 61.
        GameTimeController.SetTimeScale(2f);
        Frames(1, 0.5f);
        GameTimeController.SkipGameTime(60f);
        Assert.Equal(started + 61f, GameTimeController.GetGameTime(), 3);
    }

    [Fact]
    public void LeavingTheSceneLiftsThePauseAndDropsTheListeners()
    {
        GameFixture.Start(_saveFolder);
        int paused = 0;
        GameTimeController.OnGamePaused.AddVoidListener(() => paused++);
        GameTimeController.PauseGame();

        // The scene change clears the pause. It also removes the listener added before it, so the
        // second pause leaves the count at 1.
        LeaveTheMainScene();
        Assert.False(GameTimeController.ModuleState.GamePaused);
        GameTimeController.PauseGame();

        Assert.True(GameTimeController.ModuleState.GamePaused);
        Assert.Equal(1, paused);
    }

    #endregion

    #region Localization

    [Fact]
    public void KeysGiveTheirEnglishTextAndALanguageChangeIsAnnounced()
    {
        GameFixture.Start(_saveFolder);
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
        // Every key the code names has a text; an empty key gives nothing, an unknown one itself.
        Assert.DoesNotContain(keys, key => LocalizationController.GetLocalizedString(key) == key);
        // A known key gives its English text. An empty or null key gives "", and an unknown key is
        // returned unchanged.
        Assert.Equal("Backpack is full", LocalizationController.GetLocalizedString("HUD_NOTIFICATION_BACKPACK_FULL"));
        Assert.Equal("", LocalizationController.GetLocalizedString(""));
        Assert.Equal("", LocalizationController.GetLocalizedString(null));
        Assert.Equal("NO_SUCH_KEY", LocalizationController.GetLocalizedString("NO_SUCH_KEY"));

        var announced = new List<string>();
        LocalizationController.OnLanguageChanged.AddListener(announced.Add);
        LocalizationController.SetLanguage("English");
        // Setting the current language again announces nothing, so only the change to Deutsch
        // reaches the listener.
        LocalizationController.SetLanguage("Deutsch");

        Assert.Equal(new[] { "Deutsch" }, announced);
        Assert.Equal("Deutsch", LocalizationController.CurrentLanguage);
        // After the switch this key is still expected to read "Backpack is full".
        Assert.Equal("Backpack is full", LocalizationController.GetLocalizedString("HUD_NOTIFICATION_BACKPACK_FULL"));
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
        GameFixture.Start(_saveFolder);
        // The click is played first, so the state returned belongs to the second sound only.
        SoundController.PlayOneTimeSound2DManaged(SoundDatabase.ButtonClickSettings);
        SoundController.PlayingSoundState state = SoundController.PlayOneTimeSound2DManaged(SoundDatabase.LowStaminaSettings);

        Assert.False(state.finished);
        Assert.True(state.source.isPlaying);
        // The clip is still playing after 0.5 s of frames and has finished by 1.2 s.
        Frames(5, 0.1f);
        Assert.False(state.finished);
        Frames(7, 0.1f);
        Assert.True(state.finished);
    }

    [Fact]
    public void MissingSettingsPlayNothing()
    {
        GameFixture.Start(_saveFolder);
        SoundController.PlayOneTimeSound(null, Vector3.zero, 1.1f);
        SoundController.PlayOneTimeSound2D(null);
        SoundController.PlaySoundInLoop(null);

        // A null settings object and one with default values both return null instead of a playing
        // state. The calls above must simply not throw.
        Assert.Null(SoundController.PlayOneTimeSound2DManaged(null));
        Assert.Null(SoundController.PlayOneTimeSound2DManaged(new MIVEREX.Game.AudioClipSettings()));
        Assert.False(SoundController.HasSoundStarted(null));
    }

    [Fact]
    public void TheLevelMusicLoopsPausesResumesAndStopsWithItsFadeOut()
    {
        GameFixture.Start(_saveFolder);
        var music = SoundDatabase.MusicSettings;
        SoundController.PlaySoundInLoop(music);
        // Playing the same loop twice must not start a second source; SourceOf below would throw
        // if it did.
        SoundController.PlaySoundInLoop(music);
        AudioSource source = SourceOf(music);

        Frames(30, 0.1f);
        Assert.True(source.isPlaying);
        // After 3 s the music plays at its configured base volume.
        Assert.Equal(music.BaseVolume, source.volume, 3);

        // A paused sound still counts as started, and playing it again resumes the same source.
        SoundController.PauseSpecificAudio(music);
        Frames(2, 0.1f);
        Assert.False(source.isPlaying);
        Assert.True(SoundController.HasSoundStarted(music));
        SoundController.PlaySoundInLoop(music);
        Assert.True(source.isPlaying);

        bool stopped = false;
        CoroutineUtility.StartRoutine(SoundController.StopSound(music, false, () => stopped = true));
        // The sound counts as stopped at once, yet the source plays on through the fade-out. It
        // stops, and the callback runs, between 0.5 s and 2.5 s.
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
        GameFixture.Start(_saveFolder);
        bool stopped = false;
        CoroutineUtility.StartRoutine(SoundController.StopSound(SoundDatabase.CreditsMusic, true, () => stopped = true));

        // With nothing playing, the callback has already run when StartRoutine returns, before any
        // frame.
        Assert.True(stopped);
    }

    [Fact]
    public void MuteSilencesOnlyWhatRunsNow()
    {
        GameFixture.Start(_saveFolder);
        SoundController.PlaySoundInLoop(SoundDatabase.MusicSettings);
        // Muting applies to sources already playing; the credits music started afterwards is not
        // muted. Unmute clears the earlier mute.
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
        /// <summary>
        /// Counts calls from its handler. SawInteraction is ORed so a press seen in any frame stays
        /// recorded.
        /// </summary>
        public int Entered, Exited, Inputs;
        public bool SawInteraction;

        /// <summary>
        /// Each call builds a new handler bound to this probe's counters.
        /// </summary>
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
        StartPlaying();
        var main = new RegionProbe();
        var popup = new RegionProbe();
        MIVEREX.Input.RegisterRegionHandler(InputRegion.Main, main.Handler());
        // A popup region the game itself leaves alone (the cooking popup's own handler needs the open popup).
        MIVEREX.Input.RegisterRegionHandler(InputRegion.EscapeMenu, popup.Handler());

        MIVEREX.Input.ControlScheme.Default.Interaction.StandInPress();
        Engine.Frame(GameFixture.FRAME);
        MIVEREX.Input.ControlScheme.Default.Interaction.StandInRelease();
        // Registering doesn't call OnRegionEntered. The one frame gives Main a single input that
        // includes the Interaction press.
        Assert.Equal((0, 0, 1, true), (main.Entered, main.Exited, main.Inputs, main.SawInteraction));

        MIVEREX.Input.PushRegion(InputRegion.EscapeMenu);
        Engine.Frame(GameFixture.FRAME);
        // Pushing a region exits Main and enters the new top region, and that same frame its input
        // goes only to the new region.
        Assert.Equal((0, 1, 1), (main.Entered, main.Exited, main.Inputs));
        Assert.Equal((1, 1), (popup.Entered, popup.Inputs));

        MIVEREX.Input.RemoveRegion(InputRegion.EscapeMenu);
        Engine.Frame(GameFixture.FRAME);
        // Removing the top region re-enters Main, which takes the next frame's input, and the
        // popup gets its exit.
        Assert.Equal((1, 2), (main.Entered, main.Inputs));
        Assert.Equal(1, popup.Exited);
    }

    [Fact]
    public void EachInputBlockSwallowsInputUntilItIsRemoved()
    {
        StartPlaying();
        var main = new RegionProbe();
        MIVEREX.Input.RegisterRegionHandler(InputRegion.Main, main.Handler());

        MIVEREX.Input.PushRegion(InputRegion.SequenceLock);
        MIVEREX.Input.PushRegion(InputRegion.WakeUp);
        // Removing SequenceLock from under WakeUp leaves WakeUp on top, and it still blocks Main.
        MIVEREX.Input.RemoveRegion(InputRegion.SequenceLock);
        Engine.Frame(GameFixture.FRAME);
        Assert.Equal(0, main.Inputs);

        MIVEREX.Input.RemoveRegion(InputRegion.WakeUp);
        Engine.Frame(GameFixture.FRAME);
        // Once the last block is gone, Main gets exactly one input per frame.
        Assert.Equal(1, main.Inputs);
    }

    [Fact]
    public void LeavingTheSceneKeepsTheBlocksAndARegionWithoutHandlersThrows()
    {
        StartPlaying();
        LeaveTheMainScene();

        // After the scene change a block region can still be pushed. Main's handlers were dropped,
        // so pushing Main fails on the missing key.
        MIVEREX.Input.PushRegion(InputRegion.SLEEPING);
        Assert.Throws<KeyNotFoundException>(() => MIVEREX.Input.PushRegion(InputRegion.Main));
    }

    [Fact]
    public void EveryActionHasAKeyboardAndAGamepadBindingWithAGlyph()
    {
        GameFixture.Start(_saveFolder);
        // Enumerating the input asset yields every action. Each needs both a keyboard/mouse and a
        // gamepad binding, and each binding a glyph.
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
