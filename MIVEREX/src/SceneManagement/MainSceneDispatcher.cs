/*
 * Sets up a gameplay scene by starting many static controllers in a fixed order, forwarding
 * Unity's frame callbacks to them, and tearing them down when a new scene load is requested. Awake
 * starts the modules that need no save-restored player: game context, currency, items, perks,
 * player stats, fishing and regions. The Start coroutine restores the inventory, lootables,
 * player, game time and story sequences from per-module save data and starts the rest. For a new
 * save it then waits for the play button and plays a waking-up cutscene before the game timer
 * starts. Deinit is subscribed to LevelController.SceneLoadRequested in Awake and unsubscribed in
 * OnDestroy; once it has run, Update and LateUpdate return at once.
 */
namespace MIVEREX.SceneManagement
{ 
    using Achievements;
    using AreaTriggers;
    using Building;
    using CameraSystem;
    using Combat;
    using ConditionedHintsWrapper;
    using ALVETRO;
    using Crafting;
    using Currency;
    using Cutscene;
    using DayNightCycle;
    using DayNightCycle.Events;
    using DayNightCycle.SleepingSpots;
    using DeathScreen;
    using Debug;
    using DeliveryPoints;
    using DialogueSystemWrapper;
    using Energy;
    using Enemies;
    using Environment;
    using EscapeMenu;
    using Game;
    using Health;
    using Hunger;
    using Hints;
    using Interactables;
    using Interior;
    using Inventory;
    using Items;
    using Items.Tiers;
    using Journal;
    using Lootables;
    using MainMenu;
    using Map;
    using Notifications;
    using Perks;
    using Player;
    using Player.Combat;
    using Player.Interaction;
    using PlayerTemperature;
    using PlayerStats;
    using Quests;
    using SaveLoading;
    using SceneSequence;
    using Sound;
    using StorySequences;
    using SurvivedStreak;
    using Temperature;
    using Time;
    using UI;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using VisualUtilities;
    using GameSettings;
    using Fishing;
    using VantagePoint;
    using Regions;
    using CustomLighting;
    using Cooking;
    using Equipment;
    using Destroyables;
    using Debug = UnityEngine.Debug;
    using Forageable;
    using System.Collections;

    public class MainSceneDispatcher : MonoBehaviour
    {
        /// <summary>
        /// Assets assigned in the Inspector. Where one is read below, its Settings or
        /// InventorySettings object is passed to the matching Init; most other modules read the
        /// static BaseSettings&lt;TBase, TSettings&gt;.Settings instead.
        /// </summary>
        [SerializeField] private DestroyablesBaseSettings destroyableSettings;
        [SerializeField] private DayNightCycleBaseSettings dayNightCycleSettings;
        [SerializeField] private InventoryBaseSettings inventorySettings;
        [SerializeField] private ItemDatabase itemDatabase;
        [SerializeField] private ItemsSettings itemsSettings;
        [SerializeField] private PerksDatabase perksDatabase;
        [SerializeField] private ForageableBaseSettings forageableSettings;
        [SerializeField] private CraftingBaseSettings craftingSettings;
        [SerializeField] private EquipmentBaseSettings equipmentSettings;
        [SerializeField] private InteriorsSettingsBase interiorsSettings;
        [SerializeField] private VantagePointSettingsBase vantagePointSettings;
        /// <summary>
        /// A single asset that supplies the temperature, energy, health and hunger settings and the
        /// temperature visuals to five separate controllers.
        /// </summary>
        [SerializeField] private PlayerStatsBaseSettings playerStatsSettings;
        [SerializeField] private DialogueSystemWrapperSettingsBase dialogueSystemWrapperSettingsBase;
        /// <summary>
        /// These two controllers belong to this component instance, unlike the static ones: both
        /// are initialized in Awake and deinitialized in Deinit, and only the regions controller is
        /// ticked in Update.
        /// </summary>
        private readonly RegionsController _regionsController = new RegionsController();
        private readonly PointOfInterestController _poiController = new PointOfInterestController();
        /// <summary>
        /// Set to true by Deinit and not reset anywhere in this class; Update and LateUpdate check
        /// it so that controllers already torn down are not ticked in the frames before this object
        /// is destroyed.
        /// </summary>
        private bool _deinitRequested = false;

        /// <summary>
        /// Awake runs before Start, so everything initialized here exists before Start starts its
        /// dependents. GameContext gets the current level's game mode before any module
        /// initializes, and the language setting stays locked until OnDestroy unlocks it.
        /// </summary>
        private void Awake()
        {
            EnemyDatabase.InitializeSettingsMap();
            GameSettingsPopup.SetLanguageInteractable(false);
            PlayerDependencyInjector.Init();
            // Subscribing here rather than in Start means a load request that arrives during the
            // frames Start spends waiting still runs Deinit.
            LevelController.SceneLoadRequested.AddVoidListener(Deinit);
            GameContext.Init(LevelController.GetCurrentLevelConfig().GameMode);
            // The save data comes back as an untyped out value and is cast with as, so a missing
            // entry or one of another type reaches Init as null rather than throwing; the same
            // pattern repeats for items, inventory, lootables, player and game time.
            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(CurrencyController), out var currencySaveData);
            CurrencyController.Init(BaseSettings<CurrencyBaseSettings, CurrencySettings>.Settings,
                currencySaveData as CurrencySaveData);
            InteractablesViewController.Init(BaseSettings<InteractablesBaseSettings, InteractablesSettings>.Settings);
            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(ItemsController), out var itemsSaveData);
            ItemsController.Init(itemsSettings,
                itemsSaveData as ItemsSaveData);
            // DayNightCycleController is initialized again in Start, right after
            // GameTimeController has been restored from save data.
            DayNightCycleController.Init(BaseSettings<DayNightCycleBaseSettings, DayNightCycleSettings>.Settings);
            PerksController.Init(perksDatabase);
            EnvironmentDependencyInjector.Init();
            // Each player stat controller takes its own section of playerStatsSettings.
            PlayerTemperatureController.Init(playerStatsSettings.Settings.PlayerTemperatureSettings);
            EnergyController.Init(playerStatsSettings.Settings.EnergySettings);
            HealthController.Init(playerStatsSettings.Settings.HealthSettings);
            PlayerHungerController.Init(playerStatsSettings.Settings.HungerSettings);
            FishingController.Init(BaseSettings<FishingBaseSettings, FishingSettings>.Settings);
            // A delegate is passed instead of a value because PlayerController.Init runs only
            // later in Start; the transform is read each time the delegate is called.
            _regionsController.Init(() => PlayerController.PlayerTransform);
            _poiController.Init();
        }

        /// <summary>
        /// Unity runs an IEnumerator Start as a coroutine, which lets it wait across frames for the
        /// play button and for the end of the frame. Inventory is restored first because the
        /// starting tool below is equipped into it.
        /// </summary>
        private IEnumerator Start()
        {
            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(InventoryController), out var inventorySaveData);
            InventoryController.Init(inventorySettings.InventorySettings,
                inventorySaveData as InventorySaveData);
            // The level's starting tool is equipped at full durability in a new game, once the inventory
            // exists, unless the config sets no item type.
            var levelConfig = LevelController.GetCurrentLevelConfig();
            if (SaveLoadingController.StartingNewSave && levelConfig.InitialTool.ItemType != ItemType.None)
                InventoryController.TryEquipItem(new Item(levelConfig.InitialTool, ItemDatabase.GetItemSettings(levelConfig.InitialTool).MaxDurability));
            RequiredItemsTrackingController.Init();
            InventoryViewController.Init();
            BuildingController.Init(BaseSettings<BuildingBaseSettings, BuildingSettings>.Settings);
            DestroyablesController.Init(BaseSettings<DestroyablesBaseSettings, DestroyablesSettings>.Settings);
            DestroyablesViewController.Init();
            JournalController.Init();
            QuestViewController.Init(BaseSettings<QuestsBaseSettings, QuestSettings>.Settings);
            JournalViewController.Init();
            CameraController.Init();
            SleepingSpotsController.Init(BaseSettings<SleepingSpotsBaseSettings, SleepingSettings>.Settings);
            DialogueWrapperViewController.Init();
            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(LootableController), out var lootableSaveData);
            LootableController.Init(BaseSettings<LootableBaseSettings, LootablesSettings>.Settings,
                lootableSaveData as LootableSaveData);
            Modules.Player.PlayerDeathLootController.Init();
            InteriorController.Init(BaseSettings<InteriorsSettingsBase, InteriorSettings>.Settings);
            WorldTemperatureController.Init(BaseSettings<WorldTemperatureBaseSettings, WorldTemperatureSettings>.Settings);
            WorldTemperatureViewController.Init();
            PlayerTemperatureViewController.Init(playerStatsSettings.Settings
                .PlayerTemperatureSettings.PlayerTemperatureVisuals);
            VantagePointController.Init(vantagePointSettings.Settings);
            DroppedItemsViewController.Init();
            DroppedItemsController.Init(BaseSettings<DroppedItemsBaseSettings, DroppedItemsSettings>.Settings);
            EquipmentViewController.Init(equipmentSettings.Settings);
            CraftingController.Init(BaseSettings<CraftingBaseSettings, CraftingSettings>.Settings);
            CookingController.Init(BaseSettings<CookingBaseSettings, CookingSettings>.Settings);
            CookingViewController.Init();
            TiersViewController.Init();
            CraftingTableViewController.Init(BaseSettings<CraftingBaseSettings, CraftingSettings>.Settings);
            // This reads ItemsController.Settings, which is available because ItemsController.Init
            // already ran in Awake.
            TiersUnlockViewController.Init(ItemsController.Settings);
            LootableViewController.Init();
            HintsViewController.Init(BaseSettings<HintsBaseSettings, HintsSettings>.Settings);
            SleepingSpotsViewController.Init();
            DeathScreenViewController.Init(BaseSettings<DeathScreenBaseSettings, DeathScreenSettings>.Settings);

            EnemyController.Init(BaseSettings<EnemyBaseSettings, EnemiesSettings>.Settings);
            EnemyViewController.Init();
            BuildingViewController.Init();

            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(PlayerController), out var saveData);
            // The player gets both its restored data and the new-save flag, so it can tell a fresh
            // start from a load even when the save data is null.
            PlayerController.Init(BaseSettings<PlayerBaseSettings, PlayerSettings>.Settings, BaseSettings<PlayerCombatBaseSettings, PlayerCombatSettings>.Settings,
                saveData as PlayerController.SaveData, SaveLoadingController.StartingNewSave);
            PlayerViewController.Init(BaseSettings<PlayerCombatBaseSettings, PlayerCombatSettings>.Settings, BaseSettings<PlayerVisualBaseSettings, PlayerVisualSettings>.Settings);
            PlayerStatsViewController.Init(BaseSettings<PlayerBaseSettings, PlayerSettings>.Settings, BaseSettings<PlayerVisualBaseSettings, PlayerVisualSettings>.Settings);
            UIController.Init();

            // Game time is restored before the second DayNightCycleController.Init and the
            // day-night view and events controllers that follow.
            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(GameTimeController), out var gameTimeSaveData);
            GameTimeController.Init(gameTimeSaveData as GameTimeSaveData);
            DayNightCycleController.Init(BaseSettings<DayNightCycleBaseSettings, DayNightCycleSettings>.Settings);
            DayNightCycleViewController.Init();
            DayNightCycleEventsController.Init();

            ForageableController.Init(BaseSettings<ForageableBaseSettings, ForageablesSettings>.Settings);
            ForageableViewController.Init();

            DialogueWrapperController.Init(dialogueSystemWrapperSettingsBase.Settings);
            DialogueSoundController.Init();

            CombatController.Init();

            SoundController.PlaySoundInLoop(SoundDatabase.MusicSettings);

            EnemySpawnController.Init(BaseSettings<EnemyBaseSettings, EnemiesSettings>.Settings);
            DeliveryPointsController.Init(BaseSettings<DeliveryPointsBaseSettings, DeliveryPointsSettings>.Settings);
            DeliveryPointViewController.Init();

            HuntingController.Init(BaseSettings<HuntingBaseSettings, HuntingSettings>.Settings);
            HuntingViewController.Init();

            CustomLightingViewController.Init();

            CommandLineViewController.Init(BaseSettings<CommandLineBaseSettings, CommandLineSettings>.Settings);

            SurvivedStreakController.Init(BaseSettings<SurvivedStreakBaseSettings, SurvivedStreakSettings>.Settings);
            SurvivedStreakViewController.Init();

            CurrencyViewController.Init();

            NotificationViewController.Init(BaseSettings<NotificationBaseSettings, NotificationSettings>.Settings);
            NotificationsListener.Init();
            ExperienceListener.Init();

            PlayerInteractionViewController.Init(BaseSettings<PlayerVisualBaseSettings, PlayerVisualSettings>.Settings);

            SceneSequenceController.Init();
            ConditionedHitsController.Init();
            QuestController.Init();

            CutsceneController.Init();

            MapViewController.Init(BaseSettings<MapBaseSettings, MapSettings>.Settings);

            InteriorViewController.Init();

            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(StorySequenceController), out var storySequenceSaveData);
            // Unlike the other modules, this one gets the raw deserialized object with no cast.
            StorySequenceController.Init(storySequenceSaveData);
            SaveLoadingViewController.Init();
            DroppedItemSpawnController.Init();

            // This comes after every Init call in Start, while PlayerDependencyInjector.Init ran
            // first in Awake.
            PlayerDependencyInjector.LateInit();

            // For a new save, the StartGamePopup is found even when it is inactive, and the
            // coroutine yields one frame at a time until the play button callback sets the
            // captured local flag. A loaded save skips the wait.
            if (SaveLoadingController.StartingNewSave)
            {
                var playButtonClicked = false;
                FindAnyObjectByType<StartGamePopup>(FindObjectsInactive.Include).ShowPlayButton(() => playButtonClicked = true);
                while (!playButtonClicked)
                {
                    yield return null;
                }
            }

            // Both branches below begin from the same state: the DynamicSystems input region
            // pushed, the player laid down, and the fade set to 1 before a FadeIn coroutine
            // starts.
            MIVEREX.Input.PushRegion(MIVEREX.Input.InputRegion.DynamicSystems);
            PlayerController.LayDown();
            FadeViewController.SetFade(1);

            // New save: a 0.5 second fade-in while the Cutscene input region is pushed over
            // DynamicSystems. The game timer, the escape menu and the player's wake-up wait for
            // the WakingUp cutscene's completion callback, which also removes the Cutscene region.
            if (SaveLoadingController.StartingNewSave)
            {
                StartCoroutine(FadeViewController.FadeIn(0.5f));
                MIVEREX.Input.PushRegion(MIVEREX.Input.InputRegion.Cutscene);
                PlayerController.LayDown();
                CutsceneController.Play(CutsceneType.WakingUp, () =>
                {
                    MIVEREX.Input.RemoveRegion(MIVEREX.Input.InputRegion.Cutscene);
                    GameTimeController.StartTimer();
                    EscapeMenuController.Init();
                    PlayerController.WakeUp();
                });
            }
            else
            {
                // Loaded save: a longer 2 second fade-in, and the timer, escape menu and wake-up
                // happen at once with no cutscene.
                StartCoroutine(FadeViewController.FadeIn(2.0f));
                GameTimeController.StartTimer();
                EscapeMenuController.Init();
                PlayerController.WakeUp();
            }

            // This runs right after either branch, so in a new game the cutscene may still be
            // playing. Making this scene the active scene sets where Unity takes the lighting
            // environment from and where new objects go, and DynamicGI.UpdateEnvironment then
            // refreshes the environment lighting.
            GameplayAchievementsController.Init();
            UnityEngine.SceneManagement.SceneManager.SetActiveScene(gameObject.scene);
            DynamicGI.UpdateEnvironment();
            // Waiting until the end of the frame means a new game's first SaveAllModules captures
            // the state after all the setup above, including the equipped starting tool; a loaded
            // save is not re-saved here.
            yield return new WaitForEndOfFrame();
            if (SaveLoadingController.StartingNewSave)
            {
                SaveLoadingController.SaveAllModules();
            }
        }

        /// <summary>
        /// Controllers are ticked in this fixed order each frame, so a controller later in the list
        /// sees the changes made this frame by the ones before it.
        /// </summary>
        private void Update()
        {
            if (_deinitRequested)
            {
                return;
            }
            CameraController.Update();
            GameTimeController.UpdateGameTime();
            WorldTemperatureController.Update();
            WorldTemperatureViewController.Update();
            EnvironmentDependencyInjector.Update();
            InteriorController.Update();
            DayNightCycleController.Update();
            DayNightCycleViewController.Update();
            CookingController.Update();
            EnemyController.Update();
            HuntingController.Update();
            EnemySpawnController.Update();
            FishingController.Update();
            EnemyViewController.Update();
            PlayerViewController.Update();
            PlayerController.Update();
            PlayerDependencyInjector.Update();
            _regionsController.Update();
            PlayerStatsViewController.Update();
            PlayerTemperatureViewController.Update();
            BuildingController.Update();
            BuildingViewController.Update();
            CookingViewController.Update();
            // Inventory logic pauses with game time, but its view keeps updating so the UI still
            // responds while paused.
            if (!GameTimeController.ModuleState.GamePaused)
            {
                InventoryController.Update();
            }
            InventoryViewController.Update();
            CommandLineViewController.Update();
            MapViewController.Update();
            NotificationViewController.Update();
            SceneSequenceController.Update();
            DroppedItemSpawnController.Update();
            DestroyablesController.Update();
            ForageableController.Update();
            LootableController.Update();
        }

        /// <summary>
        /// Unity calls this after every Update in the frame; it has the same deinit guard.
        /// </summary>
        private void LateUpdate()
        {
            if (_deinitRequested)
            {
                return;
            }
            CookingController.LateUpdate();
            CombatController.LateUpdate();
            GameTimeController.LateUpdate();
            GameplayAchievementsController.LateUpdate();
        }

        /// <summary>
        /// The flag is set before any teardown, so later frame callbacks do not reach controllers
        /// torn down here. Input handlers and the region stack are cleared partway through the
        /// sequence, including the regions Start pushed.
        /// </summary>
        private void Deinit()
        {
            _deinitRequested = true;
            InteriorViewController.Deinit();
            CombatController.Deinit();
            PlayerViewController.Deinit();
            PlayerController.Deinit();
            DestroyablesController.Deinit();
            ForageableController.Deinit();
            ForageableViewController.Deinit();
            DestroyablesViewController.Deinit();
            InteractablesController.Deinit();
            DeliveryPointsController.Deinit();
            DeliveryPointViewController.Deinit();
            DialogueSoundController.Deinit();
            DialogueWrapperController.Deinit();
            QuestController.Deinit();
            QuestViewController.Deinit();
            RequiredItemsTrackingController.Deinit();
            ItemsController.Deinit();
            PerksController.Deinit();
            TiersUnlockViewController.Deinit();
            TiersViewController.Deinit();
            CraftingTableViewController.Deinit();
            CraftingController.Deinit();
            DroppedItemsController.Deinit();
            DroppedItemSpawnController.Deinit();
            DroppedItemsViewController.Deinit();
            DayNightCycleViewController.Deinit();
            CookingController.Deinit();
            InteriorController.Deinit();
            InventoryController.Deinit();
            LootableController.Deinit();
            HuntingController.Deinit();
            HuntingViewController.Deinit();
            HintsViewController.Deinit();
            SurvivedStreakController.Deinit();
            SleepingSpotsController.Deinit();
            SleepingSpotsViewController.Deinit();
            FishingController.Deinit();
            EnemyController.Deinit();
            EnemyViewController.Deinit();
            EnvironmentDependencyInjector.Deinit();
            WorldTemperatureController.Deinit();
            WorldTemperatureViewController.Deinit();
            HealthController.Deinit();
            EnergyController.Deinit();
            DayNightCycleEventsController.Deinit();
            DayNightCycleController.Deinit();
            BuildingController.Deinit();
            BuildingViewController.Deinit();
            PlayerTemperatureController.Deinit();
            MIVEREX.Input.ClearHandlers();
            MIVEREX.Input.ClearRegionStack();
            AreaTriggerController.Deinit();
            PlayerStatsViewController.Deinit();
            CurrencyController.Deinit();
            GameTimeController.Deinit();
            PlayerCombatController.Deinit();

            // Deinit calls above this line run before ModuleState.ClearAll and those below run
            // after it, so moving a call across this line changes which side of the clear it falls
            // on.
            ModuleState.ClearAll();

            EnemySpawnController.Deinit();
            JournalViewController.Deinit();
            DialogueWrapperViewController.Deinit();
            NotificationViewController.Deinit();
            JournalController.Deinit();
            ConditionedHitsController.Deinit();
            PlayerDependencyInjector.Deinit();
            MapViewController.Deinit();
            SceneSequenceController.Deinit();
            SaveLoadingViewController.Deinit();
            GameplayAchievementsController.Deinit();
            EscapeMenuController.Deinit();
            // The instance-owned regions and point-of-interest controllers are torn down last.
            _regionsController.Deinit();
            _poiController.Deinit();
            
        }

        /// <summary>
        /// Unsubscribing stops the static SceneLoadRequested event from keeping a reference to this
        /// destroyed component and calling its Deinit. It also unlocks the language setting that
        /// Awake locked.
        /// </summary>
        private void OnDestroy()
        {
            GameSettingsPopup.SetLanguageInteractable(true);
            LevelController.SceneLoadRequested.RemoveVoidListener(Deinit);
        }

        /// <summary>
        /// Editor gizmo drawing is forwarded to these controllers; unlike Update, neither this nor
        /// OnGUI checks _deinitRequested.
        /// </summary>
        void OnDrawGizmos()
        {
            PlayerViewController.OnDrawGizmos();
            CombatController.DrawGizmos();
            EnemyController.DrawGizmos();
            EnemySpawnController.DrawGizmos();
        }

        /// <summary>
        /// Unity's immediate-mode GUI callback, forwarded to the enemy spawn, fishing and lootable
        /// controllers.
        /// </summary>
        private void OnGUI()
        {
            EnemySpawnController.OnGUI();
            FishingController.OnGUI();
            LootableController.OnGUI();
        }
    }
}
