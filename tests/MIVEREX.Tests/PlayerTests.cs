using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ALVETRO;
using ALVETRO.DevTools.CommandLine;
using Animancer;
using MIVEREX;
using MIVEREX.Building;
using MIVEREX.CameraSystem;
using MIVEREX.Combat;
using MIVEREX.Cooking;
using MIVEREX.Crafting;
using MIVEREX.Currency;
using MIVEREX.DayNightCycle;
using MIVEREX.DayNightCycle.SleepingSpots;
using MIVEREX.DeathScreen;
using MIVEREX.Enemies;
using MIVEREX.Energy;
using MIVEREX.Environment;
using MIVEREX.Equipment;
using MIVEREX.Health;
using MIVEREX.Hunger;
using MIVEREX.Interior;
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.Localization;
using MIVEREX.Lootables;
using MIVEREX.Notifications;
using MIVEREX.Perks;
using MIVEREX.Player;
using MIVEREX.Player.Combat;
using MIVEREX.Player.Interaction;
using MIVEREX.PlayerStats;
using MIVEREX.PlayerTemperature;
using MIVEREX.Regions;
using MIVEREX.SaveLoading;
using MIVEREX.Sound;
using MIVEREX.Temperature;
using MIVEREX.Time;
using Modules.Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace PlayerTests
{
    /// <summary>
    /// Starts the player, fighting and enemy modules the way the dispatchers do, on the shipped
    /// data/ and a fresh save folder: GlobalDispatcher.Start (services, Preinit),
    /// MainSceneDispatcher.Awake and Start (the Init calls, in their order), then the frames tick
    /// them in MainSceneDispatcher.Update's order. World objects a job acts on are placed in the
    /// scene before the start, as the level would place them.
    /// </summary>
    internal sealed class PlayerGame : IDisposable
    {
        public const float FRAME = 1f / 60f;
        public static readonly GUID DefaultSpawnID = new GUID(11, 1);
        public static readonly GUID CabinSpawnID = new GUID(11, 2);

        public readonly string SaveFolder;
        public PlayerView Player;
        /// <summary>
        /// Exceptions the frames caught and logged (the engine logs an Update that throws).
        /// </summary>
        public readonly List<string> Exceptions = new List<string>();

        private readonly PointOfInterestController _poiController = new PointOfInterestController();
        private bool _running;

        /// <param name="placeWorld">places the level's objects the test needs</param>
        /// <param name="beforePlay">runs after the Init calls, before the player wakes up</param>
        /// <summary>
        /// Leaves the save folder in place at Dispose, for a second start on it.
        /// </summary>
        public bool KeepSave;

        public PlayerGame(Action placeWorld = null, string saveFolder = null, Action beforePlay = null)
        {
            SaveFolder = saveFolder ?? Path.Combine(Path.GetTempPath(), "MIVEREX.PlayerTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(SaveFolder);
            // The game's async void methods (fades, notices) run over the frames and stop at the
            // reset; without a context of the test's, the test runner does not wait for them.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Engine.Reset();
            Engine.PersistentDataPath = SaveFolder;
            Debug.Logged += OnLogged;
            Engine.RegisterScene("PlayerTestScene", () =>
            {
                BuildScene();
                placeWorld?.Invoke();
            });
            Engine.LoadNow("PlayerTestScene");
            try
            {
                Start(beforePlay);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        private void OnLogged(LogType type, string message)
        {
            if (type == LogType.Exception)
                Exceptions.Add(message);
        }

        // ---------------------------------------------------------------- the level

        /// <summary>
        /// An enemy prefab carries its NavMeshAgent on its root object, so the agent moves the
        /// enemy itself; the placeholder prefab is given that agent.
        /// </summary>
        private static void PutAgentsOnEnemyRoots()
        {
            foreach (string enemyID in EnemyDatabase.AllEnemyIDs)
            {
                EnemyView prefab = EnemyDatabase.GetSettingsForEnemyID(enemyID).Prefab;
                if (prefab.NavMeshAgent == null || prefab.NavMeshAgent.gameObject != prefab.gameObject)
                    Set(prefab, "navMeshAgent", prefab.gameObject.GetComponent<UnityEngine.AI.NavMeshAgent>() ?? prefab.gameObject.AddComponent<UnityEngine.AI.NavMeshAgent>());
            }
        }

        private void BuildScene()
        {
            EnemyDatabase.InitializeSettingsMap();
            PutAgentsOnEnemyRoots();
            // The trap prefab has a renderer (building placement measures it) and a box collider.
            HuntingTrapView trapPrefab = BaseSettings<HuntingBaseSettings, HuntingSettings>.Settings.TrapPrefab;
            if (trapPrefab.GetComponentInChildren<MeshRenderer>() == null)
            {
                trapPrefab.gameObject.AddComponent<MeshRenderer>();
                var placeholderCollider = Field<Collider>(trapPrefab, "boxCollider");
                Set(trapPrefab, "boxCollider", placeholderCollider.gameObject.AddComponent<BoxCollider>());
                Object.DestroyImmediate(placeholderCollider);
            }
            var ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Ground") };
            var groundCollider = ground.AddComponent<BoxCollider>();
            groundCollider.center = new Vector3(0f, -0.5f, 0f);
            groundCollider.size = new Vector3(400f, 1f, 400f);

            var player = new GameObject("Player") { tag = "Player" };
            Player = player.AddComponent<PlayerView>();
            player.AddComponent<WalkManifold.ManifoldCharacterController>();
            Set(Player, "animator", player.AddComponent<AnimancerComponent>());
            var body = new GameObject("CombatCollider").AddComponent<BoxCollider>();
            body.transform.SetParent(player.transform, false);
            body.center = new Vector3(0f, 1f, 0f);
            body.size = new Vector3(1f, 2f, 1f);
            Set(Player, "combatCollider", body);

            SpawnPoint("DefaultSpawn", DefaultSpawnID, Vector3.zero, true);
            SpawnPoint("CabinSpawn", CabinSpawnID, new Vector3(30f, 0f, 30f), false);

            new GameObject("VirtualCamera").AddComponent<Cinemachine.CinemachineVirtualCamera>();
            var characterState = new GameObject("CharacterState").AddComponent<CharacterStateController>();
            Set(characterState, "attackAnimations", new List<AnimationClip> { new AnimationClip { name = "Attack" } });

            var camera = new GameObject("MainCamera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.AddComponent<MainCamera>();
            camera.transform.position = new Vector3(0f, 15f, -12f);
            camera.transform.rotation = Quaternion.Euler(50f, 0f, 0f);
            new GameObject("EventSystem").AddComponent<EventSystem>();

            new GameObject("DeathScreen").AddComponent<DeathScreen>();
            new GameObject("Snowstorm").AddComponent<SnowstormView>();
            var deadBody = new GameObject("PlayerDeadBody");
            deadBody.AddComponent<PlayerDeadBodyView>();
            deadBody.SetActive(false);
            new GameObject("PlayerTemperatureState").AddComponent<PlayerTemperatureStateView>();
            foreach (PlayerNeed need in Enum.GetValues(typeof(PlayerNeed)))
                Set(new GameObject("Need " + need).AddComponent<PlayerNeedView>(), "correspondingPlayerNeed", need);
            new GameObject("HealthBar").AddComponent<PlayerHealthBarView>();
            new GameObject("StaminaBar").AddComponent<PlayerStaminaBarView>();
            for (int i = 0; i < 8; i++)
                new GameObject("DroppedItem " + i).AddComponent<DroppedItemView>().gameObject.SetActive(false);
            new GameObject("EquipmentPopup").AddComponent<EquipmentPopup>();
            var lootablePopup = new GameObject("LootablePopup").AddComponent<LootablePopup>();
            Set(lootablePopup, "storageGraphGenerator", Graph());
            Set(lootablePopup, "containerGraphGenerator", Graph());
            // The crafting panel with one recipe slot, as its prefab holds it.
            var craftingPopup = new GameObject("CraftingPopup").AddComponent<CraftingPopup>();
            Set(craftingPopup, "recipeNavigationGraphGenerator", Graph());
            var indicator = new GameObject("InteractableIndicator").AddComponent<MIVEREX.Interactables.InteractableIndicator>();
            Set(indicator, "indicatorEntries", Enumerable.Range(0, 3)
                .Select(i => new GameObject("Entry " + i).AddComponent<MIVEREX.Interactables.InteractableIndicatorEntry>()).ToList());
            new GameObject("InteractableIconIndicator").AddComponent<MIVEREX.Interactables.InteractableIconIndicator>();
            var floatingTextView = new GameObject("FloatingTextView");
            floatingTextView.AddComponent<RectTransform>();
            Set(new GameObject("FloatingText").AddComponent<ALVETRO.FloatingText.FloatingTextController>(), "floatingTextView",
                floatingTextView.AddComponent<ALVETRO.FloatingText.FloatingTextView>());
            new GameObject("Fade").AddComponent<MIVEREX.VisualUtilities.FadeViewController>().gameObject.AddComponent<CanvasGroup>();
            Set(new GameObject("NotificationPanel").AddComponent<NotificationPanel>(), "notificationSlots",
                Enumerable.Range(0, 4).Select(i => new GameObject("Slot " + i).AddComponent<RectTransform>()).ToArray());
            for (int i = 0; i < 4; i++)
                new GameObject("Notification " + i).AddComponent<NotificationView>();
        }

        /// <summary>
        /// A popup's navigation graph over one slot.
        /// </summary>
        private static NavigationGraphGenerator Graph()
        {
            var graph = new GameObject("Graph").AddComponent<NavigationGraphGenerator>();
            Set(graph, "nodeRects", new[] { new GameObject("Slot").AddComponent<RectTransform>() });
            return graph;
        }

        private static void SpawnPoint(string name, GUID id, Vector3 position, bool isDefault)
        {
            var point = new GameObject(name).AddComponent<PlayerSpawnPoint>();
            point.transform.position = position;
            Set(point, "<ID>k__BackingField", id);
            Set(point, "<IsDefault>k__BackingField", isDefault);
        }

        /// <summary>
        /// A copy of the enemy's prefab placed in the level (a placed enemy keeps its GUID).
        /// </summary>
        public static EnemyView PlaceEnemy(string enemyID, Vector3 position, GUID id, bool respawnsOnPlayerDeath = false)
        {
            EnemyView view = Object.Instantiate(EnemyDatabase.GetSettingsForEnemyID(enemyID).Prefab);
            view.name = enemyID;
            view.transform.position = position;
            Set(view, "id", id);
            Set(view, "shouldRespawnOnPlayerDeath", respawnsOnPlayerDeath);
            return view;
        }

        public static EnemySpawnZone PlaceSpawnZone(Vector3 position, float size, params string[] enemyIDs)
        {
            var zone = new GameObject("SpawnZone").AddComponent<EnemySpawnZone>();
            zone.transform.position = position;
            Set(zone, "width", size);
            Set(zone, "height", size);
            var ids = new List<EnemyID>();
            foreach (string id in enemyIDs)
            {
                var enemyID = new EnemyID();
                Set(enemyID, "id", id);
                ids.Add(enemyID);
            }
            Set(zone, "spawnableEnemyIDs", ids);
            return zone;
        }

        // ---------------------------------------------------------------- the start

        private void Start(Action beforePlay)
        {
            // GlobalDispatcher.Start
            SaveLoadingController.Init();
            LocalizationController.Init();
            MIVEREX.Input.Init(BaseSettings<InputBaseSettings, InputSettings>.Settings);
            SoundController.Init();
            LootableController.Preinit();
            InventoryController.Preinit();
            CurrencyController.Preinit();
            GameTimeController.Preinit();
            ItemsController.Preinit();
            PlayerController.Preinit();
            PointOfInterestController.Preinit();
            DroppedItemsController.Preinit();
            EnemyController.Preinit();
            PlayerDeathLootController.Preinit();
            HuntingController.Preinit();
            CookingController.Preinit();
            SleepingSpotsController.Preinit();
            MIVEREX.VisualUtilities.FadeViewController.Init();

            // MainSceneDispatcher.Awake
            var playerStats = Asset<PlayerStatsBaseSettings>("PlayerStatsBaseSettings").Settings;
            EnemyDatabase.InitializeSettingsMap();
            PlayerDependencyInjector.Init();
            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(CurrencyController), out var currencySaveData);
            CurrencyController.Init(BaseSettings<CurrencyBaseSettings, CurrencySettings>.Settings, currencySaveData as CurrencySaveData);
            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(ItemsController), out var itemsSaveData);
            ItemsController.Init(Asset<ItemsSettings>("ItemsSettings"), itemsSaveData as ItemsSaveData);
            DayNightCycleController.Init(BaseSettings<DayNightCycleBaseSettings, DayNightCycleSettings>.Settings);
            PerksController.Init(Asset<PerksDatabase>("PerksDatabase"));
            EnvironmentDependencyInjector.Init();
            PlayerTemperatureController.Init(playerStats.PlayerTemperatureSettings);
            EnergyController.Init(playerStats.EnergySettings);
            HealthController.Init(playerStats.HealthSettings);
            PlayerHungerController.Init(playerStats.HungerSettings);
            _poiController.Init();

            // MainSceneDispatcher.Start
            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(InventoryController), out var inventorySaveData);
            InventoryController.Init(Asset<InventoryBaseSettings>("InventoryBaseSettings").InventorySettings, inventorySaveData as InventorySaveData);
            BuildingController.Init(BaseSettings<BuildingBaseSettings, BuildingSettings>.Settings);
            CameraController.Init();
            SleepingSpotsController.Init(BaseSettings<SleepingSpotsBaseSettings, SleepingSettings>.Settings);
            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(LootableController), out var lootableSaveData);
            LootableController.Init(BaseSettings<LootableBaseSettings, LootablesSettings>.Settings, lootableSaveData as LootableSaveData);
            PlayerDeathLootController.Init();
            InteriorController.Init(BaseSettings<InteriorsSettingsBase, InteriorSettings>.Settings);
            WorldTemperatureController.Init(BaseSettings<WorldTemperatureBaseSettings, WorldTemperatureSettings>.Settings);
            WorldTemperatureViewController.Init();
            PlayerTemperatureViewController.Init(playerStats.PlayerTemperatureSettings.PlayerTemperatureVisuals);
            DroppedItemsViewController.Init();
            DroppedItemsController.Init(BaseSettings<DroppedItemsBaseSettings, DroppedItemsSettings>.Settings);
            EquipmentViewController.Init(Asset<EquipmentBaseSettings>("EquipmentBaseSettings").Settings);
            CraftingController.Init(BaseSettings<CraftingBaseSettings, CraftingSettings>.Settings);
            CookingController.Init(BaseSettings<CookingBaseSettings, CookingSettings>.Settings);
            LootableViewController.Init();
            DeathScreenViewController.Init(BaseSettings<DeathScreenBaseSettings, DeathScreenSettings>.Settings);
            EnemyController.Init(BaseSettings<EnemyBaseSettings, EnemiesSettings>.Settings);
            EnemyViewController.Init();
            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(PlayerController), out var playerSaveData);
            PlayerController.Init(BaseSettings<PlayerBaseSettings, PlayerSettings>.Settings, BaseSettings<PlayerCombatBaseSettings, PlayerCombatSettings>.Settings,
                playerSaveData as PlayerController.SaveData, SaveLoadingController.StartingNewSave);
            PlayerViewController.Init(BaseSettings<PlayerCombatBaseSettings, PlayerCombatSettings>.Settings, BaseSettings<PlayerVisualBaseSettings, PlayerVisualSettings>.Settings);
            PlayerStatsViewController.Init(BaseSettings<PlayerBaseSettings, PlayerSettings>.Settings, BaseSettings<PlayerVisualBaseSettings, PlayerVisualSettings>.Settings);
            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(GameTimeController), out var gameTimeSaveData);
            GameTimeController.Init(gameTimeSaveData as GameTimeSaveData);
            DayNightCycleController.Init(BaseSettings<DayNightCycleBaseSettings, DayNightCycleSettings>.Settings);
            CombatController.Init();
            EnemySpawnController.Init(BaseSettings<EnemyBaseSettings, EnemiesSettings>.Settings);
            HuntingController.Init(BaseSettings<HuntingBaseSettings, HuntingSettings>.Settings);
            HuntingViewController.Init();
            NotificationViewController.Init(BaseSettings<NotificationBaseSettings, NotificationSettings>.Settings);
            NotificationsListener.Init();
            ExperienceListener.Init();
            PlayerDependencyInjector.LateInit();
            beforePlay?.Invoke();

            // A loaded game goes straight to play; a new one does the same from the wake-up
            // cutscene's end.
            MIVEREX.Input.PushRegion(MIVEREX.Input.InputRegion.DynamicSystems);
            GameTimeController.StartTimer();
            PlayerController.WakeUp();



            new GameObject("Dispatcher").AddComponent<PlayerTestDispatcher>().Game = this;
            _running = true;
            Run(3f); // the wake-up
        }

        /// <summary>
        /// MainSceneDispatcher.Update and LateUpdate for these modules, GlobalDispatcher's input
        /// dispatch first.
        /// </summary>
        internal void Tick()
        {
            if (!_running)
                return;
            MIVEREX.Input.DispatchInputToRegions();
            CameraController.Update();
            GameTimeController.UpdateGameTime();
            WorldTemperatureController.Update();
            WorldTemperatureViewController.Update();
            EnvironmentDependencyInjector.Update();
            InteriorController.Update();
            DayNightCycleController.Update();
            EnemyController.Update();
            HuntingController.Update();
            EnemySpawnController.Update();
            EnemyViewController.Update();
            PlayerViewController.Update();
            PlayerController.Update();
            PlayerDependencyInjector.Update();
            PlayerStatsViewController.Update();
            PlayerTemperatureViewController.Update();
            BuildingController.Update();
            if (!GameTimeController.ModuleState.GamePaused)
                InventoryController.Update();
            NotificationViewController.Update();
            LootableController.Update();
        }

        internal void LateTick()
        {
            if (!_running)
                return;
            CombatController.LateUpdate();
            GameTimeController.LateUpdate();
            MIVEREX.Input.LateUpdate();
        }

        /// <summary>
        /// MainSceneDispatcher.Deinit for these modules, in its order.
        /// </summary>
        public void Dispose()
        {
            _running = false;
            CombatController.Deinit();
            PlayerViewController.Deinit();
            PlayerController.Deinit();
            MIVEREX.Interactables.InteractablesController.Deinit();
            ItemsController.Deinit();
            PerksController.Deinit();
            CraftingController.Deinit();
            DroppedItemsController.Deinit();
            DroppedItemsViewController.Deinit();
            CookingController.Deinit();
            InteriorController.Deinit();
            InventoryController.Deinit();
            LootableController.Deinit();
            HuntingController.Deinit();
            HuntingViewController.Deinit();
            SleepingSpotsController.Deinit();
            EnemyController.Deinit();
            EnemyViewController.Deinit();
            EnvironmentDependencyInjector.Deinit();
            WorldTemperatureController.Deinit();
            WorldTemperatureViewController.Deinit();
            HealthController.Deinit();
            EnergyController.Deinit();
            DayNightCycleController.Deinit();
            BuildingController.Deinit();
            PlayerTemperatureController.Deinit();
            MIVEREX.Input.ClearHandlers();
            MIVEREX.Input.ClearRegionStack();
            PlayerStatsViewController.Deinit();
            CurrencyController.Deinit();
            GameTimeController.Deinit();
            PlayerCombatController.Deinit();
            ModuleState.ClearAll();
            EnemySpawnController.Deinit();
            NotificationViewController.Deinit();
            PlayerDependencyInjector.Deinit();
            _poiController.Deinit();
            Debug.Logged -= OnLogged;
            Engine.Reset();
            if (!KeepSave)
                try { Directory.Delete(SaveFolder, true); } catch (IOException) { }
        }

        // ---------------------------------------------------------------- driving it

        public static void Run(float seconds) => Engine.Run(seconds, FRAME);

        public static ControlSchemeMain.DefaultActions Actions => MIVEREX.Input.ControlScheme.Default;

        /// <summary>
        /// Holds the move stick (x, z) for the given seconds, then lets it go.
        /// </summary>
        public static void Walk(Vector2 direction, float seconds, bool sprint = false)
        {
            Actions.Move.StandInSetValue(direction);
            if (sprint)
                Actions.Run.StandInPress();
            Run(seconds);
            Actions.Move.StandInSetValue(Vector2.zero);
            if (sprint)
                Actions.Run.StandInRelease();
            Engine.Frame(FRAME);
        }

        public static void Press(UnityEngine.InputSystem.InputAction action)
        {
            action.StandInPress();
            Engine.Frame(FRAME);
            action.StandInRelease();
            Engine.Frame(FRAME);
        }

        public static string Command(string line)
        {
            int before = CommandController.Scrollback.Count;
            CommandController.Execute(line);
            return string.Join("\n", CommandController.Scrollback.Skip(before));
        }

        public static T Asset<T>(string address) => UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<T>(address).WaitForCompletion();

        public static Vector3 PlayerPosition => PlayerController.PlayerTransform.position;

        /// <summary>
        /// Puts the mouse over a world point (the player turns to it when attacking or blocking).
        /// </summary>
        public static void AimAt(Vector3 worldPoint) =>
            UnityEngine.Input.StandInSetMousePosition(Camera.main.WorldToScreenPoint(worldPoint));

        public static float Need(PlayerNeed need) => PlayerController.NeedStates[(int)need].CurrentAmount;

        public static T Field<T>(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                    return (T)field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static T StaticField<T>(Type type, string name) =>
            (T)type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);

        public static void Set(object target, string name, object value)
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
    }

    /// <summary>
    /// Ticks the modules each frame, as MainSceneDispatcher does.
    /// </summary>
    internal sealed class PlayerTestDispatcher : MonoBehaviour
    {
        internal PlayerGame Game;

        private void Update() => Game?.Tick();

        private void LateUpdate() => Game?.LateTick();
    }

    public class PlayerTests
    {
        private static Item NewItem(string name)
        {
            ItemSettings settings = ItemDatabase.FindItemSettingsByName(name);
            return new Item(settings.Definition, settings.MaxDurability);
        }

        private static int CountInStorage(string name) =>
            InventoryController.GetItemCountInStorage(ItemDatabase.FindItemSettingsByName(name).Definition);

        private static EnemyState StateOf(Component enemy) =>
            EnemyController.EnemyStates.TryGetValue(enemy.transform, out var state) ? state : null;

        private static List<string> ShownNotifications() =>
            Object.FindObjectsByType<NotificationView>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .Select(view => PlayerGame.Field<TMPro.TMP_Text>(view, "notificationText").text).ToList();

        /// <summary>
        /// Equips the stone axe (10 a blow) and swings at the enemy, at most the given times.
        /// </summary>
        /// <summary>
        /// Enemies off the navigation mesh are left alone by the AI, so they stand where placed.
        /// </summary>
        private static void StandStill(params EnemyView[] enemies)
        {
            foreach (EnemyView enemy in enemies)
                enemy.NavMeshAgent.enabled = false;
        }

        private static void StrikeUntilDead(Transform enemy, int blows)
        {
            InventoryController.TryEquipItem(NewItem("StoneAxe"));
            for (int i = 0; i < blows && EnemyController.EnemyStates.ContainsKey(enemy); i++)
            {
                PlayerGame.AimAt(enemy.position);
                PlayerGame.Press(PlayerGame.Actions.Attack);
                PlayerGame.Run(0.8f);
            }
        }

        // ---------------------------------------------------------------- movement

        [Fact]
        public void WalkingMovesThePlayer_SprintingIsFasterAndSpendsStamina()
        {
            using var game = new PlayerGame();

            PlayerGame.Walk(new Vector2(0f, 1f), 1f);
            Assert.InRange(PlayerGame.PlayerPosition.z, 3.8f, 4.3f);
            Assert.Equal(PlayerState.Idle, PlayerViewController.CurrentPlayerState);

            PlayerGame.Walk(new Vector2(1f, 0f), 1f, sprint: true);
            Assert.InRange(PlayerGame.PlayerPosition.x, 6.1f, 6.8f);
            Assert.InRange(PlayerController.CurrentStamina, 78f, 82f);
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void SprintStopsWhenStaminaRunsOut()
        {
            using var game = new PlayerGame();

            // 100 stamina at 20 a second lasts 5 seconds; the last 2 seconds are walked.
            PlayerGame.Walk(new Vector2(0f, 1f), 7f, sprint: true);
            Assert.InRange(PlayerGame.PlayerPosition.z, 5f * 6.4f + 1.5f * 4f, 5f * 6.4f + 2.2f * 4f);
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void PickingUpAnItemTakesItAndHoldsThePlayerStillForAMoment()
        {
            using var game = new PlayerGame();
            DroppedItemsController.TryDropItem(PlayerController.PlayerTransform, NewItem("Stick"));
            Engine.Frame(PlayerGame.FRAME);

            PlayerGame.Press(PlayerGame.Actions.Interaction);
            Assert.Equal(1, CountInStorage("Stick"));
            Assert.Contains(ShownNotifications(), text => text.Contains(ItemDatabase.FindItemSettingsByName("Stick").DisplayName));

            Vector3 before = PlayerGame.PlayerPosition;
            PlayerGame.Walk(new Vector2(0f, 1f), 0.3f);
            Assert.Equal(before, PlayerGame.PlayerPosition);
            PlayerGame.Walk(new Vector2(0f, 1f), 0.5f);
            Assert.True(PlayerGame.PlayerPosition.z > before.z + 1f);
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void TpAndTpobjCommandsMoveThePlayer()
        {
            using var game = new PlayerGame(() => new GameObject("OldWell").transform.position = new Vector3(-12f, 0f, 7f));

            PlayerGame.Command("tp 5 1 -3");
            Assert.Equal(new Vector3(5f, 1f, -3f), PlayerGame.PlayerPosition);

            PlayerGame.Command("tpobj oldwell");
            Assert.Equal(new Vector3(-12f, 0f, 7f), PlayerGame.PlayerPosition);

            PlayerGame.Command("tpobj nothing-by-this-name");
            Assert.Equal(new Vector3(-12f, 0f, 7f), PlayerGame.PlayerPosition);
        }

        // ---------------------------------------------------------------- needs

        [Fact]
        public void NeedsDropOverGameTime_AnEmptyNeedCostsHealth_FoodAndSleepRestore()
        {
            using var game = new PlayerGame();
            float hunger = PlayerGame.Need(PlayerNeed.Hunger), energy = PlayerGame.Need(PlayerNeed.Energy);
            float temperature = PlayerGame.Need(PlayerNeed.Temperature);

            PlayerGame.Run(10f);
            Assert.InRange(hunger - PlayerGame.Need(PlayerNeed.Hunger), 0.95f, 1.05f);   // 0.1 a second
            Assert.InRange(energy - PlayerGame.Need(PlayerNeed.Energy), 0.45f, 0.55f);   // 0.05 a second
            Assert.InRange(temperature - PlayerGame.Need(PlayerNeed.Temperature), 2.3f, 2.7f); // -5 degrees: 0.25 a second
            Assert.Equal(100f, PlayerController.CurrentHealth);

            PlayerController.AddNeedAmount(PlayerNeed.Hunger, -100f);
            PlayerGame.Run(2f);
            Assert.InRange(PlayerController.CurrentHealth, 97.9f, 98.1f);        // 1 a second

            // Eating from the inventory: Cooked Meat gives 30 hunger and 10 health.
            InventoryController.TryAddItemsToStorage(NewItem("CookedMeat"), out _);
            InventoryController.ConsumeItemInStorageSlot(0);
            Assert.InRange(PlayerGame.Need(PlayerNeed.Hunger), 29.9f, 30.1f);
            Assert.InRange(PlayerController.CurrentHealth, 100f - 2.1f, 100f);

            // A night's sleep: energy back by 10 an hour.
            PlayerController.AddNeedAmount(PlayerNeed.Energy, -80f);
            SleepingSpotsController.PerformSleep(4);
            PlayerGame.Run(3f);
            Assert.InRange(PlayerGame.Need(PlayerNeed.Energy), 59f, 61f);
            Assert.Empty(game.Exceptions);
        }


        // ---------------------------------------------------------------- fighting

        [Fact]
        public void AttackHitsOnlyTheEnemyInFrontAndInReach_AToolHitsHarderAndWears()
        {
            EnemyView front = null, behind = null, far = null;
            using var game = new PlayerGame(() =>
            {
                front = PlayerGame.PlaceEnemy("shade", new Vector3(0f, 0f, 1.5f), new GUID(21, 1));
                behind = PlayerGame.PlaceEnemy("shade", new Vector3(0f, 0f, -1.5f), new GUID(21, 2));
                far = PlayerGame.PlaceEnemy("shade", new Vector3(0f, 0f, 5f), new GUID(21, 3));
            }, beforePlay: () => StandStill(front, behind, far));
            PlayerGame.AimAt(new Vector3(0f, 0f, 3f));

            PlayerGame.Actions.Attack.StandInPress();
            Engine.Frame(PlayerGame.FRAME);
            PlayerGame.Actions.Attack.StandInRelease();
            Assert.True(PlayerCombatController.IsAttacking);
            Assert.Equal(PlayerState.Attack, PlayerViewController.CurrentPlayerState);
            PlayerGame.Run(1f);

            Assert.Equal(35, StateOf(front).CurrentHP);   // unarmed: 5
            Assert.Equal(40, StateOf(behind).CurrentHP);
            Assert.Equal(40, StateOf(far).CurrentHP);
            Assert.False(PlayerCombatController.IsAttacking);

            InventoryController.TryEquipItem(NewItem("StoneAxe"));
            PlayerGame.Press(PlayerGame.Actions.Attack);
            PlayerGame.Run(1f);
            Assert.Equal(25, StateOf(front).CurrentHP);   // the axe: 10
            Assert.True(InventoryController.TryGetEquippedItemInSlot(ItemTargetSlot.Tool, out Item axe));
            Assert.Equal(95f, axe.Durability);             // 5 a landed hit
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void BlockingTakesAHitOnStamina_AnUnblockedHitCostsHealth()
        {
            EnemyView shade = null;
            using var game = new PlayerGame(() => shade = PlayerGame.PlaceEnemy("shade", new Vector3(0f, 0f, 1.2f), new GUID(22, 1)),
                beforePlay: () => StandStill(shade));
            PlayerGame.AimAt(new Vector3(0f, 0f, 3f));
            shade.NavMeshAgent.enabled = true;

            PlayerGame.Actions.Block.StandInPress();
            Engine.Frame(PlayerGame.FRAME);
            Assert.True(PlayerCombatController.IsBlocking);
            PlayerGame.Run(1f); // the shade notices, winds up (0.5 s) and strikes
            Assert.Equal(100f, PlayerController.CurrentHealth);
            Assert.InRange(PlayerController.CurrentStamina, 89.9f, 90.1f); // 10 a blocked hit, no regain while blocking

            PlayerGame.Actions.Block.StandInRelease();
            Engine.Frame(PlayerGame.FRAME);
            Assert.False(PlayerCombatController.IsBlocking);
            for (int i = 0; i < 300 && PlayerController.CurrentHealth == 100f; i++)
                Engine.Frame(PlayerGame.FRAME); // cooldown, then the next strike
            Assert.Equal(85f, PlayerController.CurrentHealth);
            Assert.InRange(PlayerController.CurrentStamina, 90f, 100f);
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void ACancelledAttackLetsThePlayerMoveAgainAndLandsNothing()
        {
            EnemyView shade = null;
            using var game = new PlayerGame(() => shade = PlayerGame.PlaceEnemy("shade", new Vector3(0f, 0f, 1.5f), new GUID(23, 1)),
                beforePlay: () => StandStill(shade));
            PlayerGame.AimAt(new Vector3(0f, 0f, 3f));

            PlayerGame.Press(PlayerGame.Actions.Attack);
            Assert.False(PlayerCombatController.IsAttackCancellable());    // before the cancel delay
            PlayerCombatController.CancelCurrentAttack();
            PlayerCombatController.CancelCurrentAttack();                   // no attack: nothing
            Assert.False(PlayerCombatController.IsAttacking);
            PlayerGame.Run(1f);
            Assert.Equal(40, StateOf(shade).CurrentHP);

            PlayerGame.Walk(new Vector2(1f, 0f), 0.5f);
            Assert.True(PlayerGame.PlayerPosition.x > 1f);
            Assert.Empty(game.Exceptions);
        }

        // ---------------------------------------------------------------- enemies

        [Fact]
        public void AggressiveEnemyNoticesChasesAttacks_DiesToBlows_DropsLootAndGivesExp()
        {
            using var game = new PlayerGame();
            Assert.EndsWith("Spawned wolf", PlayerGame.Command("spawn wolf"));
            EnemyState wolf = EnemyController.EnemyStates.Values.Single();
            Assert.True(wolf.IsSpawned);
            Assert.True(Vector3.Distance(wolf.MainTransform.position, PlayerGame.PlayerPosition) > 8f); // off screen
            wolf.NavMeshAgent.Warp(new Vector3(5f, 0f, 0f));                 // ... and it comes closer

            PlayerGame.Run(0.5f);
            Assert.Contains(wolf.BehaviourState, new[] { EnemyBehaviourState.Chasing, EnemyBehaviourState.Attacking });
            PlayerGame.Run(4f);
            Assert.True(PlayerController.CurrentHealth < 100f);              // bitten

            Transform wolfTransform = wolf.MainTransform;
            int exp = CurrencyController.GetCurrencyAmount(CurrencyType.Exp);
            StrikeUntilDead(wolfTransform, 3);

            Assert.False(EnemyController.EnemyStates.ContainsKey(wolfTransform)); // 30 hp, 10 a blow
            Assert.Equal(exp + 10, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
            var meat = ItemDatabase.FindItemSettingsByName("RawMeat").Definition;
            Assert.Equal(2, PlayerGame.StaticField<List<DroppedItem>>(typeof(DroppedItemsController), "_activeDroppedItems").Count(d => d.Item.Definition == meat));
            PlayerGame.Run(3f); // the body sinks and its view goes back to the pool
            Assert.False(wolfTransform.gameObject.activeSelf);
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void PassiveEnemyFleesFromThePlayer()
        {
            using var game = new PlayerGame();
            Assert.EndsWith("Spawned rabbit", PlayerGame.Command("spawn rabbit"));
            EnemyState rabbit = EnemyController.EnemyStates.Values.Single();
            rabbit.NavMeshAgent.Warp(new Vector3(0f, 0f, 4f));

            PlayerGame.Run(1f);
            Assert.Equal(EnemyBehaviourState.Fleeing, rabbit.BehaviourState);
            Assert.True(Vector3.Distance(rabbit.MainTransform.position, PlayerGame.PlayerPosition) > 5f);
            Assert.Equal(100f, PlayerController.CurrentHealth);
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void ParanormalEnemyChasesAndStrikes_APlacedOneComesBackWhenThePlayerDies()
        {
            EnemyView shade = null;
            using var game = new PlayerGame(() => shade = PlayerGame.PlaceEnemy("shade", new Vector3(0f, 0f, 6f), new GUID(24, 1), respawnsOnPlayerDeath: true),
                beforePlay: () => StandStill(shade));
            EnemyState state = StateOf(shade);
            shade.NavMeshAgent.enabled = true;

            PlayerGame.Run(0.5f);
            Assert.Equal(EnemyBehaviourState.Chasing, state.BehaviourState);
            PlayerGame.Run(3f);
            Assert.True(PlayerController.CurrentHealth <= 85f);

            // Killed (40 hp) ...
            StrikeUntilDead(shade.transform, 4);
            Assert.Null(StateOf(shade));
            PlayerGame.Run(3f);
            Assert.False(shade.gameObject.activeSelf);

            // ... and back, at full health where it was placed, once the player has died.
            PlayerGame.Command("die");
            PlayerGame.Run(11f);
            Assert.True(shade.gameObject.activeSelf);
            Assert.Equal(40, StateOf(shade).CurrentHP);
            Assert.Equal(new Vector3(0f, 0f, 6f), shade.transform.position);
            Assert.Empty(game.Exceptions);
        }


        // ---------------------------------------------------------------- the spawner

        [Fact]
        public void SpawnerBringsEnemiesInAZoneOnlyWhileSwitchedOn()
        {
            using var game = new PlayerGame(() => PlayerGame.PlaceSpawnZone(Vector3.zero, 100f, "wolf"));
            Assert.EndsWith("Enemy spawning is off", PlayerGame.Command("spawntoggle"));
            PlayerGame.Run(12f);
            Assert.Empty(EnemyController.EnemyStates);

            Assert.EndsWith("Enemy spawning is on", PlayerGame.Command("spawntoggle"));
            PlayerGame.Run(6f); // every 5 s, 1 or 2 at once, never more than 2 alive
            int spawned = EnemyController.CountSpawnedEnemiesWithID("wolf");
            Assert.InRange(spawned, 1, 2);
            Assert.All(EnemyController.EnemyStates.Values, wolf => Assert.True(wolf.IsSpawned));
            PlayerGame.Run(12f);
            Assert.InRange(EnemyController.CountSpawnedEnemiesWithID("wolf"), 1, 2);
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void SpawnCommandRefusesAnUnknownEnemy()
        {
            using var game = new PlayerGame();
            PlayerGame.Command("spawn wolf");
            PlayerGame.Command("spawn wolf");
            Assert.EndsWith("Couldn't spawn wolf", PlayerGame.Command("spawn wolf")); // 2 at once
            Assert.Equal(2, EnemyController.CountSpawnedEnemiesWithID("wolf"));
        }

        // ---------------------------------------------------------------- hunting

        [Fact]
        public void ATrapSetWherePreyLivesCatchesOnceOffScreenAndCanBeLooted()
        {
            using var game = new PlayerGame(() => PlayerGame.PlaceSpawnZone(new Vector3(60f, 0f, 60f), 30f, "rabbit"));
            PlayerGame.Command("spawntoggle"); // no rabbits running about
            PlayerGame.Command("tp 60 0 60");

            // A trap item set from the inventory goes into building mode, then is placed.
            GameObject trap = BuildingController.StartBuildingPlacement(HuntingController.Settings.TrapItemDefinition, PlayerController.PlayerTransform);
            Engine.Frame(PlayerGame.FRAME);
            BuildingController.PlaceCurrentBuilding();
            Assert.True(HuntingController.IsTransformATrap(trap.transform));

            PlayerGame.Run(30f);    // at least 30 s, but the player stands by it
            Assert.False(PlayerGame.Field<GameObject>(trap.GetComponent<HuntingTrapView>(), "caughtTrapVisuals").activeSelf);
            PlayerGame.Command("tp 0 0 0");
            PlayerGame.Run(31f);    // at most 60 s
            Assert.True(game.Exceptions.Count == 0, string.Join("\n", game.Exceptions.Take(1)));
            Assert.True(HuntingController.IsTransformATrap(trap.transform));
            Assert.True(PlayerGame.Field<GameObject>(trap.GetComponent<HuntingTrapView>(), "caughtTrapVisuals").activeSelf);
            Assert.True(LootableController.IsLootableActive(trap.transform));
            Assert.Empty(game.Exceptions);
        }

        // ---------------------------------------------------------------- experience

        [Fact]
        public void CraftingGivesExperienceAndCostsEnergy_TooTiredToCraftIsRefused()
        {
            using var game = new PlayerGame();
            var recipe = ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Stone Axe");
            InventoryController.TryAddItemsToStorage(NewItem("Stick"), out _, 2);
            InventoryController.TryAddItemsToStorage(NewItem("Stone"), out _, 2);
            int exp = CurrencyController.GetCurrencyAmount(CurrencyType.Exp);
            float energy = PlayerGame.Need(PlayerNeed.Energy);

            Assert.True(CraftingController.CanCraftRecipe(recipe));
            CraftingController.CraftRecipe(recipe, CraftingSource.Inventory);

            Assert.Equal(exp + 5, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
            Assert.InRange(energy - PlayerGame.Need(PlayerNeed.Energy), 4.9f, 5.1f);
            Assert.Equal(0, CountInStorage("Stick"));
            Assert.True(InventoryController.TryGetEquippedItemInSlot(ItemTargetSlot.Tool, out Item axe));
            Assert.Equal(ItemDatabase.FindItemSettingsByName("StoneAxe").Definition, axe.Definition);

            // The energy the player sees is what crafting asks for, and sleep or food gives it back.
            InventoryController.TryAddItemsToStorage(NewItem("Stick"), out _, 2);
            InventoryController.TryAddItemsToStorage(NewItem("Stone"), out _, 2);
            PlayerController.AddNeedAmount(PlayerNeed.Energy, -PlayerGame.Need(PlayerNeed.Energy) + 3f);
            Assert.False(CraftingController.CanCraftRecipe(recipe));
            PlayerController.RestoreNeedAmount(PlayerNeed.Energy, 10f);
            Assert.True(CraftingController.CanCraftRecipe(recipe));
        }

        // ---------------------------------------------------------------- notices

        [Fact]
        public void AToolThatBreaksOnAHitIsAnnounced()
        {
            EnemyView shade = null;
            using var game = new PlayerGame(() => shade = PlayerGame.PlaceEnemy("shade", new Vector3(0f, 0f, 1.5f), new GUID(25, 1)),
                beforePlay: () => StandStill(shade));
            var axeSettings = ItemDatabase.FindItemSettingsByName("StoneAxe");
            InventoryController.TryEquipItem(new Item(axeSettings.Definition, 5f)); // one hit left
            PlayerGame.AimAt(shade.transform.position);

            PlayerGame.Press(PlayerGame.Actions.Attack);
            PlayerGame.Run(1f);

            Assert.False(InventoryController.TryGetEquippedItemInSlot(ItemTargetSlot.Tool, out _));
            Assert.Contains(ShownNotifications(), text => text.Contains(axeSettings.DisplayName));
            Assert.True(game.Exceptions.Count == 0, string.Join("\n", game.Exceptions));
        }

        // ---------------------------------------------------------------- environment

        [Fact]
        public void ColdDrainsThePlayersWarmth_WarmClothesHoldItBack()
        {
            using var game = new PlayerGame();
            float before = PlayerGame.Need(PlayerNeed.Temperature);
            PlayerGame.Run(4f);
            Assert.InRange(before - PlayerGame.Need(PlayerNeed.Temperature), 0.9f, 1.1f);  // -5 degrees: 0.25 a second

            InventoryController.TryEquipItem(NewItem("FurHat"));                            // warmth 5
            Assert.Equal(5f, PlayerTemperatureController.ClothesModifier);
            before = PlayerGame.Need(PlayerNeed.Temperature);
            PlayerGame.Run(4f);
            Assert.InRange(before - PlayerGame.Need(PlayerNeed.Temperature), -0.05f, 0.05f);

            // Frozen through, the player loses health.
            InventoryController.UnequipItem(ItemTargetSlot.Head);
            Assert.Equal(0f, PlayerTemperatureController.ClothesModifier);
            PlayerController.AddNeedAmount(PlayerNeed.Temperature, -100f);
            PlayerGame.Run(1f);
            Assert.InRange(PlayerController.CurrentHealth, 97.9f, 98.1f);                  // 2 a second
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void ASnowstormBurnsDownCampfires()
        {
            CookingSpotView campfire = null;
            using var game = new PlayerGame(() =>
            {
                campfire = new GameObject("Campfire").AddComponent<CookingSpotView>();
                campfire.transform.position = new Vector3(3f, 0f, 0f);
                PlayerGame.Set(campfire, "cookingSpotType", PlayerGame.Asset<CookingSpotType>("CampfireSpotType"));
            });
            var fire = PlayerGame.StaticField<Dictionary<Transform, CookingSpotState>>(typeof(CookingController), "_activeCookingSpots")[campfire.transform];
            fire.Active = true;

            float before = fire.ActiveTimeRemaining;
            PlayerGame.Run(2f);
            Assert.Equal(before, fire.ActiveTimeRemaining);       // no storm

            GameTimeController.SkipGameTime(2 * 1200f + 0.8f * 1200f - GameTimeController.GetGameTime()); // day 2, night
            Engine.Frame(PlayerGame.FRAME);
            Assert.True(WorldTemperatureController.IsAnySnowstormActive);
            before = fire.ActiveTimeRemaining;
            string log = "";
            for (int i = 0; i < 120; i++) { Engine.Frame(PlayerGame.FRAME); if (i % 20 == 0) log += $"{i} storm {WorldTemperatureController.IsAnySnowstormActive} lvl {WorldTemperatureController.CurrentSnowstormLevel} rate {WorldTemperatureController.SnowstormFireExtinguishingRate} t {fire.ActiveTimeRemaining} act {fire.Active} day {DayNightCycleController.CurrentDay} {DayNightCycleController.GetCurrentDayPeriod()} dt {GameTimeController.DeltaTime}\n"; }
            Assert.True(before - fire.ActiveTimeRemaining > 0.95f && before - fire.ActiveTimeRemaining < 1.05f, log); // 0.5 a second
            Assert.Empty(game.Exceptions);
        }

        // ---------------------------------------------------------------- saving

        [Fact]
        public void PlayerIsSavedAndLoaded_WithFloorsOnHealthAndNeeds()
        {
            Transform bed = null;
            string folder;
            using (var game = new PlayerGame(() =>
            {
                bed = new GameObject("Bed").AddComponent<SleepingSpotView>().transform;
                bed.position = new Vector3(31f, 0f, 30f);
            }) { KeepSave = true })
            {
                folder = game.SaveFolder;
                SleepingSpotsController.OnSleepingSpotInteracted.Invoke(bed); // slept there: saved
                PlayerGame.Command("damageplayer 90");
                PlayerGame.Command("hungeradd -95");
                PlayerController.AddNeedAmount(PlayerNeed.Energy, -40f);
                SaveLoadingController.SaveAllModules();
            }

            using (var game = new PlayerGame(() =>
            {
                bed = new GameObject("Bed").AddComponent<SleepingSpotView>().transform;
                bed.position = new Vector3(31f, 0f, 30f);
            }, folder, beforePlay: () =>
            {
                Assert.InRange(PlayerController.CurrentHealth, 29.99f, 30.01f);      // 10, raised to 30 %
                Assert.InRange(PlayerGame.Need(PlayerNeed.Hunger), 24.99f, 25.01f);   // 5, raised to 25 %
                Assert.InRange(PlayerGame.Need(PlayerNeed.Energy), 59f, 61f);          // above the floor: kept
            }))
            {
                Assert.Equal(new Vector3(30f, 0f, 30f), PlayerGame.PlayerPosition); // at the last bed
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void APlacedEnemyKilledForGoodStaysDead_ARespawningOneReturnsAfterAReload()
        {
            EnemyView lost = null, back = null;
            void Place()
            {
                lost = PlayerGame.PlaceEnemy("shade", new Vector3(0f, 0f, 1.5f), new GUID(26, 1));
                back = PlayerGame.PlaceEnemy("shade", new Vector3(0f, 0f, -1.5f), new GUID(26, 2), respawnsOnPlayerDeath: true);
            }
            string folder;
            using (var game = new PlayerGame(Place, beforePlay: () => StandStill(lost, back)) { KeepSave = true })
            {
                folder = game.SaveFolder;
                StrikeUntilDead(lost.transform, 5);
                StrikeUntilDead(back.transform, 5);
                Assert.Null(StateOf(lost));
                Assert.Null(StateOf(back));
                SaveLoadingController.SaveAllModules();
            }

            using (var game = new PlayerGame(Place, folder, beforePlay: () => StandStill(lost, back)))
            {
                Assert.False(lost.gameObject.activeSelf);
                Assert.False(back.gameObject.activeSelf);
                PlayerGame.Command("die");
                PlayerGame.Run(11f);
                Assert.False(lost.gameObject.activeSelf);
                Assert.True(back.gameObject.activeSelf);
                Assert.Equal(40, StateOf(back).CurrentHP);
                Assert.Empty(game.Exceptions);
            }
        }

        // ---------------------------------------------------------------- rules

        [Fact]
        public void DyingWithOnlyALoneItemLeavesNoBody()
        {
            using var game = new PlayerGame();
            InventoryController.TryAddItemsToStorage(NewItem("Stone"), out _);

            PlayerGame.Command("die");
            PlayerGame.Run(11f);

            Assert.False(Object.FindAnyObjectByType<PlayerDeadBodyView>(FindObjectsInactive.Include).gameObject.activeSelf);
            Assert.Null(PlayerGame.StaticField<LootableState>(typeof(PlayerDeathLootController), "_bodyLootableState"));
            Assert.Empty(game.Exceptions);
        }

        [Fact]
        public void AFullTrapWaitsWhileThePlayerIsDead()
        {
            using var game = new PlayerGame(() => PlayerGame.PlaceSpawnZone(new Vector3(0f, 0f, 0f), 30f, "rabbit"));
            PlayerGame.Command("spawntoggle");
            GameObject trap = BuildingController.StartBuildingPlacement(HuntingController.Settings.TrapItemDefinition, PlayerController.PlayerTransform);
            Engine.Frame(PlayerGame.FRAME);
            BuildingController.PlaceCurrentBuilding();
            Assert.True(HuntingController.IsTransformATrap(trap.transform));
            PlayerGame.Run(61f); // its time is up, but the player stands by it

            PlayerGame.Command("die");
            PlayerGame.Run(3f);  // no target while the death screen shows: no catch, nothing thrown
            Assert.False(PlayerGame.Field<GameObject>(trap.GetComponent<HuntingTrapView>(), "caughtTrapVisuals").activeSelf);
            Assert.True(game.Exceptions.Count == 0, string.Join("\n", game.Exceptions.Take(1)));
        }

        // ---------------------------------------------------------------- death and respawn

        [Fact]
        public void DeathShowsTheScreen_RespawnIsAtTheLastBed_AndTheBodyKeepsHalfTheLoot()
        {
            Transform bed = null;
            using var game = new PlayerGame(() =>
            {
                bed = new GameObject("Bed").AddComponent<SleepingSpotView>().transform;
                bed.position = new Vector3(31f, 0f, 30f);
            });
            SleepingSpotsController.OnSleepingSpotInteracted.Invoke(bed);
            InventoryController.TryAddItemsToStorage(NewItem("Stick"), out _, 4);
            InventoryController.TryAddItemsToStorage(NewItem("Stone"), out _);
            PlayerGame.Command("tp 5 0 5");

            PlayerGame.Command("damageplayer 30");
            Assert.Equal(70f, PlayerController.CurrentHealth);
            PlayerGame.Command("die");

            Assert.Equal(PlayerState.Dead, PlayerViewController.CurrentPlayerState);
            var body = Object.FindAnyObjectByType<PlayerDeadBodyView>(FindObjectsInactive.Include);
            Assert.True(body.gameObject.activeSelf);
            Assert.Equal(new Vector3(5f, 0f, 5f), body.transform.position);
            Assert.True(MIVEREX.Input.IsRegionOnStack(MIVEREX.Input.InputRegion.DeathScreen));

            // The death screen fades in over about 10 seconds, then the player is reset.
            PlayerGame.Run(11f);
            Assert.Equal(new Vector3(30f, 0f, 30f), PlayerGame.PlayerPosition);
            Assert.Equal(100f, PlayerController.CurrentHealth);
            Assert.Equal(0, CountInStorage("Stick"));
            // Stacks keep half (4 sticks give 2); of the single items half stay (the lone stone goes).
            var loot = PlayerGame.StaticField<LootableState>(typeof(PlayerDeathLootController), "_bodyLootableState");
            var bodyItems = loot.ContainedItems.Where(slot => slot.Item != null).ToList();
            Assert.Single(bodyItems);
            Assert.Equal(ItemDatabase.FindItemSettingsByName("Stick").Definition, bodyItems[0].Item.Value.Definition);
            Assert.Equal(2, bodyItems[0].ContainedItemCount);

            // The respawn button wakes the player.
            PlayerGame.Press(PlayerGame.Actions.UIActionPrimary);
            PlayerGame.Run(6f);
            Assert.False(MIVEREX.Input.IsRegionOnStack(MIVEREX.Input.InputRegion.DeathScreen));
            Assert.Equal(1f, GameTimeController.ModuleState.TimeScale);
            Assert.True(body.gameObject.activeSelf);
            Assert.Empty(game.Exceptions);
        }
    }
}
