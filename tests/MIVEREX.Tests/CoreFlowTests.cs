/*
 * Each test boots the game through GameFixture.Start, either only to the start popup or, through
 * StartPlaying, ten seconds further into play. It then steps the engine by whole frames or by
 * seconds of frames and checks the result on live objects. Private serialized fields of the
 * settings popup are reached by reflection through GameFixture, so a renamed field makes the test
 * throw rather than pass. Every test leaves static game state behind it, such as the target frame
 * rate, the mixer and static events. That state is cleared by Dispose, and the assembly runs tests
 * one at a time.
 */
using System;
using System.IO;
using System.Reflection;
using MIVEREX.CameraSystem;
using MIVEREX.SceneManagement;
using MIVEREX.GameSettings;
using MIVEREX.Time;
using MIVEREX.VisualUtilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace MIVEREX.Tests
{
    using Time = UnityEngine.Time;

    /// <summary>
    /// The settings window, the escape menu, the camera, the screen fade and the level flow, each in
    /// the game started as the host starts it, on the shipped data/ and a fresh save folder.
    /// </summary>
    public class CoreFlowTests : IDisposable
    {
        /// <summary>
        /// One engine step is a sixtieth of a second, so Tap lasts two frames, about 0.033 s, and
        /// 30 frames make half a second.
        /// </summary>
        const float FRAME = GameFixture.FRAME;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty folder under
        /// the temp path, and settings or saves from one test never reach another.
        /// </summary>
        readonly string _saveFolder = GameFixture.NewSaveFolder();

        /// <summary>
        /// The game is stopped and the engine reset before the folder and everything in it are
        /// deleted.
        /// </summary>
        public void Dispose()
        {
            GameFixture.Stop();
            Directory.Delete(_saveFolder, true);
        }

        /// <summary>The game started and past the wake-up cutscene: in play.</summary>
        void StartPlaying(Action placeInScene = null)
        {
            // A placeInScene callback is passed on so world objects are set while the main scene
            // loads. The ten seconds of frames carry the game through the wake-up cutscene into
            // play.
            GameFixture.Start(_saveFolder, placeInScene);
            Engine.Run(10f);
        }

        // ---- settings window ----

        static GameSettingsPopup SettingsWindow() => UnityEngine.Object.FindAnyObjectByType<GameSettingsPopup>();

        /// <summary>
        /// Walks the object's class and its base classes for an instance field of this exact name,
        /// public or not; a name that isn't found throws MissingFieldException.
        /// </summary>
        static T Field<T>(object target, string name) => GameFixture.Field<T>(target, name);

        [Fact]
        public void SettingsChosenInTheSettingsWindowAreAppliedAndKept()
        {
            GameFixture.Start(_saveFolder);
            var popup = SettingsWindow();
            // The mixer comes from the static settings asset, and MusicVolume starts at 0 dB,
            // which is full volume.
            var mixer = ALVETRO.BaseSettings<GameSettingsBaseSettings, GameSettingsSettings>.Settings.AudioMixer;
            Assert.True(mixer.GetFloat("MusicVolume", out float music));
            Assert.Equal(0f, music, 3);
            Assert.True(GameSettingsController.OpenSettingsWindow());
            Assert.True(popup.IsOpen);

            // The default is no limit, the last choice; one step back is 144.
            Field<DiscreteOptionView>(popup, "frameLimiterView").SelectPrevious();
            // Choosing a row value does not apply it: the frame rate stays -1, which means no
            // limit, and only the dirty marker shows the pending change.
            Assert.Equal(-1, Application.targetFrameRate);
            Assert.True(Field<GameObject>(popup, "applyDirtyMarker").activeSelf);

            // Shown rows report their slider changes; a step is 0.1.
            var musicVolumeView = Field<SliderOptionView>(popup, "musicVolumeView");
            var sfxVolumeView = Field<SliderOptionView>(popup, "sfxVolumeView");
            // Five steps of 0.1 take music from 1.0 to 0.5, and ten steps take SFX from 1.0 down
            // to 0.
            for (int i = 0; i < 5; i++)
                musicVolumeView.SelectPrevious();
            for (int i = 0; i < 10; i++)
                sfxVolumeView.SelectPrevious();

            Field<Button>(popup, "applyButton").onClick.Invoke();
            Assert.Equal(144, Application.targetFrameRate);
            Assert.False(Field<GameObject>(popup, "applyDirtyMarker").activeSelf);
            // Volumes go to their mixer groups in decibels.
            Assert.True(mixer.GetFloat("MusicVolume", out music));
            // The mixer values match decibels as 20·log10(volume): 0.5 gives about -6.02 dB.
            // Volume 0 gives -80 dB, a floor rather than minus infinity, and the untouched master
            // stays at 0 dB.
            Assert.Equal(-6.02f, music, 2);
            Assert.True(mixer.GetFloat("SFXVolume", out float sfx));
            Assert.Equal(-80f, sfx, 3);
            Assert.True(mixer.GetFloat("MasterVolume", out float master));
            Assert.Equal(0f, master, 3);

            popup.Hide();
            GameFixture.Stop();
            // The live values are reset before the restart, so the checks after it pass only if
            // the new start reads 144 and -6.02 dB back from the save folder.
            Application.targetFrameRate = -1;
            mixer.SetFloat("MusicVolume", 0f);
            GameFixture.Start(_saveFolder);
            Assert.Equal(144, Application.targetFrameRate);
            Assert.True(mixer.GetFloat("MusicVolume", out music));
            Assert.Equal(-6.02f, music, 2);
        }

        [Fact]
        public void SettingsWindowClosedWithoutApplyingKeepsTheAppliedSettings()
        {
            GameFixture.Start(_saveFolder);
            var popup = SettingsWindow();
            GameSettingsController.OpenSettingsWindow();
            var frameLimiterView = Field<DiscreteOptionView>(popup, "frameLimiterView");
            // The dirty marker compares the chosen value with the applied one, not with the
            // previous choice. A step back and forth therefore clears it.
            frameLimiterView.SelectPrevious();
            // Going back to the applied choice leaves nothing to apply.
            frameLimiterView.SelectNext();
            Assert.False(Field<GameObject>(popup, "applyDirtyMarker").activeSelf);
            frameLimiterView.SelectPrevious();

            // Back closes the window without applying, so the pending 144 never reaches the frame
            // rate.
            Field<Button>(popup, "backButton").onClick.Invoke();
            Assert.False(popup.IsOpen);
            Assert.Equal(-1, Application.targetFrameRate);

            // Reopened, the window starts again from the applied choice: one step back is 144.
            GameSettingsController.OpenSettingsWindow();
            // If the pending choice had been kept, this step would land one below 144; getting 144
            // shows that reopening restarts from the applied "no limit".
            frameLimiterView.SelectPrevious();
            Field<Button>(popup, "applyButton").onClick.Invoke();
            Assert.Equal(144, Application.targetFrameRate);
        }

        // ---- escape menu ----

        /// <summary>An action pressed for a frame, then released for a frame.</summary>
        static void Tap(UnityEngine.InputSystem.InputAction action, object value = null)
        {
            // With no value given, the action reads 1, which is a full button press. A Vector2 is
            // used for UIMove. The release frame makes each Tap a separate press.
            action.StandInSetValue(value ?? 1f);
            Engine.Frame(FRAME);
            action.StandInRelease();
            Engine.Frame(FRAME);
        }

        [Fact]
        public void MenuKeyDuringPlayPausesTheGameInTheSettingsWindowWhereTheGamepadSetsTheVolumeUntilItCloses()
        {
            StartPlaying();
            var popup = SettingsWindow();
            var actions = MIVEREX.Input.ControlScheme.Default;
            var mixer = ALVETRO.BaseSettings<GameSettingsBaseSettings, GameSettingsSettings>.Settings.AudioMixer;

            // In play, Menu both opens the settings popup and pauses game time.
            Tap(actions.Menu);
            Assert.True(popup.IsOpen);
            Assert.True(GameTimeController.ModuleState.GamePaused);

            // In play the language row is locked: down from the resolution row to the master volume, then one step lower.
            for (int i = 0; i < 4; i++)
                Tap(actions.UIMove, new Vector2(0f, -1f));
            Tap(actions.UIMove, new Vector2(-1f, 0f));
            Assert.True(Field<GameObject>(popup, "applyDirtyMarker").activeSelf);

            // Held for a second, the apply button applies and keeps the volume.
            actions.UIApplySettings.StandInPress();
            // The apply action is held for 1.1 s, just past the second it needs, then released.
            Engine.Run(1.1f);
            actions.UIApplySettings.StandInRelease();
            Assert.True(mixer.GetFloat("MasterVolume", out float master));
            // 20·log10(0.9) is about -0.92 dB. The JSON check shows the same volume written to
            // GameSettings.json in the save folder.
            Assert.Equal(-0.92f, master, 2);
            Assert.Contains("\"masterVolume\":0.9", File.ReadAllText(Path.Combine(_saveFolder, "GameSettings.json")));

            // Close shuts the popup and resumes game time.
            Tap(actions.Close);
            Assert.False(popup.IsOpen);
            Assert.False(GameTimeController.ModuleState.GamePaused);
        }

        // ---- screen fade ----

        [Fact]
        public void ScreenFadesOutThenInOverScaledTime()
        {
            StartPlaying();
            var fade = UnityEngine.Object.FindAnyObjectByType<FadeViewController>();
            var canvasGroup = fade.GetComponent<CanvasGroup>();
            // The fade starts from a fully clear screen, alpha 0, whatever the cutscene left.
            FadeViewController.SetFade(0f);

            bool fadedOut = false;
            fade.StartCoroutine(FadeViewController.FadeOut(0.5f, () => fadedOut = true));
            // After 0.25 s of a 0.5 s fade-out, alpha should sit near the midpoint.
            Engine.Run(0.25f);
            Assert.InRange(canvasGroup.alpha, 0.4f, 0.6f);

            // Paused time holds the fade where it is.
            Time.timeScale = 0f;
            Engine.Run(0.5f);
            Assert.InRange(canvasGroup.alpha, 0.4f, 0.6f);
            Time.timeScale = 1f;

            // Scaled time now totals 0.25 + 0.3 = 0.55 s, past the 0.5 s fade. Alpha is therefore
            // exactly 1, and the callback has run.
            Engine.Run(0.3f);
            Assert.Equal(1f, canvasGroup.alpha);
            Assert.True(fadedOut);

            bool fadedIn = false;
            fade.StartCoroutine(FadeViewController.FadeIn(0.5f, () => fadedIn = true));
            // 0.6 s covers the whole 0.5 s fade-in back to alpha 0.
            Engine.Run(0.6f);
            Assert.Equal(0f, canvasGroup.alpha);
            Assert.True(fadedIn);
        }

        // ---- camera ----

        /// <summary>The scene's main camera, put where the level's camera rig holds it.</summary>
        static Transform PlaceCamera(Vector3 position, Quaternion rotation)
        {
            // The camera found through its MainCamera component is moved directly, overriding
            // wherever play left it.
            Transform camera = UnityEngine.Object.FindAnyObjectByType<MainCamera>().transform;
            camera.position = position;
            camera.rotation = rotation;
            return camera;
        }

        [Fact]
        public void OffScreenPositionsLieJustOutsideTheViewAroundTheTarget()
        {
            StartPlaying();
            // The camera is placed 20 up and 10 back, tilted 60° down.
            PlaceCamera(new Vector3(0f, 20f, -10f), Quaternion.Euler(60f, 0f, 0f));

            // The view is asked about with the camera centred on the target, wherever it now is.
            var target = new Vector3(100f, 0f, 50f);
            var unit = new Vector3(1f, 1f, 1f);
            // The target is far outside this camera's real view, yet it counts as on screen,
            // because the queries place the view centred on the target.
            Assert.True(CameraController.IsTargetOnScreen(target, new Bounds(target, unit)));

            foreach (Vector3 direction in new[] { Vector3.forward, Vector3.back, Vector3.left, new Vector3(1f, 0f, 1f) })
            {
                // The last argument shifts the point across the view's edge: -1 lands just inside,
                // +1 just outside and 0 on the edge.
                Vector3 edge = CameraController.GetOffScreenPositionInDirection(direction, target, 0f);
                Vector3 inside = CameraController.GetOffScreenPositionInDirection(direction, target, -1f);
                Vector3 outside = CameraController.GetOffScreenPositionInDirection(direction, target, 1f);
                Assert.True(CameraController.IsTargetOnScreen(target, new Bounds(inside, Vector3.zero)), $"inside {direction}");
                Assert.False(CameraController.IsTargetOnScreen(target, new Bounds(outside, Vector3.zero)), $"outside {direction}");
                // Even the edge point lies more than one unit from the target, for the diagonal as
                // well as the three axes.
                Assert.True(Vector3.Distance(edge, target) > 1f);
            }

            (Vector3 bottomLeft, Vector3 topRight) = CameraController.GetCameraBottomLeftAndTopRightCornersInWorldSpace(target);
            // The two ground-plane corners bracket the target in x and z.
            Assert.True(bottomLeft.x < target.x && bottomLeft.z < target.z);
            Assert.True(topRight.x > target.x && topRight.z > target.z);
        }

        [Fact]
        public void CameraShakeMovesTheCameraAndStopsWhereItBegan()
        {
            StartPlaying();
            var start = new Vector3(0f, 20f, -10f);
            Transform camera = PlaceCamera(start, Quaternion.identity);

            // Thirty frames are half a second of shaking. The largest displacement seen must be at
            // least 0.05 and at most 0.75, which is 1.5 times the first argument.
            CameraController.StartCameraShake(0.5f, 4f);
            float largest = 0f;
            for (int i = 0; i < 30; i++)
            {
                Engine.Frame(FRAME);
                largest = Mathf.Max(largest, Vector3.Distance(camera.position, start));
            }
            Assert.InRange(largest, 0.05f, 0.5f * 1.5f);

            // After stopping, a single frame returns the camera to within 1e-4 of where the shake
            // began.
            CameraController.StopCameraShake();
            Engine.Frame(FRAME);
            Assert.True(Vector3.Distance(camera.position, start) < 1e-4f);
        }

        // ---- level flow ----

        [Fact]
        public void CurrentLevelConfigIsReadFromData()
        {
            GameFixture.Start(_saveFolder);
            LevelConfig config = LevelController.GetCurrentLevelConfig();

            // These values come from the shipped level data: normal mode, no initial tool, and
            // level 0 in the scene named "Main".
            Assert.Equal(Game.GameMode.Normal, config.GameMode);
            Assert.Equal(Items.ItemType.None, config.InitialTool.ItemType);
            Assert.Equal("Main", LevelController.GetLevelDataByIndex(0).SceneName);
        }

        [Fact]
        public void SceneLoadRequestedIsRaisedBeforeTheSceneIsReplaced()
        {
            GameFixture.Start(_saveFolder);
            // An object of the main scene serves as a witness to whether that scene still exists.
            GameObject sceneObject = UnityEngine.Object.FindAnyObjectByType<MainSceneDispatcher>().gameObject;

            bool sceneAliveWhenRequested = false;
            // Unity's overloaded != reports a destroyed object as null, so the flag records
            // whether the old scene was still alive when the event fired.
            Action onRequested = () => sceneAliveWhenRequested = sceneObject != null;
            LevelController.SceneLoadRequested.AddVoidListener(onRequested);
            // The finally block removes the listener even if the load throws, so the lambda
            // doesn't stay on the static event for later tests.
            try
            {
                LevelController.LoadScene("MainMenu", LoadSceneMode.Single);
                Engine.Frame(FRAME);
            }
            finally
            {
                LevelController.SceneLoadRequested.RemoveVoidListener(onRequested);
            }

            // The event fired while the old scene was alive. One frame later that scene's object
            // is destroyed and MainMenu is the active scene.
            Assert.True(sceneAliveWhenRequested);
            Assert.True(sceneObject == null);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }
    }
}
