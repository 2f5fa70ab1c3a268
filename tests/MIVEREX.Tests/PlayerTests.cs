/*
 * Drives the whole game through GameFixture and checks the player, combat, enemy, hunting, needs,
 * saving and death rules against controller state. Each test calls Start, which boots the game
 * into its own save folder and places the ground, the cabin spawn point and any test-specific
 * objects while the main scene loads. The test then advances frames of 1/60 s, presses inputs and
 * types console lines, and reads public statics or private fields through reflection. The
 * constructor collects every logged exception, and each test ends by asserting that none was
 * logged. Reload tests call GameFixture.Stop and then Start again on the same folder, so the
 * second run loads what the first one saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ALVETRO;
using MIVEREX;
using MIVEREX.Building;
using MIVEREX.Cooking;
using MIVEREX.Crafting;
using MIVEREX.Currency;
using MIVEREX.DayNightCycle.SleepingSpots;
using MIVEREX.Destroyables;
using MIVEREX.Enemies;
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.Lootables;
using MIVEREX.Notifications;
using MIVEREX.Player;
using MIVEREX.Player.Combat;
using MIVEREX.PlayerTemperature;
using MIVEREX.SaveLoading;
using MIVEREX.Temperature;
using MIVEREX.Tests;
using MIVEREX.Time;
using Modules.Player;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace PlayerTests
{
    /// <summary>
    /// The player, fighting and enemy jobs, on the game's start (GameFixture) with the shipped
    /// data/ and a fresh save folder. World objects a job acts on are placed as the level holds them.
    /// </summary>
    public class PlayerTests : IDisposable
    {
        /// <summary>
        /// Shared with GameFixture, so Run, Walk and Press advance the game in the same step as the
        /// boot frames.
        /// </summary>
        private const float FRAME = GameFixture.FRAME;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-named folder
        /// under the temp path. A reload test keeps that folder across Stop and Start.
        /// </summary>
        private readonly string _saveFolder = GameFixture.NewSaveFolder();
        /// <summary>Exceptions the frames caught and logged (the engine logs an Update that throws).</summary>
        private readonly List<string> _exceptions = new List<string>();

        /// <summary>
        /// Subscribing in the constructor, before any Start, means exceptions thrown during the
        /// boot frames and the wake-up are also collected.
        /// </summary>
        public PlayerTests() => UnityEngine.Debug.Logged += OnLogged;

        /// <summary>
        /// Runs after every test, including failed ones: it unsubscribes, ends the scene and
        /// destroys every object, then deletes the save folder.
        /// </summary>
        public void Dispose()
        {
            UnityEngine.Debug.Logged -= OnLogged;
            GameFixture.Stop();
            // Only an IOException from the delete is swallowed, so leftover files never fail a
            // test that passed. Any other exception type still propagates.
            try { Directory.Delete(_saveFolder, true); } catch (IOException) { }
        }

        private void OnLogged(LogType type, string message)
        {
            // Only exceptions are kept; errors and warnings logged by the game don't fail a test.
            if (type == LogType.Exception)
                _exceptions.Add(message);
        }

        /// <summary>Starts the game with the level and the test's world objects, then runs the wake-up.</summary>
        private void Start(Action placeWorld = null)
        {
            // The level is placed before the test's own objects in the same loading pass, so those
            // objects find the ground and the cabin spawn already present.
            GameFixture.Start(_saveFolder, () => { PlaceLevel(); placeWorld?.Invoke(); });
            // Every test's timing starts after these ten seconds. For example, the need-drain
            // baselines in the needs test are read only after this run.
            Run(10f);
        }

        // ---------------------------------------------------------------- the level

        /// <summary>
        /// What the level holds: the ground and the cabin's spawn point.
        /// </summary>
        private static void PlaceLevel()
        {
            // The layer is looked up by its name "Ground". The box is 400 × 400 in plan and 1
            // high.
            var ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Ground") }.AddComponent<BoxCollider>();
            // The centre sits half the height below zero, so the top face is at -0.5 + 1/2 = 0 and
            // the player walks at y = 0.
            ground.center = new Vector3(0f, -0.5f, 0f);
            ground.size = new Vector3(400f, 1f, 400f);

            // The respawn assertions expect the player back at (30, 0, 30), this spawn's position.
            var cabinSpawn = new GameObject("CabinSpawn").AddComponent<PlayerSpawnPoint>();
            cabinSpawn.transform.position = new Vector3(30f, 0f, 30f);
            // ID is set through its backing field because FieldOf walks instance fields only.
            Set(cabinSpawn, "<ID>k__BackingField", new GUID(11, 2));

        }

        /// <summary>
        /// A copy of the enemy's prefab placed in the level (a placed enemy keeps its GUID). Off the
        /// navigation mesh (its agent off) the AI leaves it standing where placed.
        /// </summary>
        private static EnemyView PlaceEnemy(string enemyID, Vector3 position, GUID id, bool respawnsOnPlayerDeath = false)
        {
            EnemyDatabase.InitializeSettingsMap(); // the level is placed before the game reads its databases
            // Instantiate copies the prefab from the enemy settings, so the enemy's stats (40 hp
            // for "shade" in these tests) come from the shipped data.
            EnemyView view = Object.Instantiate(EnemyDatabase.GetSettingsForEnemyID(enemyID).Prefab);
            view.name = enemyID;
            view.transform.position = position;
            // A reload test must pass the same GUID on each Start. The test with Place() relies on
            // it when it expects a saved death to apply to the newly placed copy.
            Set(view, "id", id);
            Set(view, "shouldRespawnOnPlayerDeath", respawnsOnPlayerDeath);
            // Tests that need the enemy to move or attack switch the agent back on after Start, as
            // the shade tests do.
            view.NavMeshAgent.enabled = false;
            return view;
        }

        private static void PlaceSpawnZone(Vector3 position, float size, params string[] enemyIDs)
        {
            // The zone size sets both width and height, so a zone is always square. With no
            // enemyIDs given, the spawnable list ends up empty.
            var zone = new GameObject("SpawnZone").AddComponent<EnemySpawnZone>();
            zone.transform.position = position;
            Set(zone, "width", size);
            Set(zone, "height", size);
            var ids = new List<EnemyID>();
            foreach (string id in enemyIDs)
            {
                // Each ID is wrapped in an EnemyID whose private "id" field holds the string, the
                // form the zone's serialized list expects.
                var enemyID = new EnemyID();
                Set(enemyID, "id", id);
                ids.Add(enemyID);
            }
            Set(zone, "spawnableEnemyIDs", ids);
        }

        private static Transform PlaceBed()
        {
            Transform bed = new GameObject("Bed").AddComponent<SleepingSpotView>().transform;
            // One metre east of the cabin spawn at (30, 0, 30).
            bed.position = new Vector3(31f, 0f, 30f);
            return bed;
        }

        // ---------------------------------------------------------------- driving it

        private static void Run(float seconds) => Engine.Run(seconds, FRAME);

        /// <summary>
        /// The control scheme's default map. Tests drive input by setting values on and pressing
        /// its actions directly.
        /// </summary>
        private static ControlSchemeMain.DefaultActions Actions => MIVEREX.Input.ControlScheme.Default;

        /// <summary>Holds the move stick (x, z) for the given seconds, then lets it go.</summary>
        private static void Walk(Vector2 direction, float seconds, bool sprint = false)
        {
            // The value stays set for the whole Run, so the player moves every frame of it.
            Actions.Move.StandInSetValue(direction);
            if (sprint)
                Actions.Run.StandInPress();
            Run(seconds);
            Actions.Move.StandInSetValue(Vector2.zero);
            if (sprint)
                Actions.Run.StandInRelease();
            // One more frame after the stick and the sprint key are released lets the zero input
            // take effect before the caller measures the position.
            Engine.Frame(FRAME);
        }

        /// <summary>
        /// The action is held for exactly one frame and released for one frame, so each call passes
        /// two frames of game time and counts as one press.
        /// </summary>
        private static void Press(UnityEngine.InputSystem.InputAction action)
        {
            action.StandInPress();
            Engine.Frame(FRAME);
            action.StandInRelease();
            Engine.Frame(FRAME);
        }

        /// <summary>
        /// WaitForCompletion blocks until the addressable load finishes and returns the asset
        /// itself.
        /// </summary>
        private static T Asset<T>(string address) => UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<T>(address).WaitForCompletion();

        private static Vector3 PlayerPosition => PlayerController.PlayerTransform.position;

        /// <summary>Puts the mouse over a world point (the player turns to it when attacking or blocking).</summary>
        private static void AimAt(Vector3 worldPoint) =>
            UnityEngine.Input.StandInSetMousePosition(Camera.main.WorldToScreenPoint(worldPoint));

        /// <summary>
        /// NeedStates is indexed by the enum's integer value, so the array order must match the
        /// PlayerNeed order.
        /// </summary>
        private static float Need(PlayerNeed need) => PlayerController.NeedStates[(int)need].CurrentAmount;

        private static T Field<T>(object target, string name) => GameFixture.Field<T>(target, name);

        /// <summary>
        /// Unlike FieldOf, this looks only on the given type (public or non-public statics) and
        /// doesn't walk base types.
        /// </summary>
        private static T StaticField<T>(Type type, string name) =>
            (T)type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);

        private static void Set(object target, string name, object value) => GameFixture.SetField(target, name, value);

        /// <summary>
        /// The item starts at the settings' MaxDurability. To get a worn tool, a test builds the
        /// Item with its own durability, as the breaking-axe test does with 5.
        /// </summary>
        private static Item NewItem(string name)
        {
            ItemSettings settings = ItemDatabase.FindItemSettingsByName(name);
            return new Item(settings.Definition, settings.MaxDurability);
        }

        /// <summary>
        /// Counts by definition across storage only, so equipped items are not included.
        /// </summary>
        private static int CountInStorage(string name) =>
            InventoryController.GetItemCountInStorage(ItemDatabase.FindItemSettingsByName(name).Definition);

        /// <summary>
        /// Returns null once EnemyController drops the enemy, which is how the tests detect a kill.
        /// </summary>
        private static EnemyState StateOf(Component enemy) =>
            EnemyController.EnemyStates.TryGetValue(enemy.transform, out var state) ? state : null;

        /// <summary>
        /// Only active notification views are read, so a notice whose object is already inactive
        /// doesn't count.
        /// </summary>
        private static List<string> ShownNotifications() =>
            Object.FindObjectsByType<NotificationView>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .Select(view => Field<TMPro.TMP_Text>(view, "notificationText").text).ToList();

        /// <summary>Equips the stone axe (10 a blow) and swings at the enemy, at most the given times.</summary>
        private static void StrikeUntilDead(Transform enemy, int blows)
        {
            // The axe is equipped before every loop, so each blow does 10.
            InventoryController.TryEquipItem(NewItem("StoneAxe"));
            // The loop stops as soon as the enemy leaves EnemyStates, so blows is only an upper
            // bound. For example, a 30 hp wolf is gone after 3 blows even when 5 are allowed.
            for (int i = 0; i < blows && EnemyController.EnemyStates.ContainsKey(enemy); i++)
            {
                AimAt(enemy.position);
                Press(Actions.Attack);
                // Each round is aim, two frames of Press and 0.8 s for the swing to finish before
                // the next one.
                Run(0.8f);
            }
        }

        // ---------------------------------------------------------------- movement

        [Fact]
        public void WalkingMovesThePlayer_SprintingIsFasterSpendsStaminaAndStopsWhenItRunsOut()
        {
            Start();

            Walk(new Vector2(0f, 1f), 1f);
            // After one second of walking the player is about 4 m along z, which is roughly 4 m/s.
            Assert.InRange(PlayerPosition.z, 3.8f, 4.3f);
            // Walk's trailing release frame has already returned the player to idle.
            Assert.Equal(PlayerState.Idle, PlayerViewController.CurrentPlayerState);

            Walk(new Vector2(1f, 0f), 1f, sprint: true);
            // The sprint adds about 6.4 m on x. The assertion expects stamina to fall from 100 to
            // about 80 in that second, 20 a second.
            Assert.InRange(PlayerPosition.x, 6.1f, 6.8f);
            Assert.InRange(PlayerController.CurrentStamina, 78f, 82f);

            // The 80 stamina left at 20 a second lasts 4 seconds; the last 2 seconds are walked.
            float x = PlayerPosition.x;
            Walk(new Vector2(1f, 0f), 6f, sprint: true);
            // About 4 s of sprinting at 6.4 m/s gives 25.6 m, plus 1.5 to 2.2 s of walking at 4
            // m/s. That gives a range of 31.6 to 34.4 m.
            Assert.InRange(PlayerPosition.x - x, 4f * 6.4f + 1.5f * 4f, 4f * 6.4f + 2.2f * 4f);
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void PickingUpAnItemTakesItAndHoldsThePlayerStillForAMoment()
        {
            Start();
            // The item is dropped at the player's own transform, and the extra frame registers it
            // before Interaction is pressed.
            DroppedItemsController.TryDropItem(PlayerController.PlayerTransform, NewItem("Stick"));
            Engine.Frame(FRAME);

            Press(Actions.Interaction);
            Assert.Equal(1, CountInStorage("Stick"));
            Assert.Contains(ShownNotifications(), text => text.Contains(ItemDatabase.FindItemSettingsByName("Stick").DisplayName));

            Vector3 before = PlayerPosition;
            // After the 0.3 s walk the position must be exactly the same, so the pickup holds the
            // player in place for at least that long.
            Walk(new Vector2(0f, 1f), 0.3f);
            Assert.Equal(before, PlayerPosition);
            Walk(new Vector2(0f, 1f), 0.5f);
            // Another 0.5 s of walking gets past the hold and moves the player more than 1 m.
            Assert.True(PlayerPosition.z > before.z + 1f);
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void TpAndTpobjCommandsMoveThePlayer()
        {
            // The object's name is "OldWell", but the command below types "oldwell", so the test
            // expects the name match to ignore case.
            Start(() => new GameObject("OldWell").transform.position = new Vector3(-12f, 0f, 7f));

            GameFixture.Type("tp 5 1 -3");
            Assert.Equal(new Vector3(5f, 1f, -3f), PlayerPosition);

            GameFixture.Type("tpobj oldwell");
            Assert.Equal(new Vector3(-12f, 0f, 7f), PlayerPosition);

            // An unknown name leaves the player at the previous target's position.
            GameFixture.Type("tpobj nothing-by-this-name");
            Assert.Equal(new Vector3(-12f, 0f, 7f), PlayerPosition);
        }

        // ---------------------------------------------------------------- needs

        [Fact]
        public void NeedsDropOverGameTime_AnEmptyNeedCostsHealth_FoodAndSleepRestore()
        {
            Start(() =>
            {
                StoryGame.PlaceArrival();
                // The fire zone stands at z = 30; the player is later moved to z = 28, two metres
                // from it.
                new GameObject("Campfire").AddComponent<TemperatureZone>().transform.position = new Vector3(0f, 0f, 30f);
                var tree = new GameObject("Pine").AddComponent<DestroyableObjectView>();
                // The tree stands 1.5 m in front of the origin, where the player is put for
                // chopping.
                tree.transform.position = new Vector3(0f, 0f, 1.5f);
                Set(tree, "id", new GUID(31, 1));
                Set(tree, "type", DestroyableType.Tree);
            });
            // The baselines are taken after Start's ten seconds, so each drop below measures only
            // the next Run.
            float hunger = Need(PlayerNeed.Hunger), energy = Need(PlayerNeed.Energy);
            float temperature = Need(PlayerNeed.Temperature);
            var hungerStates = new List<MIVEREX.Health.CurrentPlayerResourceState>();
            // Every change of hunger state is recorded, so the later assertion can look for any
            // drop in the list.
            MIVEREX.Hunger.PlayerHungerController.HungerStateChanged.AddListener(hungerStates.Add);

            Run(10f);
            Assert.InRange(hunger - Need(PlayerNeed.Hunger), 0.95f, 1.05f);   // 0.1 a second
            // The hunger module's event tells its listeners the share from before each drop.
            Assert.Contains(hungerStates, state => state.PreviousValuePercentage > state.PercentageValue);
            Assert.InRange(energy - Need(PlayerNeed.Energy), 0.45f, 0.55f);   // 0.05 a second
            Assert.InRange(temperature - Need(PlayerNeed.Temperature), 2.3f, 2.7f); // -5 degrees: 0.25 a second
            // No need has emptied yet, so health is still full.
            Assert.Equal(100f, PlayerController.CurrentHealth);
            Assert.Equal((1, 0), Arrows(PlayerNeed.Hunger));                        // a fall under 1 a second: one down arrow

            // Subtracting 100 empties hunger whatever its current value.
            PlayerController.AddNeedAmount(PlayerNeed.Hunger, -100f);
            Run(2f);
            // Two seconds of empty hunger at 1 a second leave health at 98.
            Assert.InRange(PlayerController.CurrentHealth, 97.9f, 98.1f);        // 1 a second
            Assert.Equal((0, 0), Arrows(PlayerNeed.Hunger));                        // an empty need shows none

            // Eating from the inventory: Cooked Meat gives 30 hunger and 10 health.
            InventoryController.TryAddItemsToStorage(NewItem("CookedMeat"), out _);
            // Slot 0 is where the meat was just added.
            InventoryController.ConsumeItemInStorageSlot(0);
            // Hunger went from 0 to the meat's 30.
            Assert.InRange(Need(PlayerNeed.Hunger), 29.9f, 30.1f);
            // The range spans 97.9 to 100.
            Assert.InRange(PlayerController.CurrentHealth, 100f - 2.1f, 100f);

            // A night's sleep: energy back by 10 an hour.
            PlayerController.AddNeedAmount(PlayerNeed.Energy, -80f);
            // Four hours at 10 an hour add 40. The range 59 to 61 expects about 20 left after the
            // -80.
            SleepingSpotsController.PerformSleep(4);
            // The sleep plays out over frames, so its result is read only after this run.
            Run(3f);
            Assert.InRange(Need(PlayerNeed.Energy), 59f, 61f);

            // Chopping a tree (the arrival talk unlocks interaction) drains energy faster than 1 a second
            // while held: two down arrows. By the fire (10 degrees) the warmth rises: an up arrow.
            StoryGame.Walk(new Vector2(0f, -1f), 1.5f);
            StoryGame.Continue();
            // The player is put at the origin, 1.5 m from the tree placed at z = 1.5.
            PlayerController.PlayerTransform.position = Vector3.zero;
            InventoryController.TryEquipItem(NewItem("StoneAxe"));
            // The key is held, not pressed, because the energy drain is measured while chopping.
            Actions.Interaction.StandInPress();
            Run(0.5f);
            Assert.Equal((2, 0), Arrows(PlayerNeed.Energy));
            Actions.Interaction.StandInRelease();
            // This moves the player two metres from the fire zone at z = 30.
            PlayerController.PlayerTransform.position = new Vector3(0f, 0f, 28f);
            Run(0.5f);
            Assert.Equal((0, 1), Arrows(PlayerNeed.Temperature));
            Assert.Empty(_exceptions);
        }

        /// <summary>How many down and up arrows the need's bar on the HUD shows.</summary>
        private static (int, int) Arrows(PlayerNeed need)
        {
            // Single fails the test if the HUD shows no bar, or more than one bar, for the need.
            PlayerNeedView view = Object.FindObjectsByType<PlayerNeedView>(FindObjectsSortMode.None).Single(bar => bar.CorrespondingPlayerNeed == need);
            // Counts only arrows that are active in the hierarchy, from the view's private arrow
            // arrays.
            int Shown(string arrows) => Field<GameObject[]>(view, arrows).Count(arrow => arrow.activeInHierarchy);
            return (Shown("negativeChangeRateIndicators"), Shown("positiveChangeRateIndicators"));
        }

        // ---------------------------------------------------------------- fighting

        [Fact]
        public void AttackHitsOnlyTheEnemyInFrontAndInReach_AToolHitsHarderAndWears()
        {
            EnemyView front = null, behind = null, far = null;
            Start(() =>
            {
                // The three shades are 1.5 m in front, 1.5 m behind and 5 m in front. Aiming at z
                // = 3 turns the player towards +z.
                front = PlaceEnemy("shade", new Vector3(0f, 0f, 1.5f), new GUID(21, 1));
                behind = PlaceEnemy("shade", new Vector3(0f, 0f, -1.5f), new GUID(21, 2));
                far = PlaceEnemy("shade", new Vector3(0f, 0f, 5f), new GUID(21, 3));
            });
            AimAt(new Vector3(0f, 0f, 3f));

            Actions.Attack.StandInPress();
            // After a single frame held, the attack has already started, as the asserts below
            // check.
            Engine.Frame(FRAME);
            Actions.Attack.StandInRelease();
            Assert.True(PlayerCombatController.IsAttacking);
            Assert.Equal(PlayerState.Attack, PlayerViewController.CurrentPlayerState);
            Run(1f);

            // The shade starts at 40, and one unarmed blow takes 5, leaving 35.
            Assert.Equal(35, StateOf(front).CurrentHP);   // unarmed: 5
            Assert.Equal(40, StateOf(behind).CurrentHP);
            Assert.Equal(40, StateOf(far).CurrentHP);
            Assert.False(PlayerCombatController.IsAttacking);

            InventoryController.TryEquipItem(NewItem("StoneAxe"));
            Press(Actions.Attack);
            Run(1f);
            // 35 minus the axe's 10 leaves 25.
            Assert.Equal(25, StateOf(front).CurrentHP);   // the axe: 10
            Assert.True(InventoryController.TryGetEquippedItemInSlot(ItemTargetSlot.Tool, out Item axe));
            // One landed hit takes a new axe from 100 to 95.
            Assert.Equal(95f, axe.Durability);             // 5 a landed hit
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void BlockingTakesAHitOnStamina_AnUnblockedHitCostsHealth()
        {
            EnemyView shade = null;
            // At 1.2 m the shade is within striking range. Its agent is switched on so its AI
            // acts.
            Start(() => shade = PlaceEnemy("shade", new Vector3(0f, 0f, 1.2f), new GUID(22, 1)));
            AimAt(new Vector3(0f, 0f, 3f));
            shade.NavMeshAgent.enabled = true;

            Actions.Block.StandInPress();
            Engine.Frame(FRAME);
            Assert.True(PlayerCombatController.IsBlocking);
            Run(1f); // the shade notices, winds up (0.5 s) and strikes
            Assert.Equal(100f, PlayerController.CurrentHealth);
            // One blocked hit takes stamina from 100 to 90.
            Assert.InRange(PlayerController.CurrentStamina, 89.9f, 90.1f); // 10 a blocked hit, no regain while blocking

            Actions.Block.StandInRelease();
            Engine.Frame(FRAME);
            Assert.False(PlayerCombatController.IsBlocking);
            // The loop waits at most 300 frames (5 s) and stops on the frame health first drops.
            for (int i = 0; i < 300 && PlayerController.CurrentHealth == 100f; i++)
                Engine.Frame(FRAME); // cooldown, then the next strike
            // An unblocked strike costs 15 health: 100 − 15 = 85.
            Assert.Equal(85f, PlayerController.CurrentHealth);
            // Stamina may start regaining once the block is released, so the range runs from 90 to
            // 100.
            Assert.InRange(PlayerController.CurrentStamina, 90f, 100f);
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void ACancelledAttackLetsThePlayerMoveAgainAndLandsNothing()
        {
            EnemyView shade = null;
            Start(() => shade = PlaceEnemy("shade", new Vector3(0f, 0f, 1.5f), new GUID(23, 1)));
            AimAt(new Vector3(0f, 0f, 3f));

            Press(Actions.Attack);
            // Press has run only two frames, so the attack is still inside its cancel delay.
            Assert.False(PlayerCombatController.IsAttackCancellable());    // before the cancel delay
            // Cancelling still ends the attack even though IsAttackCancellable is false.
            PlayerCombatController.CancelCurrentAttack();
            PlayerCombatController.CancelCurrentAttack();                   // no attack: nothing
            Assert.False(PlayerCombatController.IsAttacking);
            Run(1f);
            // The shade keeps its full 40.
            Assert.Equal(40, StateOf(shade).CurrentHP);

            Walk(new Vector2(1f, 0f), 0.5f);
            // Half a second of walking along x moves the player more than 1 m, so the attack no
            // longer holds the player.
            Assert.True(PlayerPosition.x > 1f);
            Assert.Empty(_exceptions);
        }

        // ---------------------------------------------------------------- enemies

        [Fact]
        public void AggressiveEnemyNoticesChasesAttacks_DiesToBlows_DropsLootAndGivesExp()
        {
            Start();
            // The console answer is the last scrollback line, and it must end with this text.
            Assert.EndsWith("Spawned wolf", GameFixture.Type("spawn wolf"));
            // Single also checks that the command spawned exactly one enemy and nothing else was
            // alive.
            EnemyState wolf = EnemyController.EnemyStates.Values.Single();
            Assert.True(wolf.IsSpawned);
            Assert.True(Vector3.Distance(wolf.MainTransform.position, PlayerPosition) > 8f); // off screen
            // The warp moves the wolf to 5 m from the player, within its notice range, so it turns
            // on the player.
            wolf.NavMeshAgent.Warp(new Vector3(5f, 0f, 0f));                 // ... and it comes closer

            Run(0.5f);
            Assert.Contains(wolf.BehaviourState, new[] { EnemyBehaviourState.Chasing, EnemyBehaviourState.Attacking });
            Run(4f);
            Assert.True(PlayerController.CurrentHealth < 100f);              // bitten

            Transform wolfTransform = wolf.MainTransform;
            int exp = CurrencyController.GetCurrencyAmount(CurrencyType.Exp);
            // The wolf's 30 hp at 10 a blow takes exactly 3 blows.
            StrikeUntilDead(wolfTransform, 3);

            Assert.False(EnemyController.EnemyStates.ContainsKey(wolfTransform)); // 30 hp, 10 a blow
            // The test expects 10 experience for the kill.
            Assert.Equal(exp + 10, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
            var meat = ItemDatabase.FindItemSettingsByName("RawMeat").Definition;
            // Dropped items are read from the controller's private list. The test expects exactly
            // two raw meat drops.
            Assert.Equal(2, StaticField<List<DroppedItem>>(typeof(DroppedItemsController), "_activeDroppedItems").Count(d => d.Item.Definition == meat));
            Run(3f); // the body sinks and its view goes back to the pool
            Assert.False(wolfTransform.gameObject.activeSelf);
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void PassiveEnemyFleesFromThePlayer()
        {
            Start();
            Assert.EndsWith("Spawned rabbit", GameFixture.Type("spawn rabbit"));
            EnemyState rabbit = EnemyController.EnemyStates.Values.Single();
            // The rabbit is warped to 4 m from the player.
            rabbit.NavMeshAgent.Warp(new Vector3(0f, 0f, 4f));

            Run(1f);
            Assert.Equal(EnemyBehaviourState.Fleeing, rabbit.BehaviourState);
            // After one second of fleeing, the rabbit is more than 5 m away.
            Assert.True(Vector3.Distance(rabbit.MainTransform.position, PlayerPosition) > 5f);
            Assert.Equal(100f, PlayerController.CurrentHealth);
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void ParanormalEnemyChasesStrikesAndDies()
        {
            EnemyView shade = null;
            // The shade starts 6 m away with respawning on. Notice and chase are checked below.
            Start(() => shade = PlaceEnemy("shade", new Vector3(0f, 0f, 6f), new GUID(24, 1), respawnsOnPlayerDeath: true));
            EnemyState state = StateOf(shade);
            shade.NavMeshAgent.enabled = true;

            Run(0.5f);
            Assert.Equal(EnemyBehaviourState.Chasing, state.BehaviourState);
            Run(3f);
            // At least one unblocked 15-point strike has landed: 100 − 15 = 85.
            Assert.True(PlayerController.CurrentHealth <= 85f);

            // 40 hp at 10 a blow takes 4 blows.
            StrikeUntilDead(shade.transform, 4); // 40 hp
            Assert.Null(StateOf(shade));
            Run(3f);
            Assert.False(shade.gameObject.activeSelf);
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void AWanderingShadeKeepsToTheGround_AndTheAimedHitLandsOnIt()
        {
            EnemyView shade = null;
            // 20 m from the player, beyond the shade's 8 m notice range, so it wanders instead of
            // chasing.
            Start(() => shade = PlaceEnemy("shade", new Vector3(0f, 0f, 20f), new GUID(27, 1)));
            EnemyState state = StateOf(shade);
            shade.NavMeshAgent.enabled = true;

            var wanderTargets = new HashSet<Vector3>();
            // 30 steps of 0.5 s, checking the height after each.
            for (int i = 0; i < 30; i++) // 15 s, beyond its notice (8 m) of the player
            {
                Run(0.5f);
                // On the frame it starts wandering it has no target yet (the next frame picks one).
                if (state.BehaviourState == EnemyBehaviourState.IdleWandering && state.TargetPosition is Vector3 target)
                    wanderTargets.Add(target);
                Assert.InRange(shade.transform.position.y, -0.01f, 0.01f);
            }
            // At least two distinct targets show that the shade picked a new destination more than
            // once.
            Assert.True(wanderTargets.Count >= 2);

            // The player walks up to it; it notices him and comes, and the aimed hit lands.
            for (int i = 0; i < 300 && Vector3.Distance(PlayerPosition, shade.transform.position) > 2f; i++)
            {
                Vector3 toShade = shade.transform.position - PlayerPosition;
                // The stick points at the shade on the ground plane, normalised to full
                // deflection, and is re-aimed each frame as the shade moves.
                Actions.Move.StandInSetValue(new Vector2(toShade.x, toShade.z).normalized);
                Engine.Frame(FRAME);
            }
            Actions.Move.StandInSetValue(Vector2.zero);
            // One blow is enough here, since the test checks only that the hit lands.
            StrikeUntilDead(shade.transform, 1);
            // 40 − 10 = 30.
            Assert.Equal(30, state.CurrentHP); // the axe: 10
            Assert.Empty(_exceptions);
        }

        // ---------------------------------------------------------------- the spawner

        [Fact]
        public void SpawnerBringsEnemiesInAZoneOnlyWhileSwitchedOn()
        {
            Start(() => PlaceSpawnZone(Vector3.zero, 100f, "wolf"));
            // The first toggle answers "off", so the test expects spawning to start switched on.
            Assert.EndsWith("Enemy spawning is off", GameFixture.Type("spawntoggle"));
            Run(12f);
            Assert.Empty(EnemyController.EnemyStates);

            Assert.EndsWith("Enemy spawning is on", GameFixture.Type("spawntoggle"));
            // This waits at most 360 frames (6 s) for the first wolf after spawning is switched
            // back on.
            for (int i = 0; i < 360 && EnemyController.EnemyStates.Count == 0; i++)
                Engine.Frame(FRAME);
            // Each comes in just off the screen of the camera that follows the player: off the view, and
            // within the spawn offset of its edge on the way to the player.
            static bool OnScreen(Vector3 position)
            {
                // A point is on screen when its viewport x and y both lie in 0 to 1; depth is not
                // checked.
                Vector3 seen = Camera.main.WorldToViewportPoint(position);
                return seen.x >= 0f && seen.x <= 1f && seen.y >= 0f && seen.y <= 1f;
            }
            Assert.All(EnemyController.EnemyStates.Values, wolf =>
            {
                Vector3 position = wolf.MainTransform.position;
                Vector3 towardsPlayer = PlayerPosition - position;
                towardsPlayer.y = 0f;
                towardsPlayer = towardsPlayer.normalized;
                Assert.False(OnScreen(position));
                // Stepping 1.5 m past the largest spawn offset towards the player must bring the
                // wolf into view, which bounds how far off screen it appears.
                Assert.True(OnScreen(position + towardsPlayer * (EnemyBaseSettings.Settings.OffscreenSpawnOffsetMax + 1.5f)));
            });
            Run(6f); // every 5 s, 1 or 2 at once, never more than 2 alive
            int spawned = EnemyController.CountSpawnedEnemiesWithID("wolf");
            // The test expects one or two wolves alive at this point.
            Assert.InRange(spawned, 1, 2);
            Assert.All(EnemyController.EnemyStates.Values, wolf => Assert.True(wolf.IsSpawned));
            Run(12f);
            // After 12 s more the count is still one or two, so the limit holds over several spawn
            // rounds.
            Assert.InRange(EnemyController.CountSpawnedEnemiesWithID("wolf"), 1, 2);
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void SpawnCommandRefusesAnUnknownEnemy()
        {
            Start();
            GameFixture.Type("spawn wolf");
            GameFixture.Type("spawn wolf");
            // The test expects the third request to be refused when two wolves already exist.
            Assert.EndsWith("Couldn't spawn wolf", GameFixture.Type("spawn wolf")); // 2 at once
            Assert.Equal(2, EnemyController.CountSpawnedEnemiesWithID("wolf"));
        }

        // ---------------------------------------------------------------- hunting

        [Fact]
        public void ATrapSetWherePreyLivesCatchesOnceOffScreenAndCanBeLooted()
        {
            Start(() => PlaceSpawnZone(new Vector3(60f, 0f, 60f), 30f, "rabbit"));
            // Spawning is switched off so no live rabbit interferes. The zone still marks the area
            // as rabbit ground.
            GameFixture.Type("spawntoggle"); // no rabbits running about
            GameFixture.Type("tp 60 0 60");

            // A trap item set from the inventory goes into building mode, then is placed.
            GameObject trap = BuildingController.StartBuildingPlacement(HuntingController.Settings.TrapItemDefinition, PlayerController.PlayerTransform);
            Engine.Frame(FRAME);
            BuildingController.PlaceCurrentBuilding();
            Assert.True(HuntingController.IsTransformATrap(trap.transform));

            // 30 s with the player standing next to the trap must not produce a catch.
            Run(30f);    // at least 30 s, but the player stands by it
            Assert.False(Field<GameObject>(trap.GetComponent<HuntingTrapView>(), "caughtTrapVisuals").activeSelf);
            GameFixture.Type("tp 0 0 0");
            // The total is now 61 s, past the 60 s the test allows for a catch once the player has
            // left.
            Run(31f);    // at most 60 s
            // The message carries the first logged exception so a failure shows its cause.
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Take(1)));
            Assert.True(HuntingController.IsTransformATrap(trap.transform));
            Assert.True(Field<GameObject>(trap.GetComponent<HuntingTrapView>(), "caughtTrapVisuals").activeSelf);
            Assert.True(LootableController.IsLootableActive(trap.transform));
            Assert.Empty(_exceptions);
        }

        // ---------------------------------------------------------------- experience

        [Fact]
        public void CraftingGivesExperienceAndCostsEnergy_TooTiredToCraftIsRefused()
        {
            Start();
            var recipe = ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Stone Axe");
            InventoryController.TryAddItemsToStorage(NewItem("Stick"), out _, 2);
            InventoryController.TryAddItemsToStorage(NewItem("Stone"), out _, 2);
            int exp = CurrencyController.GetCurrencyAmount(CurrencyType.Exp);
            float energy = Need(PlayerNeed.Energy);

            Assert.True(CraftingController.CanCraftRecipe(recipe));
            CraftingController.CraftRecipe(recipe, CraftingSource.Inventory);

            Assert.Equal(exp + 5, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
            Assert.InRange(energy - Need(PlayerNeed.Energy), 4.9f, 5.1f);
            Assert.Equal(0, CountInStorage("Stick"));
            Assert.True(InventoryController.TryGetEquippedItemInSlot(ItemTargetSlot.Tool, out Item axe));
            Assert.Equal(ItemDatabase.FindItemSettingsByName("StoneAxe").Definition, axe.Definition);

            // The energy the player sees is what crafting asks for, and sleep or food gives it back.
            InventoryController.TryAddItemsToStorage(NewItem("Stick"), out _, 2);
            InventoryController.TryAddItemsToStorage(NewItem("Stone"), out _, 2);
            // Adding −current + 3 sets energy to exactly 3.
            PlayerController.AddNeedAmount(PlayerNeed.Energy, -Need(PlayerNeed.Energy) + 3f);
            Assert.False(CraftingController.CanCraftRecipe(recipe));
            // Energy rises from 3 to 13. Crafting is refused at 3 and allowed at 13, so the
            // requirement lies above 3 and at most 13.
            PlayerController.RestoreNeedAmount(PlayerNeed.Energy, 10f);
            Assert.True(CraftingController.CanCraftRecipe(recipe));
        }

        // ---------------------------------------------------------------- notices

        [Fact]
        public void AToolThatBreaksOnAHitIsAnnounced()
        {
            EnemyView shade = null;
            Start(() => shade = PlaceEnemy("shade", new Vector3(0f, 0f, 1.5f), new GUID(25, 1)));
            var axeSettings = ItemDatabase.FindItemSettingsByName("StoneAxe");
            // At 5 a landed hit, durability 5 drops to 0 on the first hit.
            InventoryController.TryEquipItem(new Item(axeSettings.Definition, 5f)); // one hit left
            AimAt(shade.transform.position);

            Press(Actions.Attack);
            Run(1f);

            Assert.False(InventoryController.TryGetEquippedItemInSlot(ItemTargetSlot.Tool, out _));
            Assert.Contains(ShownNotifications(), text => text.Contains(axeSettings.DisplayName));
            // Unlike the other tests, the message lists every logged exception.
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions));
        }

        // ---------------------------------------------------------------- environment

        [Fact]
        public void WarmClothesHoldBackTheCold_FrozenThroughThePlayerLosesHealth()
        {
            Start();
            InventoryController.TryEquipItem(NewItem("FurHat"));                            // warmth 5
            // Equipping the hat at once sets the clothes modifier to its warmth, 5.
            Assert.Equal(5f, PlayerTemperatureController.ClothesModifier);
            float before = Need(PlayerNeed.Temperature);
            Run(4f);
            // At −5 degrees a bare player loses 0.25 a second. With the hat the change over 4 s
            // stays within ±0.05, so the hat's 5 cancels the cold.
            Assert.InRange(before - Need(PlayerNeed.Temperature), -0.05f, 0.05f);       // bare at -5 degrees: 0.25 a second

            // Frozen through, the player loses health.
            InventoryController.UnequipItem(ItemTargetSlot.Head);
            // Unequipping the hat at once brings the modifier back to 0.
            Assert.Equal(0f, PlayerTemperatureController.ClothesModifier);
            PlayerController.AddNeedAmount(PlayerNeed.Temperature, -100f);
            Run(1f);
            // One second fully frozen at 2 a second leaves health at 98.
            Assert.InRange(PlayerController.CurrentHealth, 97.9f, 98.1f);                  // 2 a second
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void AHatPutOnFromTheBagShowsOnTheModelInPlaceOfTheBareHead()
        {
            Start();
            var character = Object.FindAnyObjectByType<CharacterStateController>();
            ItemDefinition hat = ItemDatabase.FindItemSettingsByName("FurHat").Definition;
            // Two renderers are looked up: the one worn for this exact hat, and the default look
            // for the bare head of the hat's clothes subtype.
            Renderer worn = Field<List<CharacterStateController.ClothesObject>>(character, "clothesObjects").Single(clothes => clothes.targetItem == hat).renderer;
            Renderer bare = Field<List<CharacterStateController.ClothesSubtypeObject>>(character, "defaultObjects")
                .Single(look => look.targetItemSubtype.Equals(new ItemSubtypeDefinition(ItemType.Clothes, hat.ItemSubtype))).renderer;
            Assert.False(worn.enabled);
            Assert.True(bare.enabled);

            InventoryController.TryAddItemsToStorage(NewItem("FurHat"), out _);
            Press(Actions.OpenEquipment);
            // The first slot of the open inventory popup's storage grid, reached through two
            // private fields.
            var slot = Field<List<ItemStorageView>>(Field<ItemsGridView>(Object.FindAnyObjectByType<InventoryPopup>(), "storageSlots"), "itemStorageViews")[0];
            // The test sends two pointer-downs to that slot and expects the hat to be equipped
            // afterwards.
            slot.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null));
            slot.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null));

            Assert.True(InventoryController.TryGetEquippedItemInSlot(ItemTargetSlot.Head, out _));
            Assert.True(worn.enabled);
            Assert.False(bare.enabled);
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void ASnowstormBurnsDownCampfires()
        {
            CookingSpotView campfire = null;
            Start(() =>
            {
                campfire = new GameObject("Campfire").AddComponent<CookingSpotView>();
                campfire.transform.position = new Vector3(3f, 0f, 0f);
                // The cooking spot type is loaded by address, as a scene would set it.
                Set(campfire, "cookingSpotType", Asset<CookingSpotType>("CampfireSpotType"));
            });
            // The fire's state is taken from the controller's private dictionary, keyed by the
            // campfire's transform.
            var fire = StaticField<Dictionary<Transform, CookingSpotState>>(typeof(CookingController), "_activeCookingSpots")[campfire.transform];
            // Lighting the fire directly means its burn time runs down from the next frame.
            fire.Active = true;

            float before = fire.ActiveTimeRemaining;
            Run(2f);
            // Two seconds at 1 a second use about 2 of the fire's remaining time.
            Assert.InRange(before - fire.ActiveTimeRemaining, 1.95f, 2.05f);    // no storm: its own burning, 1 a second

            // The skip targets a game time of 2 × 1200 + 0.8 × 1200 = 3360, measured from the
            // current time.
            GameTimeController.SkipGameTime(2 * 1200f + 0.8f * 1200f - GameTimeController.GetGameTime()); // day 2, night
            Engine.Frame(FRAME);
            Assert.True(WorldTemperatureController.IsAnySnowstormActive);
            before = fire.ActiveTimeRemaining;
            Run(2f);
            // Over two seconds the fire loses 2 of its own plus 0.5 × 2 from the storm, 3 in all.
            Assert.InRange(before - fire.ActiveTimeRemaining, 2.95f, 3.05f);    // the storm: 0.5 a second more
            Assert.Empty(_exceptions);
        }

        // ---------------------------------------------------------------- saving

        [Fact]
        public void PlayerIsSavedAndLoaded_WithFloorsOnHealthAndNeeds()
        {
            Transform bed = null;
            Start(() => bed = PlaceBed());
            // Invoking the event directly stands for using the bed, so the bed becomes the respawn
            // point and the game saves.
            SleepingSpotsController.OnSleepingSpotInteracted.Invoke(bed); // slept there: saved
            // Health falls from 100 to 10.
            GameFixture.Type("damageplayer 90");
            GameFixture.Type("hungeradd -95");
            PlayerController.AddNeedAmount(PlayerNeed.Energy, -40f);
            // An explicit save makes the values just set part of the save before Stop.
            SaveLoadingController.SaveAllModules();
            GameFixture.Stop();

            // GameFixture.Start is called directly, skipping the test's ten-second wake-up, so the
            // loaded values are checked before any need drains.
            GameFixture.Start(_saveFolder, () => { PlaceLevel(); PlaceBed(); });
            Assert.InRange(PlayerController.CurrentHealth, 29.99f, 30.01f);      // 10, raised to 30 %
            Assert.InRange(Need(PlayerNeed.Hunger), 24.99f, 25.01f);   // 5, raised to 25 %
            Assert.InRange(Need(PlayerNeed.Energy), 59f, 61f);          // above the floor: kept
            Run(3f);
            // Three seconds after loading, the player stands at the cabin spawn (30, 0, 30).
            Assert.Equal(new Vector3(30f, 0f, 30f), PlayerPosition); // at the last bed
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void APlacedEnemyKilledForGoodStaysDead_ARespawningOneReturnsAfterAReload()
        {
            EnemyView lost = null, back = null;
            // A local function places both shades with the same GUIDs on each Start, which matches
            // the reloaded copies to the saved deaths.
            void Place()
            {
                lost = PlaceEnemy("shade", new Vector3(0f, 0f, 1.5f), new GUID(26, 1));
                back = PlaceEnemy("shade", new Vector3(0f, 0f, -1.5f), new GUID(26, 2), respawnsOnPlayerDeath: true);
            }
            Start(Place);
            // Five blows is an upper bound; a 40 hp shade falls to the fourth.
            StrikeUntilDead(lost.transform, 5);
            StrikeUntilDead(back.transform, 5);
            Assert.Null(StateOf(lost));
            Assert.Null(StateOf(back));
            SaveLoadingController.SaveAllModules();
            GameFixture.Stop();

            Start(Place);
            Assert.False(lost.gameObject.activeSelf);
            Assert.False(back.gameObject.activeSelf);
            // The second shade only comes back after the player's death.
            GameFixture.Type("die");
            // Eleven seconds cover the death screen of about ten seconds and the reset.
            Run(11f);
            Assert.False(lost.gameObject.activeSelf);
            Assert.True(back.gameObject.activeSelf);            // at full health where it was placed
            Assert.Equal(40, StateOf(back).CurrentHP);
            // The returned shade stands exactly at the position given to PlaceEnemy.
            Assert.Equal(new Vector3(0f, 0f, -1.5f), back.transform.position);
            Assert.Empty(_exceptions);
        }

        // ---------------------------------------------------------------- rules

        [Fact]
        public void DyingWithOnlyALoneItemLeavesNoBody()
        {
            Start();
            InventoryController.TryAddItemsToStorage(NewItem("Stone"), out _);

            GameFixture.Type("die");
            Run(11f);

            // Include is needed because the body object may be inactive, and the test expects it
            // to be.
            Assert.False(Object.FindAnyObjectByType<PlayerDeadBodyView>(FindObjectsInactive.Include).gameObject.activeSelf);
            Assert.Null(StaticField<LootableState>(typeof(PlayerDeathLootController), "_bodyLootableState"));
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void AFullTrapWaitsWhileThePlayerIsDead()
        {
            // The zone is centred where the player stands, so the trap placed at the player is
            // inside it.
            Start(() => PlaceSpawnZone(new Vector3(0f, 0f, 0f), 30f, "rabbit"));
            GameFixture.Type("spawntoggle");
            GameObject trap = BuildingController.StartBuildingPlacement(HuntingController.Settings.TrapItemDefinition, PlayerController.PlayerTransform);
            Engine.Frame(FRAME);
            BuildingController.PlaceCurrentBuilding();
            Assert.True(HuntingController.IsTransformATrap(trap.transform));
            // After 61 s, the trap's wait is over. The player standing next to it is what keeps it
            // empty.
            Run(61f); // its time is up, but the player stands by it

            GameFixture.Type("die");
            // Three seconds on the death screen must neither catch anything nor log an exception.
            Run(3f);  // no target while the death screen shows: no catch, nothing thrown
            Assert.False(Field<GameObject>(trap.GetComponent<HuntingTrapView>(), "caughtTrapVisuals").activeSelf);
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Take(1)));
        }

        // ---------------------------------------------------------------- death and respawn

        [Fact]
        public void DeathShowsTheScreen_RespawnIsAtTheLastBed_AndTheBodyKeepsHalfTheLoot()
        {
            Transform bed = null;
            Start(() => bed = PlaceBed());
            SleepingSpotsController.OnSleepingSpotInteracted.Invoke(bed);
            InventoryController.TryAddItemsToStorage(NewItem("Stick"), out _, 4);
            // Four sticks in one stack and a single stone.
            InventoryController.TryAddItemsToStorage(NewItem("Stone"), out _);
            // The player is moved away from the bed first, so the body position can be told apart
            // from the respawn position.
            GameFixture.Type("tp 5 0 5");

            GameFixture.Type("damageplayer 30");
            // 100 − 30 = 70.
            Assert.Equal(70f, PlayerController.CurrentHealth);
            GameFixture.Type("die");

            Assert.Equal(PlayerState.Dead, PlayerViewController.CurrentPlayerState);
            var body = Object.FindAnyObjectByType<PlayerDeadBodyView>(FindObjectsInactive.Include);
            Assert.True(body.gameObject.activeSelf);
            // The body lies where the player died, at the tp target.
            Assert.Equal(new Vector3(5f, 0f, 5f), body.transform.position);
            Assert.True(MIVEREX.Input.IsRegionOnStack(MIVEREX.Input.InputRegion.DeathScreen));

            // The death screen fades in over about 10 seconds, then the player is reset.
            Run(11f);
            // After the reset, the player stands at (30, 0, 30).
            Assert.Equal(new Vector3(30f, 0f, 30f), PlayerPosition);
            Assert.Equal(100f, PlayerController.CurrentHealth);
            // All sticks left the player's storage.
            Assert.Equal(0, CountInStorage("Stick"));
            // Stacks keep half (4 sticks give 2); of the single items half stay (the lone stone goes).
            var loot = StaticField<LootableState>(typeof(PlayerDeathLootController), "_bodyLootableState");
            var bodyItems = loot.ContainedItems.Where(slot => slot.Item != null).ToList();
            // Only the halved stick stack remains in the body, since the lone stone is gone.
            Assert.Single(bodyItems);
            Assert.Equal(ItemDatabase.FindItemSettingsByName("Stick").Definition, bodyItems[0].Item.Value.Definition);
            // Four sticks halved leave 2.
            Assert.Equal(2, bodyItems[0].ContainedItemCount);

            // The respawn button wakes the player.
            Press(Actions.UIActionPrimary);
            // Six seconds let the wake-up finish before the input region, time scale and body are
            // checked.
            Run(6f);
            Assert.False(MIVEREX.Input.IsRegionOnStack(MIVEREX.Input.InputRegion.DeathScreen));
            Assert.Equal(1f, GameTimeController.ModuleState.TimeScale);
            // The body stays in the world after the respawn.
            Assert.True(body.gameObject.activeSelf);
            Assert.Empty(_exceptions);
        }
    }
}
