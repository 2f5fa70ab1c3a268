using System;
using System.IO;
using System.Reflection;
using MIVEREX.CameraSystem;
using MIVEREX.SceneManagement;
using MIVEREX.EscapeMenu;
using MIVEREX.GameSettings;
using MIVEREX.Localization;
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
    /// The settings window, the escape menu, the camera, the screen fade and the level flow, each on
    /// the shipped data/ and a fresh save folder; the start makes the Init calls GlobalDispatcher
    /// makes, in its order.
    /// </summary>
    public class CoreFlowTests : IDisposable
    {
        const float FRAME = 1f / 60f;

        readonly string _saveFolder = Path.Combine(Path.GetTempPath(), "MIVEREX.Tests", Guid.NewGuid().ToString("N"));

        public CoreFlowTests()
        {
            Engine.Reset();
            Directory.CreateDirectory(_saveFolder);
            Engine.PersistentDataPath = _saveFolder;
        }

        public void Dispose()
        {
            Engine.Reset();
            Directory.Delete(_saveFolder, true);
        }

        // ---- settings window ----

        static GameSettingsPopup StartSettings()
        {
            Application.targetFrameRate = -1;
            LocalizationController.Init();
            var popup = new GameObject("GameSettingsPopup").AddComponent<GameSettingsPopup>();
            Placeholders.Wire(popup.gameObject);
            Engine.Frame(FRAME);
            GameSettingsController.Init();
            return popup;
        }

        static T Field<T>(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                    return (T)field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        [Fact]
        public void FrameLimitChosenInTheSettingsWindowIsAppliedAndKept()
        {
            var popup = StartSettings();
            GameSettingsController.OpenSettingsWindow();
            Assert.True(popup.IsOpen);

            // The default is no limit, the last choice; one step back is 144.
            Field<DiscreteOptionView>(popup, "frameLimiterView").SelectPrevious();
            Assert.Equal(-1, Application.targetFrameRate);
            Assert.True(Field<GameObject>(popup, "applyDirtyMarker").activeSelf);

            Field<Button>(popup, "applyButton").onClick.Invoke();
            Assert.Equal(144, Application.targetFrameRate);
            Assert.False(Field<GameObject>(popup, "applyDirtyMarker").activeSelf);

            popup.Hide();
            Application.targetFrameRate = -1;
            GameSettingsController.Init();
            Assert.Equal(144, Application.targetFrameRate);
        }

        [Fact]
        public void SettingsWindowClosedWithoutApplyingKeepsTheAppliedSettings()
        {
            var popup = StartSettings();
            GameSettingsController.OpenSettingsWindow();
            var frameLimiterView = Field<DiscreteOptionView>(popup, "frameLimiterView");
            frameLimiterView.SelectPrevious();
            // Going back to the applied choice leaves nothing to apply.
            frameLimiterView.SelectNext();
            Assert.False(Field<GameObject>(popup, "applyDirtyMarker").activeSelf);
            frameLimiterView.SelectPrevious();

            Field<Button>(popup, "backButton").onClick.Invoke();
            Assert.False(popup.IsOpen);
            Assert.Equal(-1, Application.targetFrameRate);

            // Reopened, the window starts again from the applied choice: one step back is 144.
            GameSettingsController.OpenSettingsWindow();
            frameLimiterView.SelectPrevious();
            Field<Button>(popup, "applyButton").onClick.Invoke();
            Assert.Equal(144, Application.targetFrameRate);

            Application.targetFrameRate = -1;
            GameSettingsController.Init();
            Assert.Equal(144, Application.targetFrameRate);
        }

        [Fact]
        public void VolumesAreAppliedToTheirMixerGroupsInDecibels()
        {
            var popup = StartSettings();
            var mixer = ALVETRO.BaseSettings<GameSettingsBaseSettings, GameSettingsSettings>.Settings.AudioMixer;
            Assert.True(mixer.GetFloat("MusicVolume", out float music));
            Assert.Equal(0f, music, 3);

            GameSettingsController.OpenSettingsWindow();
            // Shown rows report their slider changes; a step is 0.1.
            var musicVolumeView = Field<SliderOptionView>(popup, "musicVolumeView");
            var sfxVolumeView = Field<SliderOptionView>(popup, "sfxVolumeView");
            musicVolumeView.gameObject.SetActive(true);
            sfxVolumeView.gameObject.SetActive(true);
            for (int i = 0; i < 5; i++)
                musicVolumeView.SelectPrevious();
            for (int i = 0; i < 10; i++)
                sfxVolumeView.SelectPrevious();
            Field<Button>(popup, "applyButton").onClick.Invoke();

            Assert.True(mixer.GetFloat("MusicVolume", out music));
            Assert.Equal(-6.02f, music, 2);
            Assert.True(mixer.GetFloat("SFXVolume", out float sfx));
            Assert.Equal(-80f, sfx, 3);
            Assert.True(mixer.GetFloat("MasterVolume", out float master));
            Assert.Equal(0f, master, 3);
        }

        // ---- escape menu ----

        [Fact]
        public void MenuKeyDuringPlayPausesTheGameInTheSettingsWindowUntilItCloses()
        {
            var popup = StartSettings();
            var menu = MIVEREX.Input.ControlScheme.Default.Menu;
            EscapeMenuController.Init();
            MIVEREX.Input.PushRegion(MIVEREX.Input.InputRegion.DynamicSystems);
            try
            {
                menu.StandInPress();
                MIVEREX.Input.DispatchInputToRegions();
                Assert.True(popup.IsOpen);
                Assert.True(GameTimeController.ModuleState.GamePaused);

                Field<Button>(popup, "backButton").onClick.Invoke();
                Assert.False(GameTimeController.ModuleState.GamePaused);

                // After Deinit the key does nothing.
                EscapeMenuController.Deinit();
                menu.StandInRelease();
                Engine.Frame(FRAME);
                menu.StandInPress();
                MIVEREX.Input.DispatchInputToRegions();
                Assert.False(popup.IsOpen);
            }
            finally
            {
                menu.StandInRelease();
                EscapeMenuController.Deinit();
                MIVEREX.Input.ClearHandlers();
                MIVEREX.Input.ClearRegionStack();
            }
        }

        // ---- screen fade ----

        [Fact]
        public void ScreenFadesOutThenInOverScaledTime()
        {
            var fadeObject = new GameObject("Fade");
            var canvasGroup = fadeObject.AddComponent<CanvasGroup>();
            var fade = fadeObject.AddComponent<FadeViewController>();
            FadeViewController.Init();
            FadeViewController.SetFade(0f);

            bool fadedOut = false;
            fade.StartCoroutine(FadeViewController.FadeOut(0.5f, () => fadedOut = true));
            Engine.Run(0.25f);
            Assert.InRange(canvasGroup.alpha, 0.4f, 0.6f);

            // Paused time holds the fade where it is.
            Time.timeScale = 0f;
            Engine.Run(0.5f);
            Assert.InRange(canvasGroup.alpha, 0.4f, 0.6f);
            Time.timeScale = 1f;

            Engine.Run(0.3f);
            Assert.Equal(1f, canvasGroup.alpha);
            Assert.True(fadedOut);

            bool fadedIn = false;
            fade.StartCoroutine(FadeViewController.FadeIn(0.5f, () => fadedIn = true));
            Engine.Run(0.6f);
            Assert.Equal(0f, canvasGroup.alpha);
            Assert.True(fadedIn);
        }

        // ---- camera ----

        [Fact]
        public void OffScreenPositionsLieJustOutsideTheViewAroundTheTarget()
        {
            var cameraObject = new GameObject("Camera");
            cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<MainCamera>();
            cameraObject.transform.position = new Vector3(0f, 20f, -10f);
            cameraObject.transform.rotation = Quaternion.Euler(60f, 0f, 0f);
            CameraController.Init();

            // The view is asked about with the camera centred on the target, wherever it now is.
            var target = new Vector3(100f, 0f, 50f);
            var unit = new Vector3(1f, 1f, 1f);
            Assert.True(CameraController.IsTargetOnScreen(target, new Bounds(target, unit)));

            foreach (Vector3 direction in new[] { Vector3.forward, Vector3.back, Vector3.left, new Vector3(1f, 0f, 1f) })
            {
                Vector3 edge = CameraController.GetOffScreenPositionInDirection(direction, target, 0f);
                Vector3 inside = CameraController.GetOffScreenPositionInDirection(direction, target, -1f);
                Vector3 outside = CameraController.GetOffScreenPositionInDirection(direction, target, 1f);
                Assert.True(CameraController.IsTargetOnScreen(target, new Bounds(inside, Vector3.zero)), $"inside {direction}");
                Assert.False(CameraController.IsTargetOnScreen(target, new Bounds(outside, Vector3.zero)), $"outside {direction}");
                Assert.True(Vector3.Distance(edge, target) > 1f);
            }

            (Vector3 bottomLeft, Vector3 topRight) = CameraController.GetCameraBottomLeftAndTopRightCornersInWorldSpace(target);
            Assert.True(bottomLeft.x < target.x && bottomLeft.z < target.z);
            Assert.True(topRight.x > target.x && topRight.z > target.z);
        }

        [Fact]
        public void CameraShakeMovesTheCameraAndStopsWhereItBegan()
        {
            var cameraObject = new GameObject("Camera");
            cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<MainCamera>();
            var start = new Vector3(0f, 20f, -10f);
            cameraObject.transform.position = start;
            CameraController.Init();

            CameraController.StartCameraShake(0.5f, 4f);
            float largest = 0f;
            for (int i = 0; i < 30; i++)
            {
                Engine.Frame(FRAME);
                CameraController.Update();
                largest = Mathf.Max(largest, Vector3.Distance(cameraObject.transform.position, start));
            }
            Assert.InRange(largest, 0.05f, 0.5f * 1.5f);

            CameraController.StopCameraShake();
            Engine.Frame(FRAME);
            CameraController.Update();
            Assert.True(Vector3.Distance(cameraObject.transform.position, start) < 1e-4f);
        }
    
        // ---- level flow ----

        [Fact]
        public void CurrentLevelConfigIsReadFromData()
        {
            LevelConfig config = LevelController.GetCurrentLevelConfig();

            Assert.Equal(Game.GameMode.Normal, config.GameMode);
            Assert.Equal(Items.ItemType.None, config.InitialTool.ItemType);
            Assert.Equal("Main", LevelController.GetLevelDataByIndex(0).SceneName);
        }

        [Fact]
        public void SceneLoadRequestedIsRaisedBeforeTheSceneIsReplaced()
        {
            GameObject sceneObject = null;
            Engine.RegisterScene("CoreFlowTests.A", () => sceneObject = new GameObject("InSceneA"));
            Engine.RegisterScene("CoreFlowTests.B", () => new GameObject("InSceneB"));
            LevelController.LoadScene("CoreFlowTests.A", LoadSceneMode.Single);
            Engine.Frame(FRAME);
            Assert.True(sceneObject != null);

            bool sceneAliveWhenRequested = false;
            Action onRequested = () => sceneAliveWhenRequested = sceneObject != null;
            LevelController.SceneLoadRequested.AddVoidListener(onRequested);
            try
            {
                LevelController.LoadScene("CoreFlowTests.B", LoadSceneMode.Single);
                Engine.Frame(FRAME);
            }
            finally
            {
                LevelController.SceneLoadRequested.RemoveVoidListener(onRequested);
            }

            Assert.True(sceneAliveWhenRequested);
            Assert.True(sceneObject == null);
            Assert.Equal("CoreFlowTests.B", SceneManager.GetActiveScene().name);
        }
    }
}
