/*
 * Boots and runs the game's global systems from one MonoBehaviour. Awake configures Unity logging;
 * Start sets up save data, localization, input and sound, then runs Preinit on each gameplay
 * controller in a fixed order before initializing the fade view and game settings. Update and
 * LateUpdate drive the input system every frame, and OnDestroy shuts down only the sound, input
 * and localization systems.
 */
namespace MIVEREX.SceneManagement
{
    using UnityEngine;
    using Sound;
    using GameSettings;
    using Inventory;
    using Localization;
    using Currency;
    using Time;
    using SaveLoading;
    using Quests;
    using Items;
    using DeliveryPoints;
    using Journal;
    using SurvivedStreak;
    using StorySequences;
    using DialogueSystemWrapper;
    using Regions;
    using SceneSequence;
    using ALVETRO;
    using Forageable;
    using Destroyables;
    using Fishing;
    using ConditionedHintsWrapper;
    using VisualUtilities;
    using Lootables;
    using Cooking;
    using Enemies;
    using Player;

    /// <summary>Global scene dispatcher that only exists once and never gets destroyed.</summary>
    public class GlobalDispatcher : MonoBehaviour
    {
        #region Unity Methods
        /// <summary>
        /// Unity runs Awake before any Start of the scene's objects, so this logging setup already
        /// applies to messages from the initialization in Start.
        /// </summary>
        private void Awake()
        {
            Debug.unityLogger.filterLogType = LogType.Exception;

            // Plain logs and warnings are recorded without stack traces, while errors, exceptions
            // and asserts keep full traces.
            Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
            Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);
            Application.SetStackTraceLogType(LogType.Error, StackTraceLogType.Full);
            Application.SetStackTraceLogType(LogType.Exception, StackTraceLogType.Full);
            Application.SetStackTraceLogType(LogType.Assert, StackTraceLogType.Full);
        }

        /// <summary>
        /// Calls run strictly in the listed order: save data and save loading come first, then
        /// localization, input and sound, then every Preinit, and FadeViewController and
        /// GameSettingsController last.
        /// </summary>
        private void Start()
        {
            GlobalSaveData.Init();
            SaveLoadingController.Init();
            LocalizationController.Init();
            // Input is the one system here that receives its settings object as an argument.
            MIVEREX.Input.Init(InputBaseSettings.Settings);
            SoundController.Init();
            LootableController.Preinit();
            InventoryController.Preinit();
            CurrencyController.Preinit();
            GameTimeController.Preinit();
            ItemsController.Preinit();
            QuestController.Preinit();
            SceneSequenceController.Preinit();
            DialogueWrapperController.Preinit();
            SurvivedStreakController.Preinit();
            JournalController.Preinit();
            DeliveryPointsController.Preinit();
            StorySequenceController.Preinit();
            ConditionedHitsController.Preinit();
            PlayerController.Preinit();
            PointOfInterestController.Preinit();
            RegionsController.Preinit();
            DroppedItemSpawnController.Preinit();
            FishingController.Preinit();
            DestroyablesController.Preinit();
            ForageableController.Preinit();
            DroppedItemsController.Preinit();
            EnemyController.Preinit();
            Modules.Player.PlayerDeathLootController.Preinit();
            HuntingController.Preinit();
            CookingController.Preinit();
            MIVEREX.DayNightCycle.SleepingSpots.SleepingSpotsController.Preinit();

            FadeViewController.Init();
            GameSettingsController.Init();
        }

        private void OnGUI()
        {
        }

        private void Update()
        {
            // Input is dispatched to regions once per frame here, and its LateUpdate step below
            // runs after every Update of that frame.
            MIVEREX.Input.DispatchInputToRegions();
        }

        private void LateUpdate()
        {
            MIVEREX.Input.LateUpdate();
        }

        private void OnDestroy()
        {
            // Sound is deinitialized first, then input and localization; the controllers given
            // Preinit in Start get no matching call here.
            SoundController.Deinit();

            MIVEREX.Input.Deinit();
            LocalizationController.Deinit();
        }
        #endregion
    }
}
