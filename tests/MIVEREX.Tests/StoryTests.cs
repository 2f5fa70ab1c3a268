using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ALVETRO;
using ALVETRO.DevTools.CommandLine;
using MIVEREX.CombatTutorial;
using MIVEREX.Currency;
using MIVEREX.Cutscene;
using MIVEREX.Hints;
using MIVEREX.Journal;
using MIVEREX.Localization;
using MIVEREX.Notifications;
using MIVEREX.SaveLoading;
using MIVEREX.Sound;
using MIVEREX.Time;
using MIVEREX.VisualUtilities;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace MIVEREX.Tests
{
    using Input = MIVEREX.Input;

    /// <summary>
    /// Starts the story modules as GlobalDispatcher.Start and MainSceneDispatcher do, in their order,
    /// on the shipped data/ and a fresh save folder; the scene objects a job acts on are placed as
    /// the level would hold them.
    /// </summary>
    internal static class StoryGame
    {
        public const float FRAME = 1f / 60f;

        /// <summary>
        /// Does the dispatchers' per-frame work in Update: GlobalDispatcher's input dispatch, then
        /// MainSceneDispatcher's ticks.
        /// </summary>
        public class Driver : MonoBehaviour
        {
            public static Action OnUpdate;
            public static Action OnLateUpdate;

            private void Update()
            {
                Input.DispatchInputToRegions();
                GameTimeController.UpdateGameTime();
                OnUpdate?.Invoke();
            }

            private void LateUpdate() => OnLateUpdate?.Invoke();
        }

        public static string SaveFolder { get; private set; }

        /// <summary>
        /// The Deinit calls MainSceneDispatcher makes when the scene goes, for what a test started.
        /// </summary>
        private static readonly List<Action> _deinits = new List<Action>();

        public static void OnShutdown(Action deinit)
        {
            if (!_deinits.Contains(deinit)) _deinits.Add(deinit);
        }

        public static void Boot(string saveFolder = null)
        {
            Engine.Reset();
            _deinits.Clear();
            SaveFolder = saveFolder ?? Path.Combine(Path.GetTempPath(), "MIVEREX.StoryTests", Guid.NewGuid().ToString("N"));
            Engine.PersistentDataPath = SaveFolder;
            Driver.OnUpdate = null;
            Driver.OnLateUpdate = null;

            // GlobalDispatcher.Start
            GlobalSaveData.Init();
            SaveLoadingController.Init();
            LocalizationController.Init();
            Input.Init(InputBaseSettings.Settings);
            SoundController.Init();
            CurrencyController.Preinit();
            GameTimeController.Preinit();
            JournalController.Preinit();
            new GameObject("GlobalDispatcher").AddComponent<Driver>();
            var fade = new GameObject("Fade");
            fade.AddComponent<CanvasGroup>();
            fade.AddComponent<FadeViewController>();
            FadeViewController.Init();
        }

        /// <summary>
        /// MainSceneDispatcher.Awake's currency start, then the game clock (MSD.Start).
        /// </summary>
        public static void StartCurrencyAndTime()
        {
            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(CurrencyController), out CurrencySaveData currencySave);
            CurrencyController.Init(BaseSettings<CurrencyBaseSettings, CurrencySettings>.Settings, currencySave);
            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(GameTimeController), out GameTimeSaveData timeSave);
            GameTimeController.Init(timeSave);
            GameTimeController.StartTimer();
            OnShutdown(CurrencyController.Deinit);
            OnShutdown(GameTimeController.Deinit);
        }

        /// <summary>
        /// A scene object as the level holds it: inactive while its components are added and their
        /// serialized references filled, then active (Awake runs).
        /// </summary>
        public static T Place<T>(string name = null, bool active = true) where T : Component
        {
            var go = new GameObject(name ?? typeof(T).Name);
            go.SetActive(false);
            var component = go.AddComponent<T>();
            Placeholders.Wire(go);
            go.SetActive(active);
            return component;
        }

        /// <summary>
        /// The save is written, the scene goes and the game starts again on that save.
        /// </summary>
        public static void SaveAndReload(Action start)
        {
            SaveLoadingController.SaveAllModules();
            for (int i = _deinits.Count - 1; i >= 0; i--) _deinits[i]();
            _deinits.Clear();
            Boot(SaveFolder);
            start();
        }

        public static void StartJournal()
        {
            JournalController.Init();
            OnShutdown(JournalController.Deinit);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Engine.Frame(FRAME);
        }

        public static void Seconds(float seconds) => Frames(Mathf.CeilToInt(seconds / FRAME));

        public static T Field<T>(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null) return (T)field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static void SetField(object target, string name, object value)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static void Shutdown()
        {
            for (int i = _deinits.Count - 1; i >= 0; i--) _deinits[i]();
            _deinits.Clear();
            Driver.OnUpdate = null;
            Driver.OnLateUpdate = null;
            Engine.Reset();
            if (SaveFolder != null && Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
        }
    }

    public class StoryTests : IDisposable
    {
        public StoryTests() => StoryGame.Boot();

        public void Dispose() => StoryGame.Shutdown();

        // ---- experience ----

        [Fact]
        public void ExperienceIsEarnedSpentShownOnTheHudAndSaved()
        {
            var counter = StoryGame.Place<CurrencyStateView>("ExpCounter");
            StoryGame.StartCurrencyAndTime();
            CurrencyViewController.Init();
            var amountText = StoryGame.Field<TMP_Text>(counter, "amountText");
            Assert.Equal("0", amountText.text);
            Assert.Equal("Icon_Exp", StoryGame.Field<Image>(counter, "currencyIcon").sprite.name);

            CurrencyController.AddCurrency(CurrencyType.Exp, 40);
            Assert.True(CurrencyController.HasEnoughCurrency(CurrencyType.Exp, 40));
            CurrencyController.SubtractCurrency(CurrencyType.Exp, 15);
            Assert.Equal(25, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
            Assert.Equal("25", amountText.text);

            SaveLoadingController.SaveAllModules();
            CurrencyController.Deinit();
            SaveLoadingController.Init();
            CurrencyController.Preinit();
            StoryGame.StartCurrencyAndTime();
            Assert.Equal(25, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
        }

        [Fact]
        public void CurrencyCommandsListTheCurrenciesAndAddToOne()
        {
            StoryGame.StartCurrencyAndTime();

            CommandController.Execute("currencylist");
            Assert.Equal("Exp -- 0\n", CommandController.Scrollback.Last());

            CommandController.Execute("currencyadd 0 5");
            Assert.Equal(5, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
        }

        [Fact]
        public void CurrencyNeverGoesBelowZeroAndDeathTakesItsShare()
        {
            StoryGame.StartCurrencyAndTime();
            CurrencyController.AddCurrency(CurrencyType.Exp, 10);
            CurrencyController.SubtractCurrency(CurrencyType.Exp, 25);
            Assert.Equal(0, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));

            // The settings take 20 % on death, rounded down.
            CurrencyController.AddCurrency(CurrencyType.Exp, 99);
            CurrencyController.SubtractAmountsOnDeath();
            Assert.Equal(80, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
        }

        [Fact]
        public void HudCountersOfAReloadedSceneKeepUpdating()
        {
            var first = StoryGame.Place<CurrencyStateView>("ExpCounter");
            StoryGame.StartCurrencyAndTime();
            CurrencyViewController.Init();

            // The main scene is left and loaded again: its counters are new objects.
            CurrencyController.Deinit();
            UnityEngine.Object.DestroyImmediate(first.gameObject);
            var second = StoryGame.Place<CurrencyStateView>("ExpCounter");
            StoryGame.StartCurrencyAndTime();
            CurrencyViewController.Init();

            CurrencyController.AddCurrency(CurrencyType.Exp, 7);
            Assert.Equal("7", StoryGame.Field<TMP_Text>(second, "amountText").text);
        }

        // ---- cutscene ----

        private static CutsceneController StartCutscenes()
        {
            var controller = StoryGame.Place<CutsceneController>("Cutscene");
            StoryGame.StartCurrencyAndTime();
            CutsceneController.Init();
            return controller;
        }

        [Fact]
        public void CutscenePlaysToItsEndThenHandsBackInput()
        {
            StartCutscenes();
            bool ended = false;
            CutsceneController.Play(CutsceneType.WakingUp, () => ended = true);
            Assert.True(CutsceneController.IsPlaying);
            Assert.True(Input.IsRegionOnStack(Input.InputRegion.Cutscene));

            // The clip lasts 4 s; then the screen fades out (1 s) and in (0.5 s).
            StoryGame.Seconds(3.9f);
            Assert.True(CutsceneController.IsPlaying);
            StoryGame.Seconds(0.2f);
            Assert.False(CutsceneController.IsPlaying);
            Assert.False(ended);
            StoryGame.Seconds(1.6f);
            Assert.True(ended);
            Assert.False(Input.IsRegionOnStack(Input.InputRegion.Cutscene));
        }

        [Fact]
        public void HoldingSkipForASecondSkipsTheCutsceneAndALetGoDrainsTheMeter()
        {
            StartCutscenes();
            bool ended = false;
            CutsceneController.Play(CutsceneType.WakingUp, () => ended = true);
            var skip = Input.ControlScheme.Default.Skip;

            skip.StandInPress();
            StoryGame.Seconds(0.5f);
            skip.StandInRelease();
            StoryGame.Seconds(0.6f);
            Assert.True(CutsceneController.IsPlaying);

            skip.StandInPress();
            StoryGame.Seconds(1.05f);
            skip.StandInRelease();
            Assert.False(CutsceneController.IsPlaying);
            StoryGame.Seconds(1.6f);
            Assert.True(ended);
        }

        // ---- combat tutorial ----

        [Fact]
        public void CombatTutorialPausesGameTimeUntilItsContinueButton()
        {
            StoryGame.StartCurrencyAndTime();
            var popup = StoryGame.Place<CombatTutorialPopup>("CombatTutorialPopup");
            popup.Open();
            Assert.True(GameTimeController.ModuleState.GamePaused);
            Assert.True(Input.IsRegionOnStack(Input.InputRegion.CombatTutorialPopup));
            float before = GameTimeController.GetGameTime();
            StoryGame.Seconds(0.5f);
            Assert.Equal(before, GameTimeController.GetGameTime());

            StoryGame.Field<AlvetroButton>(popup, "continueButton").OnClick.Invoke();
            Assert.False(GameTimeController.ModuleState.GamePaused);
            Assert.False(StoryGame.Field<GameObject>(popup, "mainGameObject").activeSelf);
            StoryGame.Seconds(0.5f);
            Assert.True(GameTimeController.GetGameTime() > before);
        }

        [Fact]
        public void CombatTutorialClosesOnReleaseOfThePrimaryAction()
        {
            StoryGame.StartCurrencyAndTime();
            var popup = StoryGame.Place<CombatTutorialPopup>("CombatTutorialPopup");
            popup.Open();
            var primary = Input.ControlScheme.Default.UIActionPrimary;
            primary.StandInPress();
            StoryGame.Frames(1);
            Assert.True(GameTimeController.ModuleState.GamePaused);
            primary.StandInRelease();
            StoryGame.Frames(1);
            Assert.False(GameTimeController.ModuleState.GamePaused);
            Assert.False(Input.IsRegionOnStack(Input.InputRegion.CombatTutorialPopup));
        }

        // ---- notifications ----

        private static List<NotificationView> StartNotifications(int slots)
        {
            var panel = StoryGame.Place<NotificationPanel>("NotificationPanel");
            var slotTransforms = new RectTransform[slots];
            var views = new List<NotificationView>();
            for (int i = 0; i < slots; i++)
            {
                slotTransforms[i] = new GameObject("Slot" + i).AddComponent<RectTransform>();
                slotTransforms[i].position = new Vector3(0f, 100f * i, 0f);
                views.Add(StoryGame.Place<NotificationView>("NotificationView" + i));
            }
            StoryGame.SetField(panel, "notificationSlots", slotTransforms);
            StoryGame.StartCurrencyAndTime();
            NotificationViewController.Init(BaseSettings<NotificationBaseSettings, NotificationSettings>.Settings);
            StoryGame.Driver.OnUpdate += NotificationViewController.Update;
            return views;
        }

        private static string ShownText(NotificationView view) => StoryGame.Field<TMP_Text>(view, "notificationText").text;

        [Fact]
        public void NotificationsBeyondTheFreeSlotsWaitInTheQueueAndShowInTurn()
        {
            var views = StartNotifications(2);
            NotificationViewController.ShowNewNotification(null, "first");
            NotificationViewController.ShowNewNotification(null, "second");
            NotificationViewController.ShowNewNotification(null, "third", "+5");

            Assert.Equal(new[] { "first", "second" }, views.Where(v => v.gameObject.activeSelf).Select(ShownText).OrderBy(t => t));
            Assert.Equal(new Vector3(0f, 100f, 0f), views.First(v => ShownText(v) == "second").transform.position);

            // Shown for 3 s, then a 0.25 s fade: a view is free again and the queued one shows.
            StoryGame.Seconds(3.4f);
            var third = views.Single(v => v.gameObject.activeSelf);
            Assert.Equal("third", ShownText(third));
            Assert.Equal("+5", StoryGame.Field<TMP_Text>(third, "notificationIconText").text);
            Assert.Equal(new Vector3(0f, 0f, 0f), third.transform.position);

            StoryGame.Seconds(3.5f);
            Assert.DoesNotContain(views, v => v.gameObject.activeSelf);
        }

        [Fact]
        public void NotificationsBeyondTheQueueLimitAreDropped()
        {
            var views = StartNotifications(1);
            for (int i = 0; i < 40; i++)
                NotificationViewController.ShowNewNotification(null, "n" + i);

            var shown = new List<string>();
            for (int frame = 0; frame < 40 * 4 * 60; frame++)
            {
                var active = views.FirstOrDefault(v => v.gameObject.activeSelf);
                if (active != null && (shown.Count == 0 || shown[^1] != ShownText(active))) shown.Add(ShownText(active));
                StoryGame.Frames(1);
            }

            // One on screen and 32 waiting: the last seven were dropped.
            Assert.Equal(33, shown.Count);
            Assert.Equal("n32", shown[^1]);
        }
        // ---- journal ----

        [Fact]
        public void CollectedNoteAndPhotoAreKeptInPickupOrderAndSaved()
        {
            StoryGame.StartCurrencyAndTime();
            StoryGame.StartJournal();
            var added = new List<(JournalItemType, string)>();
            JournalController.JournalItemAdded.AddListener((type, id) => added.Add((type, id)));

            Assert.True(JournalController.AddJournalItem(JournalItemType.Photo, "Photo_Lighthouse"));
            Assert.True(JournalController.AddJournalItem(JournalItemType.Note, "Note_HermitLetter"));
            Assert.Equal(new[] { (JournalItemType.Photo, "Photo_Lighthouse"), (JournalItemType.Note, "Note_HermitLetter") }, added);
            Assert.True(JournalController.IsNoteCollected("Note_HermitLetter"));
            Assert.True(JournalController.CheckIfHasJournalItem(JournalItemType.Photo, "Photo_Lighthouse"));

            StoryGame.SaveAndReload(() =>
            {
                StoryGame.StartCurrencyAndTime();
                StoryGame.StartJournal();
            });
            Assert.Equal(new[] { "Note_HermitLetter" }, JournalController.NotesIds);
            Assert.Equal(new[] { "Photo_Lighthouse" }, JournalController.PhotosIds);
        }

        [Fact]
        public void AJournalItemHeldAlreadyOrUnknownIsNotAddedAgain()
        {
            StoryGame.StartCurrencyAndTime();
            StoryGame.StartJournal();
            int raised = 0;
            JournalController.JournalItemAdded.AddListener((_, _) => raised++);

            Assert.True(JournalController.AddJournalItem(JournalItemType.Note, "Note_HermitLetter"));
            Assert.False(JournalController.AddJournalItem(JournalItemType.Note, "Note_HermitLetter"));
            Assert.False(JournalController.AddJournalItem(JournalItemType.Note, "Note_Nowhere"));
            // A photo id is not a note.
            Assert.False(JournalController.AddJournalItem(JournalItemType.Note, "Photo_Lighthouse"));
            Assert.Equal(1, raised);
            Assert.Single(JournalController.NotesIds);
        }
    }
}
