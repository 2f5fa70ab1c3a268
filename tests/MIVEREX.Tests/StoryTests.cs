/*
 * Runs the game headless, one story job at a time, and checks what the player would see and what
 * the save keeps. StoryGame starts the host through GameFixture on a per-test save folder and
 * advances time only by stepping Engine frames. It also presses input actions directly and places
 * level objects whose private fields are set by reflection. StoryTests gives each test a new
 * folder in its constructor and collects every error or exception logged meanwhile. Dispose then
 * shuts the game down and fails the test if any were logged. Many tests call SaveAndReload midway,
 * passing the same placer again, to check that state survives a fresh load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ALVETRO;
using ALVETRO.ThirdParty.Steam;
using MIVEREX.AreaTriggers;
using MIVEREX.CombatTutorial;
using MIVEREX.Currency;
using MIVEREX.Cutscene;
using MIVEREX.DayNightCycle;
using MIVEREX.DeliveryPoints;
using MIVEREX.DialogueSystemWrapper;
using MIVEREX.Equipment;
using MIVEREX.Hints;
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.Journal;
using MIVEREX.Notifications;
using MIVEREX.Player;
using MIVEREX.Quests;
using MIVEREX.SaveLoading;
using MIVEREX.SceneSequence;
using MIVEREX.SurvivedStreak;
using MIVEREX.Time;
using TMPro;
using PixelCrushers.DialogueSystem;
using Wrappers = PixelCrushers.DialogueSystem.Wrappers;
using QuestState = MIVEREX.Quests.QuestState;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace MIVEREX.Tests
{
    using Input = MIVEREX.Input;

    /// <summary>
    /// The game started through GameFixture on a fresh save folder, and the calls the story jobs'
    /// views make; the scene objects a job acts on are placed as the level would hold them.
    /// </summary>
    internal static class StoryGame
    {
        /// <summary>
        /// The same step GameFixture uses, so the frame counts from Seconds match the fixture's own
        /// timing.
        /// </summary>
        public const float FRAME = GameFixture.FRAME;

        /// <summary>
        /// Static, so only one folder is in use at a time. The StoryTests constructor sets it
        /// before any Start, and Start, SaveAndReload and Shutdown all read it. xunit runs the
        /// tests of one class one after another, so each test works on its own folder.
        /// </summary>
        public static string SaveFolder { get; set; }

        /// <summary>
        /// Engine.Ticked is reached through the type, so a subscription outlives the test that made
        /// it. This list lets Shutdown remove exactly the hooks added through EveryFrame.
        /// </summary>
        private static readonly List<Action> _frameHooks = new List<Action>();

        /// <summary>
        /// A new game started as the host does, run past the wake-up cutscene, the wake-up and the
        /// first hint: gameplay with its clock running.
        /// </summary>
        public static void Start(Action placeInScene = null)
        {
            // placeInScene may be null here. GameFixture takes it along with the folder, so the
            // objects exist when the scene's references are filled.
            GameFixture.Start(SaveFolder, placeInScene);
            // A fixed 15 s rather than a wait on some condition, so every test that starts through
            // here begins at the same game clock.
            Seconds(15f);
        }

        /// <summary>
        /// The save is written, the scene goes and the game starts again on that save.
        /// </summary>
        public static void SaveAndReload(Action placeInScene = null)
        {
            // The modules write their state while the old game still runs. Stop then drops the
            // scene, and Start reads that save back from the same folder.
            SaveLoadingController.SaveAllModules();
            GameFixture.Stop();
            // Objects placed in the first run go with the old scene, so callers pass the same
            // placer again. The reloaded save then finds the objects it refers to, for example a
            // woodpile with the same id.
            GameFixture.Start(SaveFolder, placeInScene);
        }

        /// <summary>A game loaded on its save starts with the player in bed: lying, then waking up.</summary>
        public static void AwaitWakeUp() => Seconds(3f);

        /// <summary>Runs after each frame's Update, until the test ends.</summary>
        public static void EveryFrame(Action hook)
        {
            // Kept in both places: the event runs the hook after each Update, and the list lets
            // Shutdown remove it.
            _frameHooks.Add(hook);
            Engine.Ticked += hook;
        }

        public static void Shutdown()
        {
            // Hooks are removed before Stop, so nothing a test recorded keeps running into the
            // next test's game.
            foreach (Action hook in _frameHooks) Engine.Ticked -= hook;
            _frameHooks.Clear();
            GameFixture.Stop();
            // A recursive delete removes everything SaveAndReload wrote. The existence check skips
            // the delete when no folder was created on disk.
            if (SaveFolder != null && Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
        }

        /// <summary>A scene object as the level holds it (the scene load fills its serialized references).</summary>
        public static T Place<T>(string name = null) where T : Component => new GameObject(name ?? typeof(T).Name).AddComponent<T>();

        /// <summary>An object the host's main scene holds.</summary>
        public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>(FindObjectsInactive.Include);

        /// <summary>
        /// A note or photo lying in the level.
        /// </summary>
        public static JournalItemView PlaceJournalItem(JournalItemType type, string id, Vector3 position)
        {
            // The id doubles as the object's name, which helps when telling placed items apart in
            // a scene.
            var view = Place<JournalItemView>(id);
            // The view's fields are not public, so GameFixture.SetField writes them by name. The
            // strings must match the view's field names exactly.
            SetField(view, "journalItemType", type);
            SetField(view, "journalItemID", id);
            view.transform.position = position;
            return view;
        }

        /// <summary>
        /// Shared definitions that the tests both give and count with. The numbers passed to the
        /// constructor are used exactly as written.
        /// </summary>
        public static readonly ItemDefinition Stick = new ItemDefinition(ItemType.Material, 0, 0);
        public static readonly ItemDefinition Charcoal = new ItemDefinition(ItemType.Material, 0, 1);

        public static void GiveItems(ItemDefinition definition, int count)
        {
            // Each item is made at its MaxDurability from ItemDatabase, and count is passed on
            // separately, so one Item value stands for the whole stack being added.
            var item = new Item(definition, ItemDatabase.GetItemSettings(definition).MaxDurability);
            InventoryController.TryAddItemsToStorage(item, out int notAdded, count);
            // A storage without room would fail the test here, at the moment of giving, rather
            // than at a later count check.
            Assert.Equal(0, notAdded);
        }

        /// <summary>The woodpile the delivery job acts on.</summary>
        public static DeliveryPointView PlaceWoodpile() => PlaceDeliveryPoint("HermitWoodpile", new Vector3(5f, 0f, 5f));

        public static Transform PlaceHermit()
        {
            // The actor name ties this view to the dialogue database's Hermit, and the key names
            // its shown name.
            var hermit = Place<DialogueCharacterView>("Hermit");
            SetField(hermit, "actor", "Hermit");
            SetField(hermit, "displayNameKey", "CHARACTER_HERMIT");
            // Placed well away from the woodpile at (5, 0, 5), so standing one unit from either
            // object is far from the other.
            hermit.transform.position = new Vector3(-5f, 0f, 2f);
            return hermit.transform;
        }

        public static DeliveryPointView PlaceDeliveryPoint(string id, Vector3 position)
        {
            var view = Place<DeliveryPointView>(id);
            // One DeliveryPointID, equal to the object's name. The controller's data for that id
            // sets the requirements, for example three sticks for HermitWoodpile as the tests
            // count them.
            SetField(view, "deliveryPointIDs", new List<DeliveryPointID> { new DeliveryPointID { ID = id } });
            view.transform.position = position;
            return view;
        }

        /// <summary>The area by the shore a new game walks into, with its first conversation.</summary>
        public static void PlaceArrival()
        {
            var zone = Place<AreaTriggerView>("LakeshoreArrival");
            SetField(zone, "ID", new AreaTriggerID("LakeshoreArrival"));
            // A trigger collider is needed for the player's collider to enter it.
            zone.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            zone.transform.position = new Vector3(0f, 1f, -6f);
            // A default box of size 1 scaled by 4 spans x from -2 to 2 and z from -8 to -4.
            // Walking toward -z from the origin therefore enters it after about four units.
            zone.transform.localScale = new Vector3(4f, 4f, 4f);
        }

        /// <summary>
        /// A new game with the arrival and the given level objects, walked into the arrival area
        /// and talked through: interaction is unlocked.
        /// </summary>
        public static void StartArrived(Action placeInScene)
        {
            // Unlike Start, this wraps placeInScene in its own lambda and calls it directly, so it
            // must not be null.
            Start(() => { PlaceArrival(); placeInScene(); });
            // Walking down (-z) for 1.5 s carries the player from where the game woke up into the
            // arrival box.
            Walk(new Vector2(0f, -1f), 1.5f);
            // A single continue must end the arrival talk. The assert stops any later test step
            // from running inside a conversation.
            Continue();
            Assert.False(DialogueManager.isConversationActive);
        }

        /// <summary>Holds the move stick for the given seconds, then lets it go.</summary>
        public static void Walk(Vector2 direction, float seconds)
        {
            // The value stays set across every frame of the wait, as a held stick would.
            Input.ControlScheme.Default.Move.StandInSetValue(direction);
            Seconds(seconds);
            Input.ControlScheme.Default.Move.StandInSetValue(Vector2.zero);
            // One more frame lets the zero value be read, so the player has stopped when the
            // method returns.
            Frames(1);
        }

        public static void Press(UnityEngine.InputSystem.InputAction action)
        {
            // Press and release land on separate frames, so both the pressed and the released edge
            // are seen.
            action.StandInPress();
            Frames(1);
            action.StandInRelease();
            Frames(1);
        }

        /// <summary>Steps up to an object and presses the interaction key (past the cooldown of the last one).</summary>
        public static void Interact(Transform target)
        {
            // The player is placed one unit toward -z of the target rather than walked there, so
            // where the player stood before does not matter.
            PlayerController.PlayerTransform.position = target.position + new Vector3(0f, 0f, -1f);
            Seconds(0.25f);
            Press(Input.ControlScheme.Default.Interaction);
        }

        /// <summary>
        /// Holds the popup's deliver-or-complete action past its hold time, then lets go.
        /// </summary>
        public static void HoldDeliver()
        {
            // The hold length comes from the settings plus a 0.1 s margin, so a changed hold time
            // needs no change here.
            var action = Input.ControlScheme.Default.UIActionTertiary;
            action.StandInPress();
            Seconds(DeliveryPointsController.Settings.ButtonHoldTime + 0.1f);
            action.StandInRelease();
            // Two frames after the release give the popup time to act on the completed hold before
            // the caller checks state.
            Frames(2);
        }

        /// <summary>
        /// Presses the dialogue's continue (the "Continue" action the continue button answers).
        /// </summary>
        public static void Continue()
        {
            // One frame first, so a conversation or line the caller has just started is up before
            // the continue key is read.
            Frames(1);
            Press(Input.ControlScheme.Default.DialogueSkipButton);
        }

        /// <summary>
        /// Waits for the response menu, then picks the highlighted (first) answer or moves down to
        /// the second, as the dialogue input does.
        /// </summary>
        public static void ChooseResponse(int index)
        {
            // The menu shows a few frames after the line; a held stick moves at most every 0.2 s.
            Seconds(0.25f);
            var actions = Input.ControlScheme.Default;
            // index 0 moves nothing and picks the first answer. index 1 gives one down move, then
            // the choose.
            for (int i = 0; i < index; i++)
            {
                actions.UIMove.StandInSetValue(new Vector2(0f, -1f));
                Frames(1);
                // The stick returns to zero for a frame between moves, so each pass counts as one
                // step down.
                actions.UIMove.StandInSetValue(Vector2.zero);
                Frames(1);
            }
            actions.UIDialogueChoose.StandInPress();
            Frames(1);
            actions.UIDialogueChoose.StandInRelease();
            Frames(1);
        }

        public static void Frames(int count)
        {
            // Time moves only here: each Engine.Frame advances the game by FRAME.
            for (int i = 0; i < count; i++) Engine.Frame(FRAME);
        }

        /// <summary>
        /// Rounds up, so at least the given time passes. For example, with a frame of 0.02 s, 0.25
        /// s gives 12.5 and so 13 frames.
        /// </summary>
        public static void Seconds(float seconds) => Frames(Mathf.CeilToInt(seconds / FRAME));

        /// <summary>
        /// Both accessors forward to GameFixture, which reads or writes non-public fields by name.
        /// </summary>
        public static T Field<T>(object target, string name) => GameFixture.Field<T>(target, name);

        public static void SetField(object target, string name, object value) => GameFixture.SetField(target, name, value);
    }

    /// <summary>
    /// xunit creates a new instance for each test, so the constructor and Dispose bracket every
    /// single test.
    /// </summary>
    public class StoryTests : IDisposable
    {
        /// <summary>
        /// Messages logged as errors or exceptions while the test runs, including during shutdown.
        /// </summary>
        private readonly List<string> _errors = new List<string>();

        private void OnLogged(LogType type, string message)
        {
            // Warnings and plain logs are ignored. Only errors and exceptions can fail a test.
            if (type == LogType.Error || type == LogType.Exception) _errors.Add(message);
        }

        public StoryTests()
        {
            // A new folder for each test, so no save from an earlier test is loaded.
            StoryGame.SaveFolder = GameFixture.NewSaveFolder();
            UnityEngine.Debug.Logged += OnLogged;
        }

        public void Dispose()
        {
            // Shutdown runs before the log handler is removed, so errors logged during teardown
            // still count.
            StoryGame.Shutdown();
            UnityEngine.Debug.Logged -= OnLogged;
            // A test whose own asserts all passed still fails here if anything logged an error or
            // an exception.
            Assert.Empty(_errors);
        }

        // ---- experience ----

        [Fact]
        public void ExperienceIsEarnedSpentShownOnTheHudAndSaved()
        {
            StoryGame.Start();
            var counter = StoryGame.Find<CurrencyStateView>();
            var amountText = StoryGame.Field<TMP_Text>(counter, "amountText");
            // A new game holds no experience, and the HUD counter shows it as the plain number.
            Assert.Equal("0", amountText.text);
            Assert.Equal("Icon_Exp", StoryGame.Field<Image>(counter, "currencyIcon").sprite.name);

            CurrencyController.AddCurrency(CurrencyType.Exp, 40);
            Assert.True(CurrencyController.HasEnoughCurrency(CurrencyType.Exp, 40));
            CurrencyController.SubtractCurrency(CurrencyType.Exp, 15);
            // 40 added, then 15 taken, leaves 25, and the HUD text follows at once.
            Assert.Equal(25, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
            Assert.Equal("25", amountText.text);

            // The main scene is loaded again: its counter is a new object, which keeps updating.
            StoryGame.SaveAndReload();
            // The amount comes back from the save rather than starting at zero.
            Assert.Equal(25, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
            CurrencyController.AddCurrency(CurrencyType.Exp, 7);
            // The counter is found again, because the object held from before the reload belongs
            // to the old scene. 25 plus 7 shows as "32".
            Assert.Equal("32", StoryGame.Field<TMP_Text>(StoryGame.Find<CurrencyStateView>(), "amountText").text);
        }

        [Fact]
        public void CurrencyCommandsListTheCurrenciesAndAddToOne()
        {
            StoryGame.Start();

            // One line per currency in the form "name -- amount", ending with a newline.
            Assert.Equal("Exp -- 0\n", GameFixture.Type("currencylist"));

            // The command's first argument 0 selects Exp, as the assert on Exp shows.
            GameFixture.Type("currencyadd 0 5");
            Assert.Equal(5, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
        }

        [Fact]
        public void CurrencyNeverGoesBelowZeroAndDeathTakesItsShare()
        {
            StoryGame.Start();
            CurrencyController.AddCurrency(CurrencyType.Exp, 10);
            CurrencyController.SubtractCurrency(CurrencyType.Exp, 25);
            // Taking 25 from 10 stops at 0 instead of going negative.
            Assert.Equal(0, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));

            // The settings take 20 % on death, rounded down.
            CurrencyController.AddCurrency(CurrencyType.Exp, 99);
            CurrencyController.SubtractAmountsOnDeath();
            // 99 at 20 % is 19.8, rounded down to 19, and 99 − 19 leaves 80.
            Assert.Equal(80, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
        }

        // ---- cutscene ----

        [Fact]
        public void CutscenePlaysToItsEndThenHandsBackInput()
        {
            StoryGame.Start();
            bool ended = false;
            // The callback fires only after the fades, not when the clip stops.
            CutsceneController.Play(CutsceneType.WakingUp, () => ended = true);
            Assert.True(CutsceneController.IsPlaying);
            Assert.True(Input.IsRegionOnStack(Input.InputRegion.Cutscene));

            // The clip lasts 4 s; then the screen fades out (1 s) and in (0.5 s).
            StoryGame.Seconds(3.9f);
            Assert.True(CutsceneController.IsPlaying);
            StoryGame.Seconds(0.2f);
            // At 4.1 s the 4 s clip is over, but the fades are still running.
            Assert.False(CutsceneController.IsPlaying);
            Assert.False(ended);
            StoryGame.Seconds(1.6f);
            // 4.1 s + 1.6 s = 5.7 s passes the clip plus the 1 s and 0.5 s fades, which end at 5.5
            // s.
            Assert.True(ended);
            Assert.False(Input.IsRegionOnStack(Input.InputRegion.Cutscene));
        }

        [Fact]
        public void HoldingSkipForASecondSkipsTheCutsceneAndALetGoDrainsTheMeter()
        {
            StoryGame.Start();
            bool ended = false;
            CutsceneController.Play(CutsceneType.WakingUp, () => ended = true);
            var skip = Input.ControlScheme.Default.Skip;

            skip.StandInPress();
            // Half a second of holding fills the meter only halfway.
            StoryGame.Seconds(0.5f);
            skip.StandInRelease();
            // 0.6 s after letting go the meter has drained, so the next hold starts from empty.
            StoryGame.Seconds(0.6f);
            Assert.True(CutsceneController.IsPlaying);

            skip.StandInPress();
            // 1.05 s is just past the one second the skip needs, starting from an empty meter.
            StoryGame.Seconds(1.05f);
            skip.StandInRelease();
            Assert.False(CutsceneController.IsPlaying);
            // 1.6 s covers the 1.5 s of fading out and in before the callback.
            StoryGame.Seconds(1.6f);
            Assert.True(ended);
        }

        // ---- combat tutorial ----

        /// <summary>An area trigger of a scene sequence, as the level holds it.</summary>
        private static void PlaceSequenceTrigger(string triggerID, Vector3 position)
        {
            // Only the id is set. The trigger's position decides where walking or standing sets it
            // off.
            var trigger = StoryGame.Place<SequenceAreaTriggerView>(triggerID);
            StoryGame.SetField(trigger, "triggerID", triggerID);
            trigger.transform.position = position;
        }

        [Fact]
        public void TheCombatTutorialOpensOnTheWayToTheWolfDenAndPausesGameTimeUntilItsContinueButton()
        {
            // The trigger lies at z = 8, straight ahead of a player who walks +y on the stick.
            StoryGame.Start(() => PlaceSequenceTrigger("Trigger_WolfDen", new Vector3(0f, 0f, 8f)));
            var popup = StoryGame.Find<CombatTutorialPopup>();
            // The popup is shut before the player reaches the trigger.
            Assert.False(StoryGame.Field<GameObject>(popup, "mainGameObject").activeSelf);

            StoryGame.Walk(new Vector2(0f, 1f), 1f);
            Assert.True(StoryGame.Field<GameObject>(popup, "mainGameObject").activeSelf);
            Assert.True(GameTimeController.ModuleState.GamePaused);
            Assert.True(Input.IsRegionOnStack(Input.InputRegion.CombatTutorialPopup));
            float before = GameTimeController.GetGameTime();
            StoryGame.Seconds(0.5f);
            // Game time does not move at all while the popup holds it paused.
            Assert.Equal(before, GameTimeController.GetGameTime());

            // The button's OnClick is invoked directly, without going through input.
            StoryGame.Field<AlvetroButton>(popup, "continueButton").OnClick.Invoke();
            Assert.False(GameTimeController.ModuleState.GamePaused);
            Assert.False(StoryGame.Field<GameObject>(popup, "mainGameObject").activeSelf);
            StoryGame.Seconds(0.5f);
            // Once the popup is closed, game time moves again with the frames.
            Assert.True(GameTimeController.GetGameTime() > before);
        }

        [Fact]
        public void CombatTutorialClosesOnReleaseOfThePrimaryAction()
        {
            StoryGame.Start();
            StoryGame.Find<CombatTutorialPopup>().Open();
            var primary = Input.ControlScheme.Default.UIActionPrimary;
            primary.StandInPress();
            StoryGame.Frames(1);
            // A press alone does not close the popup. The release does.
            Assert.True(GameTimeController.ModuleState.GamePaused);
            primary.StandInRelease();
            StoryGame.Frames(1);
            Assert.False(GameTimeController.ModuleState.GamePaused);
            Assert.False(Input.IsRegionOnStack(Input.InputRegion.CombatTutorialPopup));
        }

        // ---- notifications ----

        /// <summary>A new game, and the notice views of the scene's notification panel.</summary>
        private static List<NotificationView> StartNotifications()
        {
            StoryGame.Start();
            // Inactive views are included, because the idle slots are hidden. The same objects
            // show later notices, so the list is taken once and reused.
            return UnityEngine.Object.FindObjectsByType<NotificationView>(FindObjectsInactive.Include, FindObjectsSortMode.None).ToList();
        }
        private static string ShownText(NotificationView view) => StoryGame.Field<TMP_Text>(view, "notificationText").text;

        [Fact]
        public void NotificationsBeyondTheFreeSlotsWaitInTheQueueAndShowInTurn()
        {
            var views = StartNotifications();
            // The first argument is null in every call, and only the text varies.
            NotificationViewController.ShowNewNotification(null, "first");
            NotificationViewController.ShowNewNotification(null, "second");
            NotificationViewController.ShowNewNotification(null, "third");
            // The fourth notice carries a second text, which shows in the icon text field.
            NotificationViewController.ShowNewNotification(null, "fourth", "+5");

            // The panel's three slots are taken from the bottom up.
            Assert.Equal(new[] { "first", "second", "third" }, views.Where(v => v.gameObject.activeSelf).Select(ShownText).OrderBy(t => t));
            // The second notice sits in the second slot from the bottom, 100 units above the
            // first.
            Assert.Equal(new Vector3(0f, 100f, 0f), views.First(v => ShownText(v) == "second").transform.position);

            // Shown for 3 s, then a 0.25 s fade: a view is free again and the queued one shows.
            StoryGame.Seconds(3.4f);
            // All three notices were shown in the same frame, so they free up together and only
            // the fourth is on screen.
            var fourth = views.Single(v => v.gameObject.activeSelf);
            Assert.Equal("fourth", ShownText(fourth));
            Assert.Equal("+5", StoryGame.Field<TMP_Text>(fourth, "notificationIconText").text);
            // The fourth takes the freed bottom slot at the origin.
            Assert.Equal(new Vector3(0f, 0f, 0f), fourth.transform.position);

            StoryGame.Seconds(3.5f);
            // 3.5 s more passes its 3 s plus the 0.25 s fade.
            Assert.DoesNotContain(views, v => v.gameObject.activeSelf);
        }

        [Fact]
        public void NotificationsBeyondTheQueueLimitAreDropped()
        {
            var views = StartNotifications();
            for (int i = 0; i < 40; i++)
                NotificationViewController.ShowNewNotification(null, "n" + i);

            var shown = new List<string>();
            for (int frame = 0; frame < 50 * 60; frame++)
            {
                // ToList finishes reading shown before AddRange changes it. Except keeps only the
                // texts not yet recorded, in the order they first appear.
                shown.AddRange(views.Where(v => v.gameObject.activeSelf).Select(ShownText).Except(shown).ToList());
                StoryGame.Frames(1);
            }

            // Three on screen and 32 waiting: the last five were dropped.
            Assert.Equal(35, shown.Count);
            // n34 being the last shown confirms that the dropped notices were the newest ones, n35
            // to n39, and not the oldest.
            Assert.Equal("n34", shown[^1]);
        }
        // ---- journal ----

        [Fact]
        public void AJournalItemHeldAlreadyOrUnknownIsNotAddedAgain()
        {
            StoryGame.Start();
            int raised = 0;
            // Counts the added event, so the test shows that only the first, accepted add raises
            // it.
            JournalController.JournalItemAdded.AddListener((_, _) => raised++);

            Assert.True(JournalController.AddJournalItem(JournalItemType.Note, "Note_HermitLetter"));
            // The same note a second time returns false.
            Assert.False(JournalController.AddJournalItem(JournalItemType.Note, "Note_HermitLetter"));
            // An id the journal does not know is refused.
            Assert.False(JournalController.AddJournalItem(JournalItemType.Note, "Note_Nowhere"));
            // A photo id is not a note.
            Assert.False(JournalController.AddJournalItem(JournalItemType.Note, "Photo_Lighthouse"));
            Assert.Equal(1, raised);
            Assert.Single(JournalController.NotesIds);
        }
        // ---- delivery points ----

        private static DeliveryPointView StartDeliveryGame()
        {
            // The placer runs during the game start, so the view is filled in by the time Start
            // returns.
            DeliveryPointView view = null;
            StoryGame.StartArrived(() => view = StoryGame.PlaceWoodpile());
            return view;
        }

        [Fact]
        public void ItemsHandedInAtTheWoodpileCompleteItAndWhatItHoldsIsSaved()
        {
            var view = StartDeliveryGame();
            var changed = new List<int>();
            var completed = new List<string>();
            // Called again after the reload. The end result of {2, 3} shows that only the new
            // subscription fires, since a surviving old listener would have added a second 3.
            void Listen()
            {
                // Records the first requirement's delivered count, sticks for this woodpile.
                DeliveryPointsController.OnDeliveryPointStateChanged.AddListener(state => changed.Add(state.DeliveredItemCounts[0]));
                DeliveryPointsController.OnDeliveryPointCompleted.AddListener((_, state) => completed.Add(state.DeliveryPointID));
            }
            Listen();
            // The hermit's quest opens the woodpile.
            DeliveryPointsController.ActivateDeliveryPoint("HermitWoodpile");
            StoryGame.GiveItems(StoryGame.Stick, 2);

            StoryGame.Interact(view.transform);
            Assert.True(Input.IsRegionOnStack(Input.InputRegion.DeliveryPointPopup));
            // The open popup takes its input region and pauses game time.
            Assert.True(GameTimeController.ModuleState.GamePaused);
            StoryGame.HoldDeliver();
            // Both sticks went in, 2 of the 3 needed, in a single state change.
            Assert.Equal(new[] { 2 }, changed);
            // The popup's row for the sticks counts them.
            var row = StoryGame.Field<DeliveryPointRequiredItemView[]>(StoryGame.Find<DeliveryPointPopup>(), "requiredItemViews")[0];
            Assert.Equal("2/3", StoryGame.Field<TMP_Text>(row, "counterText").text);
            Assert.Equal(0, InventoryController.GetTotalItemCount(StoryGame.Stick));
            // Two of three is not enough, so the point is not complete.
            Assert.False(DeliveryPointsController.FindLatestDeliveryPointState().IsCompleted);

            // What the unfinished point holds is saved.
            StoryGame.SaveAndReload(() => view = StoryGame.PlaceWoodpile());
            Listen();
            // The hermit's quest opens the woodpile again.
            StoryGame.AwaitWakeUp();
            DeliveryPointsController.ActivateDeliveryPoint("HermitWoodpile");
            StoryGame.Interact(view.transform);
            // The two sticks delivered before the reload come back with the save.
            Assert.Equal(2, DeliveryPointsController.FindLatestDeliveryPointState().DeliveredItemCounts[0]);
            Assert.False(DeliveryPointsController.IsCompleted("HermitWoodpile"));

            StoryGame.GiveItems(StoryGame.Stick, 2);
            // 2 held plus 2 given makes 4, but only 1 more is needed, so the count reaches 3 and 1
            // stick stays in the inventory.
            StoryGame.HoldDeliver();
            Assert.Equal(new[] { 2, 3 }, changed);
            Assert.Equal(1, InventoryController.GetTotalItemCount(StoryGame.Stick));
            Assert.True(DeliveryPointsController.FindLatestDeliveryPointState().IsCompleted);

            // The first hold filled the point. This second hold performs the completion, which
            // raises OnDeliveryPointCompleted and closes the popup.
            StoryGame.HoldDeliver();
            StoryGame.Frames(2);
            Assert.Equal(new[] { "HermitWoodpile" }, completed);
            Assert.True(DeliveryPointsController.IsCompleted("HermitWoodpile"));
            Assert.False(Input.IsRegionOnStack(Input.InputRegion.DeliveryPointPopup));
            Assert.False(GameTimeController.ModuleState.GamePaused);

            StoryGame.SaveAndReload(() => StoryGame.PlaceWoodpile());
            // The completed state and the leftover stick both come back after a reload.
            Assert.True(DeliveryPointsController.IsDeliveryPointCompleted("HermitWoodpile"));
            Assert.Equal(1, InventoryController.GetTotalItemCount(StoryGame.Stick));
        }

        [Fact]
        public void ThePopupsTrackButtonListsWhatThePointStillNeedsOnTheHudUntilUntracked()
        {
            var view = StartDeliveryGame();
            DeliveryPointsController.ActivateDeliveryPoint("HermitWoodpile");
            StoryGame.GiveItems(StoryGame.Stick, 1);
            var popup = StoryGame.Find<DeliveryPointPopup>();
            var tracker = StoryGame.Find<RequiredItemsTrackingView>();
            var counts = StoryGame.Field<List<TMP_Text>>(tracker, "itemCountTexts");

            StoryGame.Interact(view.transform);
            StoryGame.Field<AlvetroButton>(popup, "trackButton").OnClick.Invoke();
            Assert.True(StoryGame.Field<GameObject>(tracker, "mainGameObject").activeSelf);
            // Only rows for what the point still needs are active: one stick held against three
            // needed.
            Assert.Equal(new[] { "1/3" }, counts.Where(text => text.gameObject.activeSelf).Select(text => text.text));
            // An unmet count uses the basic font material.
            Assert.Equal(ItemsController.Settings.DeliveryPointTrackerBasicMaterial, counts[0].fontSharedMaterial);
            StoryGame.GiveItems(StoryGame.Stick, 2);
            // Sticks given after tracking starts update the HUD without reopening the popup: 1 + 2
            // = 3.
            Assert.Equal("3/3", counts[0].text);
            // Once the count is met, the font switches to the fulfillment material.
            Assert.Equal(ItemsController.Settings.DeliveryPointTrackerFulfillmentMaterial, counts[0].fontSharedMaterial);

            StoryGame.Field<AlvetroButton>(popup, "untrackButton").OnClick.Invoke();
            // Untracking from the popup ends tracking and hides the HUD list.
            Assert.False(RequiredItemsTrackingController.IsTracking);
            Assert.False(StoryGame.Field<GameObject>(tracker, "mainGameObject").activeSelf);
        }

        [Fact]
        public void AnInactivePointTakesNoItems()
        {
            // No ActivateDeliveryPoint call, so the woodpile stays inactive.
            var view = StartDeliveryGame();
            StoryGame.GiveItems(StoryGame.Stick, 3);

            StoryGame.Interact(view.transform);
            StoryGame.HoldDeliver();
            // The hold takes nothing: all three sticks remain, and none are counted as delivered.
            Assert.Equal(3, InventoryController.GetTotalItemCount(StoryGame.Stick));
            Assert.Equal(0, DeliveryPointsController.FindLatestDeliveryPointState().DeliveredItemCounts[0]);
        }

        [Fact]
        public void ItemsHandedInFillEveryRequirementForTheSameItemInTurn()
        {
            DeliveryPointView woodshed = null;
            StoryGame.StartArrived(() =>
            {
                StoryGame.PlaceWoodpile();
                woodshed = StoryGame.PlaceDeliveryPoint("CabinWoodshed", new Vector3(-8f, 0f, 5f));
            });
            // The woodshed wants sticks twice: two, then one more.
            StoryGame.GiveItems(StoryGame.Stick, 5);

            // Only the woodshed is interacted with. The woodpile is placed so that two points
            // exist in the scene.
            StoryGame.Interact(woodshed.transform);
            StoryGame.HoldDeliver();
            var state = DeliveryPointsController.FindLatestDeliveryPointState();
            // One hold fills the first stick requirement with 2, then the second with 1.
            Assert.Equal(new[] { 2, 1 }, state.DeliveredItemCounts);
            Assert.True(state.IsCompleted);
            // 5 given minus 3 delivered leaves 2.
            Assert.Equal(2, InventoryController.GetTotalItemCount(StoryGame.Stick));
        }

        // ---- survival streak ----

        private static void LiveThroughADay()
        {
            // Exactly one day length is skipped. The frame that follows lets the streak controller
            // see the day change.
            GameTimeController.SkipGameTime(DayNightCycleBaseSettings.Settings.FullDayDurationInSeconds);
            StoryGame.Frames(1);
        }

        [Fact]
        public void EachNewDayLivedThroughCountsTowardsTheStreakAndPaysItsReward()
        {
            StoryGame.Start();
            var counter = StoryGame.Find<SurvivedStreakView>();
            var streaks = new List<SurvivedStreakController.SurvivalStreakInfo>();
            SurvivedStreakController.OnSurvivalStreak.AddListener(streaks.Add);

            LiveThroughADay();
            LiveThroughADay();
            // Two days lived give a run of 2, and the record follows it as long as no death
            // intervenes.
            Assert.Equal(2, SurvivedStreakController.DaysSurvivedInARow);
            Assert.Equal(2, SurvivedStreakController.LastDayRecord);
            Assert.Equal("2", StoryGame.Field<TMP_Text>(counter, "daysText").text);
            // Every streak event so far pays 15 Exp and counts as a new record.
            Assert.All(streaks, s => Assert.Equal((CurrencyType.Exp, 15, true), (s.RewardCurrencyType, s.RewardCurrencyAmount, s.IsRecord)));

            StoryGame.SaveAndReload();
            // The run survives the reload.
            Assert.Equal(2, SurvivedStreakController.DaysSurvivedInARow);
            LiveThroughADay();
            // A third day after the reload sets the record to 3, counting on from the saved run.
            Assert.Equal(3, SurvivedStreakController.LastDayRecord);
        }

        [Fact]
        public void DeathStartsTheStreakOverAndKeepsTheRecord()
        {
            StoryGame.Start();
            LiveThroughADay();
            LiveThroughADay();

            // The death screen hides: the run starts over.
            SurvivedStreakViewController.Reinitialize();
            // The run restarts at 0, but the record of 2 is kept.
            Assert.Equal(0, SurvivedStreakController.DaysSurvivedInARow);
            var streaks = new List<SurvivedStreakController.SurvivalStreakInfo>();
            SurvivedStreakController.OnSurvivalStreak.AddListener(streaks.Add);

            LiveThroughADay();
            Assert.Equal(1, SurvivedStreakController.DaysSurvivedInARow);
            Assert.Equal(2, SurvivedStreakController.LastDayRecord);
            // One day against a record of 2 is not a record, so the single event is not flagged as
            // one.
            Assert.False(streaks.Single().IsRecord);
        }

        [Fact]
        public void ADayReachedAgainAfterTimeWentBackIsNotCountedTwice()
        {
            StoryGame.Start();
            LiveThroughADay();
            // Death with time reset to the start of the day, then back over the same day line.
            GameTimeController.SkipGameTime(-DayNightCycleBaseSettings.Settings.FullDayDurationInSeconds);
            StoryGame.Frames(1);
            LiveThroughADay();
            // Crossing the same day line a second time leaves the count at 1.
            Assert.Equal(1, SurvivedStreakController.DaysSurvivedInARow);
        }

        // ---- scene sequences ----

        private static void PlaceHermitCampTrigger() => PlaceSequenceTrigger("Trigger_HermitCamp", new Vector3(20f, 0f, 0f));

        private static Transform StartSequences()
        {
            // The hermit camp trigger is placed at x = 20, far from where the player starts.
            StoryGame.Start(PlaceHermitCampTrigger);
            return PlayerController.PlayerTransform;
        }

        [Fact]
        public void EnteringTheAreaTriggerRunsTheSequenceStepsToTheEndOnce()
        {
            var player = StartSequences();
            // Two frames at the start position do not set off the sequence.
            StoryGame.Frames(2);
            Assert.False(Input.IsRegionOnStack(Input.InputRegion.SceneSequence));

            // Two units from the trigger at (20, 0, 0) is close enough to set it off.
            player.position = new Vector3(18f, 0f, 0f);
            StoryGame.Frames(2);
            // Input is blocked for the sequence's one-second wait.
            Assert.True(Input.IsRegionOnStack(Input.InputRegion.SceneSequence));
            // 1.1 s is just past the sequence's one second, and then the input block is removed.
            StoryGame.Seconds(1.1f);
            Assert.False(Input.IsRegionOnStack(Input.InputRegion.SceneSequence));

            // The trigger is single-use: leaving and entering again does nothing.
            player.position = Vector3.zero;
            StoryGame.Frames(2);
            player.position = new Vector3(18f, 0f, 0f);
            StoryGame.Frames(2);
            Assert.False(Input.IsRegionOnStack(Input.InputRegion.SceneSequence));

            // The used trigger is kept in the save, so after the reload the same position does
            // nothing.
            StoryGame.SaveAndReload(PlaceHermitCampTrigger);
            player = PlayerController.PlayerTransform;
            player.position = new Vector3(18f, 0f, 0f);
            StoryGame.Frames(2);
            Assert.False(Input.IsRegionOnStack(Input.InputRegion.SceneSequence));
        }

        [Fact]
        public void ACompletedSequenceStartedAgainWithoutForceIsSkipped()
        {
            StartSequences();
            // Started directly by id, with no trigger involved. 1.2 s lets its one-second wait
            // finish.
            SceneSequenceController.StartSequence("Seq_HermitCamp");
            StoryGame.Seconds(1.2f);
            Assert.False(Input.IsRegionOnStack(Input.InputRegion.SceneSequence));

            // Without force, a completed sequence does not start again.
            SceneSequenceController.StartSequence("Seq_HermitCamp");
            StoryGame.Frames(1);
            Assert.False(Input.IsRegionOnStack(Input.InputRegion.SceneSequence));
            // With force set to true, the completed sequence runs again and blocks input for its
            // wait.
            SceneSequenceController.StartSequence("Seq_HermitCamp", true);
            StoryGame.Frames(1);
            Assert.True(Input.IsRegionOnStack(Input.InputRegion.SceneSequence));
            StoryGame.Seconds(1.2f);
            Assert.False(Input.IsRegionOnStack(Input.InputRegion.SceneSequence));
        }
        // ---- quests ----

        /// <summary>
        /// The woodpile and the hermit, as the level holds them; a new game past its arrival, or the
        /// game loaded again on its save.
        /// </summary>
        private static Transform StartHermitGame(out DeliveryPointView woodpile, bool reload = false)
        {
            // The placer's objects are handed out through these locals, because placement happens
            // inside the start or the reload.
            DeliveryPointView placed = null;
            Transform hermit = null;
            void Place()
            {
                placed = StoryGame.PlaceWoodpile();
                hermit = StoryGame.PlaceHermit();
            }
            // A reload skips the arrival, since the save already holds it, but it still waits out
            // the wake-up from bed.
            if (reload)
            {
                StoryGame.SaveAndReload(Place);
                StoryGame.AwaitWakeUp();
            }
            else StoryGame.StartArrived(Place);
            woodpile = placed;
            return hermit;
        }

        /// <summary>
        /// Null when the quest is not among the current ones, as for a quest not yet started.
        /// </summary>
        private static QuestState Quest(string id) => QuestController.CurrentQuests.FirstOrDefault(q => q.QuestID == id);

        private static void FillWoodpile(DeliveryPointView woodpile)
        {
            // Three sticks, exactly what the woodpile needs.
            StoryGame.GiveItems(StoryGame.Stick, 3);
            StoryGame.Interact(woodpile.transform);
            // The first hold fills the woodpile, and the second completes it.
            StoryGame.HoldDeliver();
            StoryGame.HoldDeliver();
            StoryGame.Frames(2);
        }

        [Fact]
        public void QuestAcceptedInConversationProgressesThroughItsObjectivesToCompletionAndIsSaved()
        {
            StartHermitGame(out var woodpile);
            var started = new List<string>();
            var newObjectives = new List<string>();
            var completed = new List<string>();
            void Listen()
            {
                QuestController.OnQuestStarted.AddListener(q => started.Add(q.QuestID));
                // Each entry pairs the quest id with the objective set shown when the event fired.
                QuestController.OnNewObjectivesCreated.AddListener(q => newObjectives.Add(q.QuestID + ":" + q.VisibleObjectiveSetIndex));
                QuestController.OnQuestCompleted.AddListener(q => completed.Add(q.QuestID));
            }
            Listen();
            Assert.Null(Quest("Q_HermitWood"));

            // The hermit asks for wood; the player says "I will."
            DialogueManager.StartConversation("Hermit_Greeting", null);
            StoryGame.Continue();
            // Answer 0 is the accepting one. The quest starts with its objective set 0.
            StoryGame.ChooseResponse(0);
            Assert.Equal(new[] { "Q_HermitWood" }, started);
            Assert.Equal(new[] { "Q_HermitWood:0" }, newObjectives);
            Assert.True(Quest("Q_HermitWood").HasNewObjective);
            StoryGame.Continue();
            Assert.False(DialogueManager.isConversationActive);
            // Its first objective opened the woodpile.
            StoryGame.Interact(woodpile.transform);
            Assert.True(DeliveryPointsController.FindLatestDeliveryPointState().IsActive);
            // Closed directly, so FillWoodpile's own interaction opens the popup again.
            UnityEngine.Object.FindObjectOfType<DeliveryPointPopup>(true).Close();

            FillWoodpile(woodpile);
            // Completing the woodpile moves the quest on to objective set 1 without completing it.
            Assert.Equal(new[] { "Q_HermitWood:0", "Q_HermitWood:1" }, newObjectives);
            Assert.Empty(completed);

            // The progress midway is saved and its objective's trigger armed again.
            StartHermitGame(out woodpile, reload: true);
            Listen();
            var quest = Quest("Q_HermitWood");
            // Set 1, with its single objective at 0, is restored from the save.
            Assert.Equal(1, quest.VisibleObjectiveSetIndex);
            Assert.Equal(new[] { 0 }, quest.CurrentObjectivesProgress);

            // Talking through the thanks completes the quest within two frames.
            DialogueManager.StartConversation("Hermit_Thanks", null);
            StoryGame.Frames(2);
            Assert.Equal(new[] { "Q_HermitWood" }, completed);
            Assert.True(QuestController.IsQuestCompleted("Q_HermitWood"));
            // The quest is still listed after completion, with the dialogue system's Success
            // state.
            Assert.Equal(PixelCrushers.DialogueSystem.QuestState.Success, Quest("Q_HermitWood").State);
            StoryGame.Continue();

            StartHermitGame(out woodpile, reload: true);
            Assert.True(QuestController.IsQuestCompleted("Q_HermitWood"));
            // The other quest, which starts with the game, stays active across the reload.
            Assert.Equal(PixelCrushers.DialogueSystem.QuestState.Active, Quest("Q_Memories").State);
        }

        [Fact]
        public void DecliningTheHermitLeavesTheQuestUnstarted()
        {
            StartHermitGame(out _);
            DialogueManager.StartConversation("Hermit_Greeting", null);
            StoryGame.Continue();
            // Answer 1 turns the hermit down and ends the talk.
            StoryGame.ChooseResponse(1);
            Assert.False(DialogueManager.isConversationActive);
            Assert.Null(Quest("Q_HermitWood"));
            // The Lua variable is read back as text, so false is compared as the string "false".
            Assert.Equal("false", DialogueLua.GetVariable("HermitHelped").asString);
        }

        [Fact]
        public void JournalItemsFoundBeforeAQuestStartsCountWhenItsObjectivesArrive()
        {
            // In the shipped data no quest starts after the journal can hold anything ("Memories"
            // starts with the game), so the quests start again here on a journal that holds two
            // keepsakes, before the play button writes a save.
            GameFixture.Start(StoryGame.SaveFolder, clickPlay: false);
            // Stopped first, so the quests start again on the journal that the next two lines
            // fill.
            QuestController.Deinit();
            JournalController.AddJournalItem(JournalItemType.Note, "Note_HermitLetter");
            JournalController.AddJournalItem(JournalItemType.Photo, "Photo_Lighthouse");
            var completed = new List<string>();
            QuestController.OnQuestCompleted.AddListener(q => completed.Add(q.QuestID));

            // "Memories" starts with the game and wants two keepsakes.
            QuestController.Init();
            // Both keepsakes already count when the objective arrives, so Memories completes
            // during Init.
            Assert.Equal(new[] { "Q_Memories" }, completed);
        }

        [Fact]
        public void ProgressQuestCountsOnlyForAStartedQuestsVisibleObjectives()
        {
            StoryGame.Start();
            // A new game already has a new objective to show.
            Assert.True(QuestController.HasNewObjectives());

            // Progress on a quest that has not started does nothing and does not start it.
            QuestController.ProgressQuest("Q_HermitWood", 0, 1);
            Assert.Null(Quest("Q_HermitWood"));
            // An objective index with no visible objective adds no progress.
            QuestController.ProgressQuest("Q_Memories", 3, 1);
            Assert.False(QuestController.IsQuestCompleted("Q_Memories"));
            QuestController.ProgressQuest("Q_Memories", 0, 1);
            // One count on visible objective 0 is enough to complete Memories.
            Assert.True(QuestController.IsQuestCompleted("Q_Memories"));
            // Completing the only quest with a new objective clears the flag.
            Assert.False(QuestController.HasNewObjectives());
        }
        // ---- quest board ----

        [Fact]
        public void QuestBoardShowsTheStartedQuestsAndTheChosenQuestsObjectives()
        {
            StoryGame.Start();
            QuestBoardPopupView board = StoryGame.Find<QuestBoardPopupView>();
            var buttons = StoryGame.Field<List<QuestBoardButton>>(board, "questBoardButtons");
            var questPopup = StoryGame.Find<QuestPopupView>();
            Assert.False(questPopup.gameObject.activeSelf);
            // The board's new objective shows as a notification on the equipment panel.
            Assert.True(EquipmentViewController.HasNotification(EquipmentPanel.QuestBoard));

            // The quest board key opens the equipment popup on the board.
            Input.ControlScheme.Default.QuestBoard.StandInPress();
            StoryGame.Frames(1);
            Input.ControlScheme.Default.QuestBoard.StandInRelease();
            Assert.True(board.gameObject.activeSelf);
            // "Memories" sits at row 0, column 1 of the 4-wide board.
            Assert.Equal(new[] { 1 }, Enumerable.Range(0, 12).Where(i => buttons[i].gameObject.activeSelf));
            Assert.Equal("Memories", StoryGame.Field<TMP_Text>(buttons[1], "titleText").text);
            // The button's background uses the side quest color from the settings.
            Assert.Equal(QuestsBaseSettings.Settings.QuestColorSettings.SideQuestColor, StoryGame.Field<Image>(buttons[1], "background").color);
            Assert.True(StoryGame.Field<GameObject>(buttons[1], "newObjectiveIndicator").activeSelf);

            buttons[1].GetComponent<AlvetroButton>().OnClick.Invoke();
            Assert.True(questPopup.gameObject.activeSelf);
            Assert.True(Input.IsRegionOnStack(Input.InputRegion.QuestBoardPopup));
            // The popup lists each objective as text, count and goal on a line ending with a
            // newline.
            Assert.Equal("Collect notes or photos 0/1\n", StoryGame.Field<TMP_Text>(questPopup, "objectivesText").text);
            // Opening the quest clears its new objective flag.
            Assert.False(QuestController.HasNewObjectives());

            Input.ControlScheme.Default.Close.StandInPress();
            StoryGame.Frames(1);
            Input.ControlScheme.Default.Close.StandInRelease();
            // The close key shuts the quest popup and removes the board's input region.
            Assert.False(questPopup.gameObject.activeSelf);
            Assert.False(Input.IsRegionOnStack(Input.InputRegion.QuestBoardPopup));
        }

        // ---- achievements ----

        [Fact]
        public void AnAchievementUnlocksOnSteamOnceItsConditionHolds()
        {
            StoryGame.Start();
            // Ten frames with nothing earned unlock nothing.
            StoryGame.Frames(10);
            Assert.Empty(SteamManager.UnlockedAchievements);

            JournalController.AddJournalItem(JournalItemType.Note, "Note_HermitLetter");
            StoryGame.Frames(10);
            // The single known note is enough for the all-notes achievement, once frames pass.
            Assert.Equal(new[] { "ACH_ALL_NOTES" }, SteamManager.UnlockedAchievements);
        }

        [Fact]
        public void AnAchievementMetWhileSteamIsDownUnlocksOnceSteamIsBack()
        {
            StoryGame.Start();
            // With Steam marked as not initialized, the earned achievement is held back.
            SteamManager.Initialized = false;
            JournalController.AddJournalItem(JournalItemType.Photo, "Photo_Lighthouse");
            StoryGame.Frames(10);
            Assert.Empty(SteamManager.UnlockedAchievements);

            SteamManager.Initialized = true;
            // Once Steam is marked as initialized, the held achievement unlocks within ten frames.
            StoryGame.Frames(10);
            Assert.Equal(new[] { "ACH_ALL_PHOTOS" }, SteamManager.UnlockedAchievements);
        }

        [Fact]
        public void AchievementsAlreadyEarnedInTheSaveUnlockAtStart()
        {
            StoryGame.Start();
            JournalController.AddJournalItem(JournalItemType.Note, "Note_HermitLetter");
            // Saved before a frame passes on to Steam.
            StoryGame.SaveAndReload();
            // The save keeps the note, and the loaded game unlocks the achievement at start with
            // no extra frames.
            Assert.Equal(new[] { "ACH_ALL_NOTES" }, SteamManager.UnlockedAchievements);
        }

        // ---- hints ----

        private static HintView StartHints()
        {
            StoryGame.Start();
            return StoryGame.Find<HintView>();
        }
        /// <summary>
        /// Null when the hint panel is hidden, whatever text it still holds.
        /// </summary>
        private static string ShownHint(HintView view) =>
            StoryGame.Field<GameObject>(view, "mainGameObject").activeSelf ? StoryGame.Field<TMP_Text>(view, "hintText").text : null;

        [Fact]
        public void HintsShowOneAtATimeEachForItsTime()
        {
            var view = StartHints();
            HintsViewController.ShowHint("first");
            HintsViewController.ShowHint("second", HintSource.System);
            // The second hint waits while the first is shown, whatever its source.
            Assert.Equal("first", ShownHint(view));
            StoryGame.Seconds(4.1f);
            // After 4.1 s the first has had its time and the second takes its place.
            Assert.Equal("second", ShownHint(view));
            StoryGame.Seconds(4.1f);
            Assert.Null(ShownHint(view));
        }

        [Fact]
        public void ADelayedHintWaitsAndAReplacingHintDropsTheOthers()
        {
            var view = StartHints();
            HintsViewController.ShowHint(hintText: "later", delay: 2f);
            StoryGame.Seconds(1.9f);
            // At 1.9 s the 2 s delay has not run out.
            Assert.Null(ShownHint(view));
            StoryGame.Seconds(0.2f);
            // By 2.1 s the delayed hint shows.
            Assert.Equal("later", ShownHint(view));

            HintsViewController.ShowHint("queued");
            HintsViewController.ShowHint("urgent", HintSource.GameEvent, true, 0f);
            // The third argument set to true replaces the hint at once, and the delay of 0 skips
            // any wait.
            Assert.Equal("urgent", ShownHint(view));
            StoryGame.Seconds(4.1f);
            // The replaced and the queued hints are both dropped, so nothing follows the urgent
            // one.
            Assert.Null(ShownHint(view));
        }

        // ---- the arrival ----

        [Fact]
        public void ANewGameWalksIntoTheArrivalTalkAfterWhichThePlayerCanInteract()
        {
            Transform hermit = null;
            void Place()
            {
                StoryGame.PlaceArrival();
                hermit = StoryGame.PlaceHermit();
            }
            StoryGame.Start(Place);
            var ended = new List<string>();
            // Records every conversation that ends, by title.
            DialogueWrapperController.OnConversationEnded.AddListener(ended.Add);
            // Nothing can be interacted with yet: the hermit does not answer.
            StoryGame.Interact(hermit);
            // Before the arrival talk, the interaction reaches the hermit but starts no
            // conversation.
            Assert.False(DialogueManager.isConversationActive);

            // From where the game woke up down to the shore.
            PlayerController.PlayerTransform.position = Vector3.zero;
            StoryGame.Walk(new Vector2(0f, -1f), 1.5f);
            Assert.True(DialogueManager.isConversationActive);
            StoryGame.Continue();
            // The arrival talk is the only conversation that has ended so far.
            Assert.Equal(new[] { "Intro_Arrival" }, ended);
            StoryGame.Interact(hermit);
            Assert.True(DialogueManager.isConversationActive);
            StoryGame.Continue();
            // Answer 1 turns the hermit down, which ends the talk without starting the quest.
            StoryGame.ChooseResponse(1);

            // The save keeps interaction unlocked, and the arrival talk is not held again.
            StoryGame.SaveAndReload(Place);
            StoryGame.AwaitWakeUp();
            PlayerController.PlayerTransform.position = Vector3.zero;
            StoryGame.Walk(new Vector2(0f, -1f), 1.5f);
            // The arrival talk does not play a second time after loading.
            Assert.False(DialogueManager.isConversationActive);
            StoryGame.Interact(hermit);
            // Interaction stays unlocked after the reload.
            Assert.True(DialogueManager.isConversationActive);
        }

        // ---- dialogue ----

        [Fact]
        public void TalkingToTheHermitTheContinueKeyAdvancesAndTheChosenAnswerAcceptsTheQuest()
        {
            var hermit = StartHermitGame(out _);
            var ended = new List<string>();
            DialogueWrapperController.OnConversationEnded.AddListener(ended.Add);
            // The hermit has not been helped before the talk.
            Assert.Equal("false", DialogueLua.GetVariable("HermitHelped").asString);
            var menu = StoryGame.Find<Wrappers.StandardUIMenuPanel>();

            StoryGame.Interact(hermit);
            Assert.True(DialogueManager.isConversationActive);
            // A conversation pauses game time, makes the player immune to damage and takes the
            // dialogue input region.
            Assert.True(GameTimeController.ModuleState.GamePaused);
            Assert.False(PlayerController.CanTakeDamage);
            Assert.True(Input.IsRegionOnStack(Input.InputRegion.DialogueWindow));
            StoryGame.Seconds(0.25f);
            // The answer menu stays hidden while the hermit's line is shown.
            Assert.False(menu.gameObject.activeSelf);
            // Meeting the hermit raises a notice. Only the active notice views are searched.
            Assert.Contains("Met Hermit", UnityEngine.Object.FindObjectsByType<NotificationView>(FindObjectsSortMode.None).Select(ShownText));
            // The continue key ends the hermit's line: the two answers show.
            StoryGame.Continue();
            StoryGame.Seconds(0.25f);
            // Two answer buttons are active after the line ends.
            Assert.Equal(2, menu.buttons.Count(button => button.gameObject.activeSelf));
            StoryGame.ChooseResponse(0);
            Assert.Equal("true", DialogueLua.GetVariable("HermitHelped").asString);
            Assert.Equal(PixelCrushers.DialogueSystem.QuestState.Active, Quest("Q_HermitWood").State);
            // Choosing an answer hides the menu before the closing line.
            Assert.False(menu.gameObject.activeSelf);
            StoryGame.Continue();

            Assert.False(DialogueManager.isConversationActive);
            Assert.Equal(new[] { "Hermit_Greeting" }, ended);
            Assert.False(GameTimeController.ModuleState.GamePaused);
            // Ending the conversation undoes each of the effects it had at the start.
            Assert.True(PlayerController.CanTakeDamage);
            Assert.False(Input.IsRegionOnStack(Input.InputRegion.DialogueWindow));
        }

        [Fact]
        public void TheThanksIsOfferedOnceTheWoodpileIsFinishedGivesItsRewardAndIsSaved()
        {
            var hermit = StartHermitGame(out var woodpile);
            StoryGame.Interact(hermit);
            StoryGame.Continue();
            StoryGame.ChooseResponse(0);
            StoryGame.Continue();

            // The woodpile is not finished: the greeting again.
            var started = new List<string>();
            // Records ended conversations from here on, so the first greeting does not count.
            DialogueWrapperController.OnConversationEnded.AddListener(started.Add);
            StoryGame.Interact(hermit);
            StoryGame.Continue();
            StoryGame.ChooseResponse(1);
            // While the woodpile is unfinished, talking to the hermit opens the greeting again,
            // not the thanks.
            Assert.Equal(new[] { "Hermit_Greeting" }, started);

            DeliveryPointsController.ActivateDeliveryPoint("HermitWoodpile");
            StoryGame.GiveItems(StoryGame.Stick, 3);
            StoryGame.Interact(woodpile.transform);
            StoryGame.HoldDeliver();
            // The first hold delivers the three sticks, and the second completes the point.
            StoryGame.HoldDeliver();
            StoryGame.Frames(2);
            Assert.True(DeliveryPointsController.IsCompleted("HermitWoodpile"));

            StoryGame.Interact(hermit);
            StoryGame.Continue();
            // Once the woodpile is completed, the same interaction opens the thanks.
            Assert.Equal(new[] { "Hermit_Greeting", "Hermit_Thanks" }, started);
            // The thanks pays two charcoal.
            Assert.Equal(2, MIVEREX.Inventory.InventoryController.GetTotalItemCount(StoryGame.Charcoal));
            // The arrival's and the thanks.
            Assert.Equal(2, DialogueWrapperController.FinishedDialoguesCount);

            hermit = StartHermitGame(out _, reload: true);
            DeliveryPointsController.ActivateDeliveryPoint("HermitWoodpile");
            // The accepted quest's variable comes back from the save.
            Assert.Equal("true", DialogueLua.GetVariable("HermitHelped").asString);
            Assert.True(DeliveryPointsController.IsCompleted("HermitWoodpile"));
            // The thanks was a one-time conversation: now the hermit asks the player to stay.
            StoryGame.Interact(hermit);
            // The title of the conversation now running is read from the current subtitle's
            // record.
            Assert.Equal("Hermit_Stay", DialogueManager.currentConversationState.subtitle.activeConversationRecord.conversationTitle);
        }

        // ---- conditioned hints ----

        private static List<string> RecordHints()
        {
            // The list is filled by a per-frame hook and keeps growing until the test ends.
            var shown = new List<string>();
            StoryGame.EveryFrame(() =>
            {
                var hint = HintsViewController.CurrentHint;
                // A hint is added only when it differs from the last recorded one, so a hint shown
                // over many frames counts once. A hint shown again after a different one would be
                // added again.
                if (hint != null && (shown.Count == 0 || shown[^1] != hint)) shown.Add(hint);
            });
            return shown;
        }

        private static void BringOnTheNight()
        {
            // Game time moves in 10 s steps, each followed by a frame, until the day period reads
            // Night.
            while (DayNightCycleController.GetCurrentDayPeriod() != DayPeriod.Night)
            {
                GameTimeController.SkipGameTime(10f);
                StoryGame.Frames(1);
            }
        }

        /// <summary>The woodpile and the cabin's door: entrance 0 leads out, entrance 1 in.</summary>
        private static void PlaceWoodpileAndCabinDoor()
        {
            StoryGame.PlaceWoodpile();
            for (int id = 0; id < 2; id++)
            {
                // Entrance 0 is the outside one and leads to 1, and 1 leads back to 0: 1 − id
                // gives that pair.
                var entrance = StoryGame.Place<Interior.InteriorEntrance>("CabinDoor" + id);
                StoryGame.SetField(entrance, "id", id);
                StoryGame.SetField(entrance, "isInterior", id == 1);
                StoryGame.SetField(entrance, "teleportToId", 1 - id);
                // The two doors stand one unit apart, at x = 30 and x = 31.
                entrance.transform.position = new Vector3(30f + id, 0f, 30f);
            }
        }

        [Fact]
        public void EachKindOfConditionedHintShowsOnceWhenItsConditionHoldsAndStaysShownInTheSave()
        {
            // Started through GameFixture rather than StoryGame.Start, so the 15 s advance does
            // not run before hints are recorded.
            GameFixture.Start(StoryGame.SaveFolder, PlaceWoodpileAndCabinDoor);
            var shown = RecordHints();

            // The first wake-up of a new game, after its delay.
            StoryGame.Seconds(10f);
            // Holding every ingredient of the stone axe.
            StoryGame.GiveItems(new MIVEREX.Items.ItemDefinition(MIVEREX.Items.ItemType.Material, 1, 0), 2);
            StoryGame.GiveItems(StoryGame.Stick, 2);
            // Holding what the opened woodpile still needs.
            DeliveryPointsController.ActivateDeliveryPoint("HermitWoodpile");
            // With two sticks already held, one more reaches what the opened woodpile needs.
            StoryGame.GiveItems(StoryGame.Stick, 1);
            // Out of the cabin through its door, then night falls.
            Interior.InteriorController.TeleportPlayerTo(0);
            // 2.6 s lets the door move the player before the location is checked.
            StoryGame.Seconds(2.6f);
            Assert.False(Interior.InteriorController.IsInsideInterior);
            BringOnTheNight();
            // Energy runs low.
            PlayerController.PlayerNeedStateChanged.Invoke(PlayerNeed.Energy, 0.1f);
            // The player respawns and wakes up.
            PlayerController.OnReinitialized.Invoke();
            PlayerController.OnPlayerWakeUp.Invoke();
            // 40 s gives each queued hint time to show in turn.
            StoryGame.Seconds(40f);

            // The radio's evening message, a day-night event, shows among them.
            Assert.Equal(new[] { "HINT_GAME_STARTED", "HINT_CRAFT_AXE", "HINT_WOODPILE_READY", "HINT_CABIN_ENTRANCE",
                "HINT_NIGHT_OUTSIDE", "HINT_LOW_ENERGY", "HINT_RADIO_DAY_1", "HINT_PLAYER_RESPAWN" }.Select(Localization.LocalizationController.GetLocalizedString), shown);

            // None of them shows a second time.
            PlayerController.PlayerNeedStateChanged.Invoke(PlayerNeed.Energy, 0.5f);
            // Energy goes up, then falls low again, without showing a second hint.
            PlayerController.PlayerNeedStateChanged.Invoke(PlayerNeed.Energy, 0.1f);
            Interior.InteriorController.TeleportPlayerTo(1);
            StoryGame.Seconds(2.6f);
            Interior.InteriorController.TeleportPlayerTo(0);
            StoryGame.Seconds(2.6f);
            PlayerController.OnReinitialized.Invoke();
            PlayerController.OnPlayerWakeUp.Invoke();
            StoryGame.Seconds(5f);
            // None of the repeats added a hint: the count is still eight.
            Assert.Equal(8, shown.Count);

            StoryGame.SaveAndReload(PlaceWoodpileAndCabinDoor);
            // A new recorder, because the old hook's list belongs to the game before the reload.
            shown = RecordHints();
            PlayerController.PlayerNeedStateChanged.Invoke(PlayerNeed.Energy, 0.1f);
            Interior.InteriorController.TeleportPlayerTo(0);
            StoryGame.Seconds(5f);
            // After loading, the same conditions show nothing, so which hints were shown is kept
            // in the save.
            Assert.Equal(new string[0], shown);
        }

        [Fact]
        public void AConditionThatDoesNotHoldShowsNoHint()
        {
            StoryGame.Start(PlaceWoodpileAndCabinDoor);
            var shown = RecordHints();
            // Another entrance, energy above the level or another need low, fewer sticks than the
            // woodpile needs, night inside the cabin.
            Interior.InteriorController.TeleportPlayerTo(1);
            BringOnTheNight();
            // Energy at 0.5 is above the level at which its hint shows.
            PlayerController.PlayerNeedStateChanged.Invoke(PlayerNeed.Energy, 0.5f);
            PlayerController.PlayerNeedStateChanged.Invoke(PlayerNeed.Hunger, 0.1f);
            // Two sticks fall short of what the woodpile needs.
            StoryGame.GiveItems(StoryGame.Stick, 2);
            StoryGame.Seconds(5f);
            // Only the radio's evening message, a day-night event, shows.
            Assert.Equal(new[] { Localization.LocalizationController.GetLocalizedString("HINT_RADIO_DAY_1") }, shown);
        }

        // ---- journal pick-up and views ----

        private static void PressClose() => StoryGame.Press(Input.ControlScheme.Default.Close);

        [Fact]
        public void APickedUpNoteAndPhotoOpenInTheJournalAreKeptInPickupOrderAndListedThereAfterLoading()
        {
            JournalItemView note = null, photo = null;
            void Place()
            {
                note = StoryGame.PlaceJournalItem(JournalItemType.Note, "Note_HermitLetter", new Vector3(2f, 0f, 0f));
                photo = StoryGame.PlaceJournalItem(JournalItemType.Photo, "Photo_Lighthouse", new Vector3(-2f, 0f, 0f));
            }
            StoryGame.StartArrived(Place);
            // The note's title and content come from the journal database, so the expected text
            // follows any change there.
            var noteData = JournalDatabase.GetNote("Note_HermitLetter");
            var added = new List<(JournalItemType, string)>();
            JournalController.JournalItemAdded.AddListener((type, id) => added.Add((type, id)));

            StoryGame.Interact(note.transform);
            var notePopup = UnityEngine.Object.FindObjectOfType<NotePopupView>(true);
            Assert.True(notePopup.gameObject.activeSelf);
            // Picking up a note opens it at once in the note popup.
            Assert.Equal(noteData.NoteTitle, StoryGame.Field<TextMeshProUGUI>(notePopup, "noteTitleDisplyed").text);
            Assert.Equal(noteData.NoteContent, StoryGame.Field<TextMeshProUGUI>(notePopup, "noteContentDisplyed").text);
            var notesList = StoryGame.Find<NotesPopupView>();
            // The notes list opens behind the note popup.
            Assert.True(notesList.gameObject.activeSelf);
            // The list behind it holds the note.
            var noteButtons = StoryGame.Field<List<NoteButton>>(notesList, "noteButtons");
            // Only the first button is active, for the one note held.
            Assert.Equal(new[] { true, false }, noteButtons.Take(2).Select(button => button.gameObject.activeSelf));
            Assert.Equal(noteData.NoteTitle, StoryGame.Field<TextMeshProUGUI>(noteButtons[0], "noteTitleDisplayed").text);
            // The note popup closes first, then the list.
            PressClose();
            // The first close shuts the note popup only.
            Assert.False(notePopup.gameObject.activeSelf);
            Assert.True(notesList.gameObject.activeSelf);
            PressClose();
            Assert.False(notesList.gameObject.activeSelf);
            Assert.False(Input.IsRegionOnStack(Input.InputRegion.NotesPopup));

            StoryGame.Interact(photo.transform);
            var photoPopup = UnityEngine.Object.FindObjectOfType<PhotoPopupView>(true);
            Assert.True(photoPopup.gameObject.activeSelf);
            // The photo's sprite is named after its id.
            Assert.Equal("Photo_Lighthouse", StoryGame.Field<UnityEngine.UI.Image>(photoPopup, "photo").sprite.name);
            Assert.Equal(JournalDatabase.GetPhoto("Photo_Lighthouse").PhotoDescription, StoryGame.Field<TextMeshProUGUI>(photoPopup, "photoDescription").text);
            var photoButtons = StoryGame.Field<List<PhotoButton>>(StoryGame.Find<PhotosPopupView>(), "photoButtons");
            Assert.Equal(new[] { true, false }, photoButtons.Take(2).Select(button => button.gameObject.activeSelf));
            PressClose();
            // Two closes, as for the note: the photo popup first, then the list.
            PressClose();
            Assert.False(Input.IsRegionOnStack(Input.InputRegion.PhotosPopup));
            // The added event fires once per pick-up, in pick-up order.
            Assert.Equal(new[] { (JournalItemType.Note, "Note_HermitLetter"), (JournalItemType.Photo, "Photo_Lighthouse") }, added);
            // A picked-up photo is hidden in the world.
            Assert.False(photo.gameObject.activeSelf);
            Assert.True(JournalController.IsNoteCollected("Note_HermitLetter"));
            Assert.True(JournalController.CheckIfHasJournalItem(JournalItemType.Photo, "Photo_Lighthouse"));

            StoryGame.SaveAndReload(Place);
            // After the reload, each list holds its one id.
            Assert.Equal(new[] { "Note_HermitLetter" }, JournalController.NotesIds);
            Assert.Equal(new[] { "Photo_Lighthouse" }, JournalController.PhotosIds);
            // What is in the journal no longer lies in the world.
            Assert.False(photo.gameObject.activeSelf);
            // The journal's notes button lists it.
            StoryGame.Field<AlvetroButton>(StoryGame.Find<JournalView>(), "notesButton").OnClick.Invoke();
            var buttons = StoryGame.Field<List<NoteButton>>(StoryGame.Find<NotesPopupView>(), "noteButtons");
            Assert.True(buttons[0].gameObject.activeSelf);
            Assert.Equal(noteData.NoteTitle, StoryGame.Field<TextMeshProUGUI>(buttons[0], "noteTitleDisplayed").text);
            // Only one note button is shown, for the one note held.
            Assert.False(buttons[1].gameObject.activeSelf);
        }

        // ---- endings ----

        [Fact]
        public void WalkingOntoTheBoatPlaysTheCreditsSavesTheEndAndLoadsTheMenu()
        {
            // The boat trigger sits at z = 8, reached by walking +y for a second.
            StoryGame.Start(() => PlaceSequenceTrigger("Trigger_Boat", new Vector3(0f, 0f, 8f)));
            var credits = StoryGame.Find<CreditsPopup>();

            StoryGame.Walk(new Vector2(0f, 1f), 1f);
            Assert.True(credits.gameObject.activeSelf);
            Assert.True(Input.IsRegionOnStack(Input.InputRegion.Credits));
            // The ending quest is already completed when the credits start.
            Assert.True(QuestController.IsQuestCompleted("Q_Ending"));
            StoryGame.Seconds(15f);
            // After 15 s the credits are still playing.
            Assert.True(credits.gameObject.activeSelf);
            StoryGame.Seconds(5f);
            // After 5 s more the host has loaded the main menu scene.
            Assert.Equal(MIVEREXHost.Scenes.MainMenu, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            // The game started again on its save has ended.
            GameFixture.Start(StoryGame.SaveFolder);
            // Started again on the same save, the game already counts the ending as completed.
            Assert.True(QuestController.IsQuestCompleted("Q_Ending"));
        }

        [Fact]
        public void StayingWithTheHermitPlaysTheCreditsThenThePlayerWakesUpToTheEndPopup()
        {
            StoryGame.Start();
            // Hints are recorded from here on, to catch the ending hint.
            var hints = RecordHints();
            var credits = StoryGame.Find<CreditsPopup>();
            DialogueManager.StartConversation("Hermit_Stay", null);
            StoryGame.Continue();
            Assert.True(credits.gameObject.activeSelf);
            // The credits hold the sequence lock region, not the credits region.
            Assert.True(Input.IsRegionOnStack(Input.InputRegion.SequenceLock));

            // Holding skip once the logo has landed cuts the credits short.
            StoryGame.Seconds(3.5f);
            Input.ControlScheme.Default.Skip.StandInPress();
            // 1.1 s of holding fills the skip meter past one second.
            StoryGame.Seconds(1.1f);
            Input.ControlScheme.Default.Skip.StandInRelease();
            StoryGame.Seconds(3.5f);
            // 3.5 s after the skip the credits are closed and the lock is gone.
            Assert.False(credits.gameObject.activeSelf);
            Assert.False(Input.IsRegionOnStack(Input.InputRegion.SequenceLock));
            Assert.Contains(Localization.LocalizationController.GetLocalizedString("HINT_ENDING_STAY"), hints);
            // The stay ending also completes the ending quest.
            Assert.True(QuestController.IsQuestCompleted("Q_Ending"));

            // The end popup waits for the player.
            var endPopup = StoryGame.Find<EscapeMenu.EndGamePopup>();
            Assert.True(endPopup.gameObject.activeSelf);
            StoryGame.Press(Input.ControlScheme.Default.Close);
            Assert.False(endPopup.gameObject.activeSelf);
            // Closing the end popup keeps the player in the main scene.
            Assert.Equal(MIVEREXHost.Scenes.Main, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        // ---- story sequences ----

        /// <summary>The cabin's interior effect with its light, as the level holds it.</summary>
        private static List<Light> PlaceCabinEffect()
        {
            var cabin = StoryGame.Place<Interior.InteriorEffect>("CabinEffect");
            StoryGame.SetField(cabin, "interiorID", "Cabin");
            // A new light object in a list of its own, so the test can check its enabled state
            // directly.
            var lights = new List<Light> { new GameObject("CabinLight").AddComponent<Light>() };
            StoryGame.SetField(cabin, "interiorLights", lights);
            return lights;
        }

        /// <summary>
        /// Calls the area controller's enter handler directly with the player's collider, so no
        /// trigger needs to be placed.
        /// </summary>
        private static void EnterClearing() =>
            AreaTriggers.AreaTriggerController.OnTriggerEntered(new AreaTriggers.AreaTriggerID("ParanormalClearing"), PlayerController.PlayerTransform.GetComponent<Collider>());

        [Fact]
        public void TheParanormalEncounterPlaysOnceWhenTheClearingIsEntered()
        {
            List<Light> lights = null;
            StoryGame.Start(() => lights = PlaceCabinEffect());
            // Finds an active enemy at z = 4, the shade's spot. Null when none is there.
            Enemies.EnemyView Shade() => UnityEngine.Object.FindObjectsByType<Enemies.EnemyView>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .FirstOrDefault(v => v.transform.position.z == 4f || v.transform.position == new Vector3(10f, 0f, 4f));

            EnterClearing();
            // The lights go out at once on entering.
            Assert.False(lights[0].enabled);
            StoryGame.Seconds(1.1f);
            // The shade walks in while the lights flicker on.
            Assert.True(lights[0].enabled);
            Assert.NotNull(Shade());
            StoryGame.Seconds(2.0f);
            Assert.False(lights[0].enabled);
            // 2 s later the lights are out again and the shade is gone.
            Assert.Null(Shade());
            StoryGame.Seconds(1.1f);
            // 1.1 s after that the lights are on for good.
            Assert.True(lights[0].enabled);

            // Played once: entering again does nothing, in this run and after loading.
            EnterClearing();
            // A second entry leaves the lights on, so the encounter does not start again.
            Assert.True(lights[0].enabled);
            StoryGame.SaveAndReload(() => lights = PlaceCabinEffect());
            EnterClearing();
            // The loaded save keeps the encounter as played, so the light stays on.
            Assert.True(lights[0].enabled);
        }
    }
}
