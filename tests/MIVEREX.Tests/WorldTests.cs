/*
 * Runs the whole game in-process to test the world modules end to end. World boots the game
 * through GameFixture with objects that a test places, steps engine frames, saves and stops the
 * game, and collects both logged errors and the dropped items lying in the world from engine and
 * controller events. Each WorldTests case boots through World and drives the game with interaction
 * contexts, input presses, fields set by reflection and game time passed in frames. Many cases
 * call Restart and then boot again on the same SaveFolder to check what the save kept. The class's
 * Dispose stops the game, deletes the save folder and fails the case on any logged error or
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ALVETRO;
using ALVETRO.Utility;
using MIVEREX;
using MIVEREX.AreaTriggers;
using MIVEREX.Building;
using MIVEREX.CustomLighting;
using MIVEREX.DayNightCycle;
using MIVEREX.DayNightCycle.Events;
using MIVEREX.DayNightCycle.SleepingSpots;
using MIVEREX.DeliveryPoints;
using MIVEREX.Destroyables;
using MIVEREX.Enemies;
using MIVEREX.Fishing;
using MIVEREX.Forageable;
using MIVEREX.Interactables;
using MIVEREX.Interior;
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.Localization;
using MIVEREX.Lootables;
using MIVEREX.Map;
using MIVEREX.Player;
using MIVEREX.Player.Interaction;
using MIVEREX.PlayerTemperature;
using MIVEREX.Regions;
using MIVEREX.SaveLoading;
using MIVEREX.Temperature;
using MIVEREX.Tests;
using MIVEREX.Time;
using MIVEREX.VisualUtilities;
using MIVEREX.VantagePoint;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.StandIn;
using Xunit;

namespace WorldTests
{
    /// <summary>
    /// The game started by GameFixture with the level's objects placed in its main scene, and the
    /// calls the player's views make on the world modules.
    /// </summary>
    internal static class World
    {
        /// <summary>
        /// One frame's step, shared with GameFixture, so Frames and the frame loops in Boot and
        /// WakeUp advance the engine by the same amount the fixture does.
        /// </summary>
        public const float FRAME = GameFixture.FRAME;

        /// <summary>
        /// Set by every Boot. Passing it back into the next Boot after Restart makes the second run
        /// load the files the first run saved; Dispose deletes the folder and everything in it.
        /// </summary>
        public static string SaveFolder;
        /// <summary>
        /// Tests move the player by writing this transform's position directly between frames, with
        /// no walking involved.
        /// </summary>
        public static Transform Player => PlayerController.PlayerTransform;

        /// <summary>
        /// Reads and writes CurrentAmount of the Energy entry in NeedStates, indexed by the enum's
        /// integer value. Context copies this value when it is built, so a test that needs a tired
        /// player sets Energy first.
        /// </summary>
        public static float Energy
        {
            get => PlayerController.NeedStates[(int)PlayerNeed.Energy].CurrentAmount;
            set => PlayerController.NeedStates[(int)PlayerNeed.Energy].CurrentAmount = value;
        }

        /// <summary>
        /// Errors and exceptions the engine logged since the start: a frame's exceptions end up here.
        /// </summary>
        public static readonly List<string> Errors = new List<string>();

        /// <summary>
        /// The dropped items lying in the world, as their views show them.
        /// </summary>
        public static readonly List<DroppedItem> Lying = new List<DroppedItem>();

        /// <summary>
        /// Together with OnItemPickedUp, this keeps Lying equal to the items that the drop and
        /// pick-up events have reported since the last Boot cleared the list.
        /// </summary>
        private static void OnItemDropped(DroppedItemInfo info) => Lying.Add(info.itemState);

        /// <summary>
        /// List.Remove drops the first matching entry and does nothing if the item was never
        /// recorded.
        /// </summary>
        private static void OnItemPickedUp(DroppedItem item, bool autoPickedUp) => Lying.Remove(item);

        public static List<DroppedItem> LyingNear(Vector3 position, float range = 15f) =>
            Lying.Where(item => Vector3.Distance(item.WorldPosition, position) <= range).ToList();

        /// <summary>
        /// Only Error and Exception entries are kept. Warnings and plain log lines never reach
        /// Errors, so they never fail a test.
        /// </summary>
        private static void OnLogged(LogType type, string message)
        {
            if (type == LogType.Error || type == LogType.Exception) Errors.Add(message);
        }

        /// <summary>
        /// The game's start with the level's objects (and its ground) in the main scene, until the
        /// wake-up cutscene has run out and game time runs.
        /// </summary>
        public static void Boot(Action placeLevelObjects, string saveFolder = null)
        {
            // A null folder starts a fresh game in a new folder. A given folder, such as
            // SaveFolder after Restart, resumes from what was saved there.
            SaveFolder = saveFolder ?? GameFixture.NewSaveFolder();
            // Unsubscribing first keeps a single handler when a test boots twice, so each logged
            // error is recorded once. Removing a handler that is not subscribed does nothing.
            UnityEngine.Debug.Logged -= OnLogged;
            UnityEngine.Debug.Logged += OnLogged;
            GameFixture.Start(SaveFolder, () =>
            {
                // This callback is handed to GameFixture.Start. It empties the list for the new
                // run, attaches the drop and pick-up listeners, then places the ground and finally
                // the test's own objects.
                Lying.Clear();
                DroppedItemsController.onItemDropped.AddListener(OnItemDropped);
                DroppedItemsController.onItemPickedUp.AddListener(OnItemPickedUp);
                PlaceSceneObjects();
                placeLevelObjects?.Invoke();
            });
            // Steps frames while the Cutscene region is on the input stack. The cap of 600 frames
            // of FRAME each ends the wait if the region never leaves, instead of looping forever.
            for (int i = 0; i < 600 && MIVEREX.Input.IsRegionOnStack(MIVEREX.Input.InputRegion.Cutscene); i++)
                Engine.Frame(FRAME);
            // The player outlives the long waits out in the cold without food.
            Assert.Equal("God mode is on", GameFixture.Type("godmode"));
        }

        /// <summary>
        /// The player's wake-up after the cutscene, until the gameplay input region is on top.
        /// </summary>
        public static void WakeUp()
        {
            // Uses the same 600-frame cap as Boot's cutscene wait and returns as soon as the
            // WakeUp region has left the input stack.
            for (int i = 0; i < 600 && MIVEREX.Input.IsRegionOnStack(MIVEREX.Input.InputRegion.WakeUp); i++)
                Engine.Frame(FRAME);
        }

        /// <summary>
        /// Detaches the drop listener and stops the game through GameFixture. Nothing is saved
        /// here.
        /// </summary>
        public static void Shutdown()
        {
            DroppedItemsController.onItemDropped.RemoveListener(OnItemDropped);
            GameFixture.Stop();
        }

        /// <summary>
        /// Saves every module and then stops the game. A following Boot(level, World.SaveFolder)
        /// loads that save, so the second run starts from the state the first run ended in.
        /// </summary>
        public static void Restart()
        {
            SaveLoadingController.SaveAllModules();
            Shutdown();
        }

        /// <summary>
        /// Stops the game, detaches the log handler and removes the save folder recursively. The
        /// null and Directory.Exists checks let it run a second time, for example when a test calls
        /// it midway and the class's Dispose calls it again; the folder is deleted only once.
        /// </summary>
        public static void Dispose()
        {
            Shutdown();
            UnityEngine.Debug.Logged -= OnLogged;
            if (SaveFolder != null && Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
        }

        /// <summary>
        /// Steps the engine count times, each with the same deltaTime. A count of zero or less
        /// steps nothing.
        /// </summary>
        public static void Frames(int count, float deltaTime = FRAME)
        {
            for (int i = 0; i < count; i++)
                Engine.Frame(deltaTime);
        }

        /// <summary>
        /// Game seconds passed in frames of one second each.
        /// </summary>
        public static void PassGameTime(float seconds)
        {
            // Rounds up to whole one-second frames, so at least the requested seconds are stepped.
            // For example, 0.7f * 1200f + 5f gives 845 frames, and 0.5 still gives one frame.
            Frames(Mathf.CeilToInt(seconds), 1f);
        }

        /// <summary>
        /// Sets a private or serialized field by name through GameFixture, giving the component the
        /// value the level's scene would hold.
        /// </summary>
        public static void SetField(object target, string name, object value) => GameFixture.SetField(target, name, value);

        /// <summary>
        /// Reads a private field by name through GameFixture, cast to T. Tests use it to reach the
        /// inner UI objects of views.
        /// </summary>
        public static T GetField<T>(object target, string name) => GameFixture.Field<T>(target, name);

        /// <summary>
        /// Each call makes a new, unparented GameObject at the given world position and returns the
        /// component added to it.
        /// </summary>
        public static T Place<T>(string name, Vector3 position) where T : Component
        {
            var go = new GameObject(name);
            go.transform.position = position;
            return go.AddComponent<T>();
        }

        /// <summary>
        /// A world object with its saved id, as the level gives it one.
        /// </summary>
        public static T PlaceWithId<T>(string name, Vector3 position, long id) where T : GUIDComponent
        {
            T component = Place<T>(name, position);
            // Writes the private id field by reflection with a GUID built from id and 7. Placing
            // an object with the same id on each Boot is what lets a second run match saved state,
            // such as a felled tree or a collected item, back to that object.
            typeof(GUIDComponent).GetField("id", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, new GUID(id, 7));
            return component;
        }

        /// <summary>
        /// Looks up an item by its settings name and returns its definition. Tests compare
        /// definitions for equality.
        /// </summary>
        public static ItemDefinition Def(string name) => ItemDatabase.FindItemSettingsByName(name).Definition;

        /// <summary>
        /// What PlayerInteractionController builds for the player's interaction with a target.
        /// </summary>
        public static InteractionContext Context(Transform target, Item equipped = default)
        {
            // energyAmount is copied from Energy at the moment the context is built, while the
            // storage delegates call straight into InventoryController each time they run.
            return new InteractionContext
            {
                target = target,
                equippedItem = equipped,
                energyAmount = Energy,
                itemCountCheckerFunction = InventoryController.GetItemCountInStorage,
                itemRemovalFunction = InventoryController.TryRemoveItemFromStorage,
                itemAdditionOrDropFunction = (item, count) =>
                {
                    // Storage takes what fits, and each unit left over is dropped separately at
                    // the player as a one-item stack. The delegate returns 0 because no item is
                    // left unhandled. For 5 items with room for 3, leftOver is 2 and two drops are
                    // made.
                    InventoryController.TryAddItemsToStorage(item, out int leftOver, count);
                    for (int i = 0; i < leftOver; i++)
                    {
                        DroppedItemsController.TryDropItem(Player, item, 1, false, DroppedItemSource.Manual);
                    }
                    return 0;
                },
                itemAdditionFunction = (item, count) =>
                {
                    // Unlike the delegate above, this one hands the overflow back to the caller
                    // instead of dropping it.
                    InventoryController.TryAddItemsToStorage(item, out int leftOver, count);
                    return leftOver;
                },
                storageContentsGetterFunction = () => InventoryController.MainStorageSlotStates
            };
        }

        /// <summary>
        /// Counts the item in the inventory storage by its definition, looked up by name.
        /// </summary>
        public static int CountInInventory(string itemName) => InventoryController.GetItemCountInStorage(Def(itemName));

        /// <summary>
        /// The nearest interactable to the player, selected, as the player's scan does each frame.
        /// </summary>
        public static InteractableObject SelectNearest()
        {
            // GetClosestInteractable returns null when nothing is within reach, and many tests
            // assert that null result. The distance output is discarded.
            InteractableObject nearest = InteractablesController.GetClosestInteractable(Player.position, out _);
            InteractablesController.SelectInteractable(nearest);
            return nearest;
        }

        /// <summary>
        /// A press on a key the way the input system reports it: down for one frame, then up.
        /// </summary>
        public static void Press(UnityEngine.InputSystem.InputAction action)
        {
            // Holds the action down for one stepped frame and up for the next, so code reading the
            // action sees the press begin and end on separate frames.
            action.StandInPress();
            Frames(1);
            action.StandInRelease();
            Frames(1);
        }

        /// <summary>
        /// The level's ground.
        /// </summary>
        private static void PlaceSceneObjects()
        {
            // The Ground layer is looked up by name. A default BoxCollider is one unit on each
            // side, so scaled to 400 by 1 by 400 at y -0.5, its top sits at y 0 and it spans -200
            // to 200 on x and z. This is why a dropped item comes to rest at height 0.
            var ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Ground") };
            ground.AddComponent<BoxCollider>();
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.transform.localScale = new Vector3(400f, 1f, 400f);
        }

        /// <summary>
        /// Sets the private type field and returns the same view, so the call can be chained inside
        /// a Boot callback.
        /// </summary>
        public static DestroyableObjectView SetTypeForTest(this DestroyableObjectView view, DestroyableType type)
        {
            SetField(view, "type", type);
            return view;
        }
    }

    /// <summary>
    /// xUnit makes a new instance for every case and runs the cases of one class one after another.
    /// The World state the cases share is static, so each case begins by clearing Errors and ends
    /// in Dispose.
    /// </summary>
    public class WorldTests : IDisposable
    {
        /// <summary>
        /// Errors is static, so clearing it here keeps an earlier case's errors from failing this
        /// one.
        /// </summary>
        public WorldTests() => World.Errors.Clear();

        public void Dispose()
        {
            // The game is stopped before the check, so errors logged while it shuts down are
            // counted too.
            World.Dispose();
            Assert.Empty(World.Errors);
        }

        /// <summary>
        /// The zone's default one-unit BoxCollider, scaled by 4, makes a trigger spanning 8 to 12
        /// on x around (10, 1, 0). Two frames with the player outside it raise nothing. Two frames
        /// after the player is placed at its centre raise the zone's ID exactly once. The plain
        /// collider at x 30 lies outside the zone.
        /// </summary>
        [Fact]
        public void PlayerWalkingIntoANamedZoneRaisesItsEvent()
        {
            World.Boot(() =>
            {
                var zone = World.Place<AreaTriggerView>("LakeshoreArrival", new Vector3(10f, 1f, 0f));
                World.SetField(zone, "ID", new AreaTriggerID("LakeshoreArrival"));
                zone.gameObject.AddComponent<BoxCollider>().isTrigger = true;
                zone.transform.localScale = new Vector3(4f, 4f, 4f);
                World.Place<BoxCollider>("Wolf", new Vector3(30f, 1f, 0f));
            });
            // The listener is added after Boot, so only the frames stepped below can add entries.
            var entered = new List<string>();
            AreaTriggerController.OnAreaTriggered.AddListener(id => entered.Add(id.ID));
            World.Frames(2);
            Assert.Empty(entered);

            World.Player.position = new Vector3(10f, 1f, 0f);
            World.Frames(2);

            Assert.Equal(new[] { "LakeshoreArrival" }, entered);
        }

        /// <summary>
        /// Time passes in one-second frames. After 610 seconds there is one Dusk start and one
        /// timed sound. At 850 seconds in total, Night is added. At 1250 seconds, Day is added,
        /// OnNewDayStarted carries 1, and the time in the day is between 50 and 52. Another 600
        /// seconds, 1850 in total, fires the second sound.
        /// </summary>
        [Fact]
        public void DayNightClockMovesThroughItsPeriodsWithEventsAndTimedSounds()
        {
            World.Boot(null);
            var periods = new List<DayPeriod>();
            var days = new List<int>();
            var sounds = new List<string>();
            DayNightCycleController.OnDayPeriodStarted.AddListener(periods.Add);
            DayNightCycleController.OnNewDayStarted.AddListener(days.Add);
            // Each timed sound is recorded by its trigger's HintText, so the assertions below
            // count firings rather than compare texts.
            DayNightCycleEventsController.OnSfxEventFired.AddListener(trigger => sounds.Add(trigger.HintText));

            Assert.Equal(DayPeriod.Day, DayNightCycleController.GetCurrentDayPeriod());
            World.PassGameTime(610f);
            Assert.Equal(new[] { DayPeriod.Dusk }, periods);
            Assert.Single(sounds);
            World.PassGameTime(240f);
            Assert.Equal(new[] { DayPeriod.Dusk, DayPeriod.Night }, periods);
            World.PassGameTime(400f);

            Assert.Equal(new[] { DayPeriod.Dusk, DayPeriod.Night, DayPeriod.Day }, periods);
            Assert.Equal(new[] { 1 }, days);
            Assert.Equal(1, DayNightCycleController.CurrentDay);
            Assert.InRange(DayNightCycleController.GetTimeInCurrentDay(), 50f, 52f);
            World.PassGameTime(600f);
            Assert.Equal(2, sounds.Count);
        }

        [Fact]
        public void ChoppingATreeDropsItsWoodAndTheStumpIsSavedUntilItGrowsBack()
        {
            World.Boot(() => World.PlaceWithId<DestroyableObjectView>("Pine", new Vector3(0f, 0f, 1.5f), 11).SetTypeForTest(DestroyableType.Tree));
            var axe = new Item(World.Def("StoneAxe"), 100f);
            Transform tree = World.SelectNearest().Transform;
            var destroyed = new List<DestroyableType>();
            DestroyablesController.OnObjectDestroyed.AddListener((t, state) => destroyed.Add(state.Type));

            // With no equipped item, the start fails. With the stone axe, the interaction begins
            // as a PreInteraction, and the third PerformInteraction is the first whose shouldEnd
            // is true.
            Assert.False(InteractablesController.StartInteractionWithObject(World.Context(tree)).succeded);
            InteractionResult start = InteractablesController.StartInteractionWithObject(World.Context(tree, axe));
            Assert.True(start.succeded);
            Assert.Equal(InteractionType.PreInteraction, start.interactionType);
            var hits = Enumerable.Range(0, 3).Select(_ => InteractablesController.PerformInteractionWithObject(World.Context(tree, axe))).ToList();
            Assert.Equal(new[] { false, false, true }, hits.Select(hit => hit.shouldEnd));
            // After forty frames, the tree has raised one destroyed event, its object is inactive,
            // nothing is selectable, and three auto-pickup items lie on the ground, all of them
            // Stick.
            World.Frames(40);

            Assert.Equal(new[] { DestroyableType.Tree }, destroyed);
            Assert.False(tree.gameObject.activeSelf);
            Assert.Null(World.SelectNearest());
            var sticks = new List<DroppedItem>();
            Assert.Equal(3, DroppedItemsController.GetAllAutopickupableItems(sticks));
            Assert.All(sticks, stick => Assert.Equal(World.Def("Stick"), stick.Item.Definition));

            World.Restart();
            // The second run places the same tree with the same id 11, and the loaded state keeps
            // it inactive, so FindAnyObjectByType needs FindObjectsInactive.Include to find it.
            // After 1805 game seconds it has respawned once and is the nearest interactable again.
            World.Boot(() => World.PlaceWithId<DestroyableObjectView>("Pine", new Vector3(0f, 0f, 1.5f), 11).SetTypeForTest(DestroyableType.Tree), World.SaveFolder);
            tree = UnityEngine.Object.FindAnyObjectByType<DestroyableObjectView>(FindObjectsInactive.Include).transform;
            Assert.False(tree.gameObject.activeSelf);
            Assert.Null(World.SelectNearest());
            var respawned = 0;
            DestroyablesController.OnObjectRespawned.AddVoidListener(() => respawned++);
            World.PassGameTime(1805f);
            Assert.Equal(1, respawned);
            Assert.True(tree.gameObject.activeSelf);
            Assert.Same(tree, World.SelectNearest().Transform);
        }

        /// <summary>
        /// Four hits with a tool definition, followed by 5000 game seconds, still leave no
        /// interactable: a Rock_Perm destroyable does not come back within that span.
        /// </summary>
        [Fact]
        public void ARockMarkedPermanentNeverGrowsBack()
        {
            World.Boot(() => World.PlaceWithId<DestroyableObjectView>("Boulder", new Vector3(0f, 0f, 1.5f), 12).SetTypeForTest(DestroyableType.Rock_Perm));
            var pickaxe = new Item(new ItemDefinition(ItemType.Tool, 1, 0), 100f);
            Transform rock = World.SelectNearest().Transform;
            for (int hit = 0; hit < 4; hit++)
            {
                InteractablesController.PerformInteractionWithObject(World.Context(rock, pickaxe));
            }
            World.PassGameTime(5000f);
            Assert.Null(World.SelectNearest());
        }

        [Fact]
        public void ADroppedItemIsPickedUpAndUnpickedDropsAreSaved()
        {
            World.Boot(null);
            var stone = new Item(World.Def("Stone"), 1f);
            // Dropped from the inventory, the stone lands on the ground's top at y 0. The stick
            // dropped next is not the closest item, so the stone is the one picked up, and
            // selecting it raises OnItemSelected once.
            var (dropped, droppedItem) = DroppedItemsController.TryDropItem(World.Player, stone, dropSource: DroppedItemSource.Inventory);
            Assert.True(dropped);
            Assert.Equal(0f, droppedItem.WorldPosition.y, 3);
            DroppedItemsController.TryDropItem(World.Player, new Item(World.Def("Stick"), 1f), 3f);

            DroppedItem closest = DroppedItemsController.GetClosestPickupableItem(World.Player.position, DroppedItemsController.Settings.ItemPickupRange);
            Assert.Same(droppedItem, closest);
            var selected = new List<DroppedItem>();
            DroppedItemsController.OnItemSelected.AddListener(selected.Add);
            DroppedItemsController.SelectItem(closest);
            Item pickedUp = DroppedItemsController.PickUpDroppedItem(closest, false);
            Assert.Equal(World.Def("Stone"), pickedUp.Definition);
            Assert.Single(selected);

            World.Restart();
            // After the save and reload, the picked-up stone is gone and the stick is restored
            // within 10 units of the player, although none lies within 1 unit.
            World.Boot(null, World.SaveFolder);
            DroppedItem restored = DroppedItemsController.GetClosestPickupableItem(World.Player.position, 10f);
            Assert.Equal(World.Def("Stick"), restored.Item.Definition);
            Assert.Null(DroppedItemsController.GetClosestPickupableItem(World.Player.position, 1f));

            // Drops beyond the scene's 128 pooled views get a view too and are picked up as any other.
            var sticks = Enumerable.Range(0, 128).Select(_ => DroppedItemsController.TryDropItem(World.Player, new Item(World.Def("Stick"), 1f)).droppedItem).ToList();
            // With the restored stick already lying there, the 128 new drops make 129 items. The
            // last of them, sticks[^1], is the one past the pooled views, and it is still picked
            // up as a Stick.
            Assert.Equal(World.Def("Stick"), DroppedItemsController.PickUpDroppedItem(sticks[^1], false).Definition);
        }

        [Fact]
        public void APredefinedItemOnceCollectedStaysGone()
        {
            // The same level action runs on both boots, so the item view with id 21 is rebuilt
            // each time. Its saved collected state keeps its item from appearing on the second
            // run, and nothing is found within 5 units.
            Action level = () =>
            {
                var view = World.PlaceWithId<DroppedItemPredefinedView>("Stones", new Vector3(0f, 0f, 3f), 21);
                World.SetField(view, "predefinedItem", new Item(new ItemDefinition(ItemType.Material, 1, 0), 1f));
            };
            World.Boot(level);
            DroppedItem stone = DroppedItemsController.GetClosestPickupableItem(new Vector3(0f, 0f, 3f), 1f);
            Assert.NotNull(stone);
            DroppedItemsController.PickUpDroppedItem(stone, false);

            World.Restart();
            World.Boot(level, World.SaveFolder);
            Assert.Null(DroppedItemsController.GetClosestPickupableItem(new Vector3(0f, 0f, 3f), 5f));
        }

        /// <summary>
        /// The zone sits at (150, 0, 150), far from where the player starts. It has four child
        /// spawn points at x 150, 153, 156 and 159 with ids 40 to 43. ItemToSpawn is set through
        /// its backing field by name.
        /// </summary>
        [Fact]
        public void ASpawnZoneRefillsAPickedUpPointOnceItIsOffScreen()
        {
            World.Boot(() =>
            {
                var zone = World.PlaceWithId<DroppedItemSpawnZone>("Sticks", new Vector3(150f, 0f, 150f), 31);
                World.SetField(zone, "<ItemToSpawn>k__BackingField", new ItemDefinition(ItemType.Material, 0, 0));
                for (int i = 0; i < 4; i++)
                {
                    var point = World.PlaceWithId<DroppedItemSpawnPoint>("Point" + i, new Vector3(150f + i * 3f, 0f, 150f), 40 + i);
                    point.transform.SetParent(zone.transform, true);
                }
            });
            // After two frames, only two of the four points hold an item, although all four lie
            // within LyingNear's 15 units. One pick-up leaves a single item. Passing a fresh
            // random draw of the item's RespawnInterval plus 400 seconds brings the count back to
            // two, not four.
            World.Frames(2);
            var lying = World.LyingNear(new Vector3(155f, 0f, 150f));
            Assert.Equal(2, lying.Count);

            DroppedItemsController.PickUpDroppedItem(lying[0], false);
            Assert.Single(World.LyingNear(new Vector3(155f, 0f, 150f)));
            World.PassGameTime(ItemDatabase.GetItemSettings(new ItemDefinition(ItemType.Material, 0, 0)).RespawnInterval.GetRandomValue() + 400f);
            Assert.Equal(2, World.LyingNear(new Vector3(155f, 0f, 150f)).Count);
        }

        /// <summary>
        /// The axe fails with the need-spear hint. Seven start-and-perform rounds with the spear
        /// each succeed at a durability cost of 2 and add one RawMeat. After that the spot is
        /// empty: a start fails with the empty hint, and a perform fails at no durability cost and
        /// adds nothing. After 125 game seconds a start succeeds again.
        /// </summary>
        [Fact]
        public void FishingAtASpotCatchesUntilItIsEmptyThenItRefills()
        {
            World.Boot(() => World.PlaceWithId<FishingSpotView>("Hole", new Vector3(0f, 0f, 2f), 51));
            var spear = new Item(new ItemDefinition(ItemType.Tool, 3, 0), 50f);
            Transform spot = World.SelectNearest().Transform;
            var caught = new List<ItemDefinition>();
            FishingController.OnItemFished.AddListener((t, state, def) => caught.Add(def));

            Assert.Equal(LocalizationController.GetLocalizedString("HINT_NEED_SPEAR"), InteractablesController.StartInteractionWithObject(World.Context(spot, new Item(World.Def("StoneAxe"), 50f))).interactionFailureMessage);
            for (int i = 0; i < 7; i++)
            {
                Assert.True(InteractablesController.StartInteractionWithObject(World.Context(spot, spear)).succeded);
                InteractionResult catchResult = InteractablesController.PerformInteractionWithObject(World.Context(spot, spear));
                Assert.True(catchResult.succeded);
                Assert.Equal(2f, catchResult.durabilityCost);
            }
            Assert.Equal(7, World.CountInInventory("RawMeat"));
            Assert.Equal(7, caught.Count);

            InteractionResult empty = InteractablesController.StartInteractionWithObject(World.Context(spot, spear));
            Assert.False(empty.succeded);
            Assert.Equal(LocalizationController.GetLocalizedString("HINT_FISHING_SPOT_EMPTY"), empty.interactionFailureMessage);
            InteractionResult late = InteractablesController.PerformInteractionWithObject(World.Context(spot, spear));
            Assert.False(late.succeded);
            Assert.Equal(0f, late.durabilityCost);
            Assert.Equal(7, World.CountInInventory("RawMeat"));

            World.PassGameTime(125f);
            Assert.True(InteractablesController.StartInteractionWithObject(World.Context(spot, spear)).succeded);
        }

        /// <summary>
        /// The name is the type's name followed by the id, such as Stick62, which a later assertion
        /// checks. Overriding the interaction range to 3 lets a player 1.5 units away reach the
        /// forageable. One child GameObject is given as its removable objects.
        /// </summary>
        private static ForageableView PlaceForageable(ForageableType type, Vector3 position, long id)
        {
            var view = World.PlaceWithId<ForageableView>(type.ToString() + id, position, id);
            World.SetField(view, "type", type);
            World.SetField(view, "overrideInteractionRange", true);
            World.SetField(view, "customInteractionRange", 3f);
            var berries = new GameObject("Berries");
            berries.transform.SetParent(view.transform, false);
            World.SetField(view, "removableObjects", new[] { berries });
            return view;
        }

        [Fact]
        public void GatheringAForageableDropsItsItemsAndItRegrowsOffScreenAndIsSaved()
        {
            Action level = () =>
            {
                PlaceForageable(ForageableType.Stick, new Vector3(0f, 0f, 1.5f), 61);
                PlaceForageable(ForageableType.Stick, new Vector3(150f, 0f, 150f), 62);
            };
            // The one-time gather ends on its first perform and leaves two items beside the
            // forageable, which then stops being selectable. The far one at (150, 0, 150) is also
            // gathered, from 1.5 units south, before the player is moved back near the origin.
            World.Boot(level);
            Transform near = World.SelectNearest().Transform;
            InteractionResult start = InteractablesController.StartInteractionWithObject(World.Context(near));
            Assert.Equal(InteractionType.OneTimeInteraction, start.interactionType);
            Assert.True(InteractablesController.PerformInteractionWithObject(World.Context(near)).shouldEnd);
            Assert.Equal(2, World.LyingNear(near.position).Count);
            Assert.Null(World.SelectNearest());

            World.Player.position = new Vector3(150f, 1f, 148.5f);
            Transform far = World.SelectNearest().Transform;
            InteractablesController.PerformInteractionWithObject(World.Context(far));
            World.Player.position = new Vector3(0f, 1f, 0f);

            World.Restart();
            // On the second run, the near forageable is loaded as gathered and stays unselectable
            // through 215 game seconds with the player beside it. The far one is selectable again
            // once the player stands 1.5 units from it.
            World.Boot(level, World.SaveFolder);
            Assert.Null(World.SelectNearest());
            World.PassGameTime(215f);
            Assert.Null(World.SelectNearest());
            World.Player.position = new Vector3(150f, 1f, 148.5f);
            Assert.Equal("Stick62", World.SelectNearest().Transform.name);
        }

        [Fact]
        public void ANightFlowerCanOnlyBePickedAtNight()
        {
            // Nothing is selectable at the start. After 845 one-second frames the flower is
            // selectable and a pick starts. A further 360 seconds, 1205 in total, is the span the
            // following assertions check, and no item is dropped.
            World.Boot(() => PlaceForageable(ForageableType.NocturnalFlower, new Vector3(0f, 0f, 1.5f), 63));
            Assert.Null(World.SelectNearest());
            World.PassGameTime(0.7f * 1200f + 5f);
            Transform flower = World.SelectNearest().Transform;
            Assert.True(InteractablesController.StartInteractionWithObject(World.Context(flower)).succeded);

            // Morning comes before the pick ends: the flower is no interactable any more, and the
            // pick, or a new one, fails.
            World.PassGameTime(360f);
            Assert.Null(World.SelectNearest());
            Assert.False(InteractablesController.PerformInteractionWithObject(World.Context(flower)).succeded);
            Assert.False(InteractablesController.StartInteractionWithObject(World.Context(flower)).succeded);
            Assert.Empty(World.LyingNear(flower.position));
        }

        [Fact]
        public void TheNearestInteractableIsSelectedNamedAndAVantagePointPressEndsTheInteraction()
        {
            // Lookout is 2.5 units east and FarLookout 2.9 units north of the origin, so Lookout
            // is the one selected. It is named with the look-around string and reported once
            // through OnObjectSelected. Its interaction is Instant and ends on the first perform.
            // From (50, 1, 50), neither lookout is in reach.
            World.Boot(() =>
            {
                World.Place<VantagePoint>("Lookout", new Vector3(2.5f, 0f, 0f));
                World.Place<VantagePoint>("FarLookout", new Vector3(0f, 0f, 2.9f));
            });
            var selected = new List<Transform>();
            InteractablesController.OnObjectSelected.AddListener(o => selected.Add(o.Transform));

            InteractableObject nearest = World.SelectNearest();
            Assert.Equal("Lookout", nearest.Transform.name);
            Assert.Equal(LocalizationController.GetLocalizedString("INTERACTION_LOOK_AROUND"), InteractablesController.FindActionName(nearest));
            Assert.Equal(new[] { nearest.Transform }, selected);
            InteractionResult start = InteractablesController.StartInteractionWithObject(World.Context(nearest.Transform));
            Assert.True(start.succeded);
            Assert.Equal(InteractionType.Instant, start.interactionType);
            Assert.True(InteractablesController.PerformInteractionWithObject(World.Context(nearest.Transform)).shouldEnd);

            World.Player.position = new Vector3(50f, 1f, 50f);
            Assert.Null(World.SelectNearest());
        }

        [Fact]
        public void AnInteractableWithinReachInTheDiagonalCellIsFound()
        {
            // Cells are 20 units wide: the player stands in one cell, the lookout in the next one
            // diagonally, within its 3 units of reach.
            World.Boot(() => World.Place<VantagePoint>("Lookout", new Vector3(20.5f, 0f, 20.2f)));
            // The player at (19.5, 0, 17.5) and the lookout at (20.5, 0, 20.2) differ by 1 on x
            // and 2.7 on z, a distance of about 2.88.
            World.Player.position = new Vector3(19.5f, 0f, 17.5f);
            Assert.Equal("Lookout", World.SelectNearest().Transform.name);
        }

        /// <summary>
        /// The loot list is built from the name and count pairs, each as one stack of the named
        /// item at 1f. With no pairs the list is empty. type defaults to an ordinary container and
        /// pool to none.
        /// </summary>
        private static LootableView PlaceCrate(string name, Vector3 position, long id, LootableType type = LootableType.Container, LootableItemsPool pool = null, params (string item, int count)[] loot)
        {
            var crate = World.PlaceWithId<LootableView>(name, position, id);
            World.SetField(crate, "type", type);
            World.SetField(crate, "lootPool", pool);
            World.SetField(crate, "lootList", loot.Select(l => new ItemStateStack(new Item(World.Def(l.item), 1f), l.count)).ToList());
            return crate;
        }

        /// <summary>
        /// Reaches into the named grid's private list of slot views and sends a pointer-down to the
        /// slot at that index, using a PointerEventData built with no event system. No frame is
        /// stepped.
        /// </summary>
        private static void Click(Component popup, string grid, int slot) =>
            World.GetField<List<ItemStorageView>>(World.GetField<ItemsGridView>(popup, grid), "itemStorageViews")[slot].OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null));

        /// <summary>
        /// Two such clicks back to back, with no frame between them, act as the double click these
        /// tests rely on.
        /// </summary>
        private static void DoubleClick(Component popup, string grid, int slot)
        {
            Click(popup, grid, slot);
            Click(popup, grid, slot);
        }

        [Fact]
        public void SearchingAContainerOpensItToTakeOneTakeAllAndDropIntoAndItIsSaved()
        {
            Action level = () => PlaceCrate("Crate", new Vector3(0f, 0f, 1.5f), 71, loot: new[] { ("Stick", 3), ("Stone", 2) });
            World.Boot(level);
            var popup = UnityEngine.Object.FindAnyObjectByType<LootablePopup>(FindObjectsInactive.Include);
            Transform crate = World.SelectNearest().Transform;
            Assert.Equal(LocalizationController.GetLocalizedString("INTERACTION_SEARCH"), InteractablesController.FindActionName(World.SelectNearest()));

            // The first search is a OneTimeInteraction lasting 1.5 seconds, and its perform opens
            // the loot popup and pauses game time.
            InteractionResult search = InteractablesController.StartInteractionWithObject(World.Context(crate));
            Assert.Equal(InteractionType.OneTimeInteraction, search.interactionType);
            Assert.Equal(1.5f, search.interactionDuration);
            InteractablesController.PerformInteractionWithObject(World.Context(crate));
            Assert.True(popup.IsOpen);
            Assert.True(GameTimeController.ModuleState.GamePaused);
            // A clicked slot's item shows on the info panel of its side: 0 for the crate's, 1 for the bag's.
            var panels = World.GetField<List<ItemInfoPanelView>>(popup, "itemInfoPanelViews");
            // Shown returns, for each panel, the displayed item name when the panel's main object
            // is active in the hierarchy, and null otherwise.
            string[] Shown() => panels.Select(panel => World.GetField<GameObject>(panel, "mainGameObject").activeInHierarchy
                ? World.GetField<TMPro.TMP_Text>(panel, "itemNameText").text : null).ToArray();
            // Clicking the crate's slot 1, the Stone stack, shows its name on panel 0 and leaves
            // panel 1 hidden.
            Click(popup, "containerSlots", 1);
            Assert.Equal(new[] { "Stone", null }, Shown());

            // A double click moves a whole stack. The crate's three sticks go to the bag, and
            // double-clicking bag slot 0, where they landed, sends all three back.
            DoubleClick(popup, "containerSlots", 0);
            Assert.Equal(3, World.CountInInventory("Stick"));
            DoubleClick(popup, "storageSlots", 0);
            Assert.Equal(0, World.CountInInventory("Stick"));

            // Holding the tertiary UI action for 90 frames takes everything, so three sticks and
            // two stones end up in the bag.
            MIVEREX.Input.ControlScheme.Default.UIActionTertiary.StandInPress();
            World.Frames(90);
            MIVEREX.Input.ControlScheme.Default.UIActionTertiary.StandInRelease();
            World.Frames(2);
            Assert.Equal(3, World.CountInInventory("Stick"));
            Assert.Equal(2, World.CountInInventory("Stone"));
            // Clicks whichever bag slot holds the sticks; that shows Stick on panel 1 only.
            Click(popup, "storageSlots", InventoryController.MainStorageSlotStates.ToList().FindIndex(slot => slot.Item?.Definition == World.Def("Stick")));
            Assert.Equal(new[] { null, "Stick" }, Shown());

            // A herb added to the bag is double-clicked into the crate before the popup closes,
            // and closing the popup resumes game time. The reload below expects the herb in the
            // crate.
            InventoryController.TryAddItemsToStorage(new Item(World.Def("Herb"), 1f), out _, 1);
            int herbSlot = InventoryController.MainStorageSlotStates.ToList().FindIndex(slot => slot.Item?.Definition == World.Def("Herb"));
            DoubleClick(popup, "storageSlots", herbSlot);
            LootableViewController.ClosePopup();
            Assert.False(GameTimeController.ModuleState.GamePaused);

            World.Restart();
            World.Boot(level, World.SaveFolder);
            // Once searched, the reloaded crate opens as Instant. Its slot 0 now holds the herb,
            // and the three sticks in the bag are untouched.
            crate = World.SelectNearest().Transform;
            Assert.Equal(InteractionType.Instant, InteractablesController.StartInteractionWithObject(World.Context(crate)).interactionType);
            InteractablesController.PerformInteractionWithObject(World.Context(crate));
            popup = UnityEngine.Object.FindAnyObjectByType<LootablePopup>(FindObjectsInactive.Include);
            DoubleClick(popup, "containerSlots", 0);
            Assert.Equal(1, World.CountInInventory("Herb"));
            Assert.Equal(3, World.CountInInventory("Stick"));
        }

        /// <summary>
        /// counts fills weightedCountChances. perItem fills the weighted chances of the pool's
        /// single element, a Material definition with unitsInPool units in the pool.
        /// </summary>
        private static LootableItemsPool Pool((int count, int weight)[] counts, int unitsInPool, params (int count, int weight)[] perItem)
        {
            var pool = ScriptableObject.CreateInstance<LootableItemsPool>();
            pool.weightedCountChances = counts.Select(c => new WeightedChance { Count = c.count, Weight = c.weight }).ToList();
            World.SetField(pool, "itemPool", new List<ItemPoolElement>
            {
                new ItemPoolElement
                {
                    ItemDefinition = new ItemDefinition(ItemType.Material, 0, 0),
                    CountInPool = unitsInPool,
                    WeightedCountChances = perItem.Select(c => new WeightedChance { Count = c.count, Weight = c.weight }).ToList()
                }
            });
            return pool;
        }

        /// <summary>
        /// Boots a level of resettable crates laid out 20 to a row, 3 units apart, starting from z
        /// 50, with ids from 1000. Crate i sits at x = i % 20 * 3 and z = i / 20 * 3 + 50, so crate
        /// 21 is at (3, 0, 53). The method then opens each crate and returns the ContainedItemCount
        /// of each crate's state.
        /// </summary>
        private static List<int> RolledSlots(LootableItemsPool pool, int containers)
        {
            World.Boot(() =>
            {
                for (int i = 0; i < containers; i++)
                {
                    PlaceCrate("Resettable" + i, new Vector3(i % 20 * 3f, 0f, i / 20 * 3f + 50f), 1000 + i, LootableType.ResettableContainer, pool);
                }
            });
            var counts = new List<int>();
            foreach (LootableView crate in UnityEngine.Object.FindObjectsByType<LootableView>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                // Standing one unit on the -z side of a crate makes that crate the nearest, since
                // its neighbours are at least 3 units away.
                World.Player.position = crate.transform.position + Vector3.back;
                Transform nearest = World.SelectNearest().Transform;
                LootableState state = null;
                // The state arrives only through OnInteractionPerformed, so the listener is
                // attached before performing and the event is cleared afterwards. This leaves
                // exactly one listener per crate.
                LootableController.OnInteractionPerformed.AddListener((t, s, items) => state = s);
                InteractablesController.PerformInteractionWithObject(World.Context(nearest));
                counts.Add(state.ContainedItemCount);
                LootableViewController.ClosePopup();
                LootableController.OnInteractionPerformed.Clear();
            }
            return counts;
        }

        /// <summary>
        /// With a weight of 0, the count 5 is never chosen, and the count 1 carries all 100 of the
        /// weight, so each of the 300 crates holds 1.
        /// </summary>
        [Fact]
        public void TheLootRollGivesEachCountWeightRollsOutOf100()
        {
            List<int> counts = RolledSlots(Pool(new[] { (5, 0), (1, 100) }, 10, (1, 100)), 300);
            Assert.All(counts, count => Assert.Equal(1, count));
        }

        [Fact]
        public void TheLootRollStopsWhenThePoolRunsOutAndAddsNoEmptyStacks()
        {
            // A pool of 2 units asked for 3 gives 2, and a per-item count of 0 gives 0 with no
            // stacks added. World.Dispose ends the first game so RolledSlots can boot a fresh one;
            // the class's Dispose then runs it again.
            Assert.All(RolledSlots(Pool(new[] { (3, 100) }, 2, (1, 100)), 3), count => Assert.Equal(2, count));
            World.Dispose();
            Assert.All(RolledSlots(Pool(new[] { (2, 100) }, 4, (0, 100)), 3), count => Assert.Equal(0, count));
        }

        [Fact]
        public void ResettableContainersWithoutIdsEmptiedBeforeASaveLoadAgainRefilled()
        {
            // These crates get no saved id, since Place gives them none. Each crate is opened from
            // 1.5 units away and emptied with a 90-frame take-all hold, two sticks in all. After
            // the reload, the nearest crate holds 1 again.
            LootableItemsPool pool = Pool(new[] { (1, 100) }, 10, (1, 100));
            Action level = () =>
            {
                for (int i = 0; i < 2; i++)
                {
                    var crate = World.Place<LootableView>("Resettable" + i, new Vector3(i * 10f, 0f, 1.5f));
                    World.SetField(crate, "type", LootableType.ResettableContainer);
                    World.SetField(crate, "lootPool", pool);
                }
            };
            World.Boot(level);
            for (int i = 0; i < 2; i++)
            {
                World.Player.position = new Vector3(i * 10f, 1f, 0f);
                InteractablesController.PerformInteractionWithObject(World.Context(World.SelectNearest().Transform));
                MIVEREX.Input.ControlScheme.Default.UIActionTertiary.StandInPress();
                World.Frames(90);
                MIVEREX.Input.ControlScheme.Default.UIActionTertiary.StandInRelease();
                World.Frames(2);
                LootableViewController.ClosePopup();
            }
            Assert.Equal(2, World.CountInInventory("Stick"));

            World.Restart();
            World.Boot(level, World.SaveFolder);
            LootableState state = null;
            LootableController.OnInteractionPerformed.AddListener((t, s, items) => state = s);
            InteractablesController.PerformInteractionWithObject(World.Context(World.SelectNearest().Transform));
            Assert.Equal(1, state.ContainedItemCount);
        }

        /// <summary>
        /// Doors pair up through id and teleportToId. Using a door moves the player to the door's
        /// arrival transform, and isInterior picks wood ground inside and snow outside.
        /// </summary>
        private static InteriorEntrance PlaceDoor(string name, Vector3 position, int id, int leadsTo, bool inside, Vector3 arrival)
        {
            var door = World.Place<InteriorEntrance>(name, position);
            World.SetField(door, "id", id);
            World.SetField(door, "teleportToId", leadsTo);
            World.SetField(door, "isInterior", inside);
            World.SetField(door, "groundType", inside ? InteriorGroundType.Wood : InteriorGroundType.Snow);
            World.SetField(door, "interactionNameToDisplayKey", "INTERACTION_OPEN");
            var arrivalPoint = new GameObject(name + "Arrival");
            arrivalPoint.transform.position = arrival;
            World.SetField(door, "teleportTransform", arrivalPoint.transform);
            return door;
        }

        /// <summary>
        /// The cabin the player wakes up in (InteriorController.Init takes the player to start inside), with its
        /// lamp, its door out to the snow and the door back in.
        /// </summary>
        private static Light PlaceCabin()
        {
            // The interior effect covers a range of 10 around the origin, with its own ambient
            // colour and the lamp, which is disabled when placed. The inside door at (0, 0, 1.5)
            // has id 2 and leads to 1. The outside door at (50, 0, 50) has id 1, leads to 2, and
            // lands the player at (50, 1, 48.5), 1.5 units south of it.
            var cabin = World.Place<InteriorEffect>("Cabin", Vector3.zero);
            World.SetField(cabin, "interiorID", "Cabin");
            World.SetField(cabin, "range", 10f);
            World.SetField(cabin, "overrideAmbientLight", true);
            World.SetField(cabin, "ambientLightColor", new Color(0.3f, 0.2f, 0.1f, 1f));
            Light lamp = World.Place<Light>("CabinLamp", new Vector3(0f, 2f, 0f));
            lamp.enabled = false;
            World.SetField(cabin, "activeLights", new List<Light> { lamp });
            PlaceDoor("CabinDoorInside", new Vector3(0f, 0f, 1.5f), 2, 1, true, new Vector3(0f, 1f, 0f));
            PlaceDoor("CabinDoor", new Vector3(50f, 0f, 50f), 1, 2, false, new Vector3(50f, 1f, 48.5f));
            return lamp;
        }

        /// <summary>
        /// A new game in the cabin, awake and walked through the first talk (by the shore, placed beside the
        /// cabin's door), which lets the player interact.
        /// </summary>
        private static Light BootInCabin()
        {
            // The lamp is assigned inside the Boot callback, so it is available once Boot returns.
            Light lamp = null;
            World.Boot(() => { lamp = PlaceCabin(); StoryGame.PlaceArrival(); });
            World.WakeUp();
            // Walks one way, continues the talk, then walks the same span back the opposite way.
            StoryGame.Walk(new Vector2(0f, -1f), 1.5f);
            StoryGame.Continue();
            StoryGame.Walk(new Vector2(0f, 1f), 1.5f);
            return lamp;
        }

        /// <summary>The player's Interaction press on the nearest interactable, then the way through.</summary>
        private static void OpenNearestDoor()
        {
            // 180 frames are stepped after the press to let the passage through the door complete.
            StoryGame.Press(MIVEREX.Input.ControlScheme.Default.Interaction);
            World.Frames(180);
        }

        [Fact]
        public void GoingOutOfTheCabinAndInAgainTwiceSwitchesTheLightsEachTime()
        {
            Light lamp = BootInCabin();
            var changes = new List<bool>();
            InteriorController.PlayerInteriorStateChanged.AddListener((inside, effect) => changes.Add(inside));
            // Single requires the snowstorm view to hold exactly one particle system.
            ParticleSystem snowfall = World.GetField<ParticleSystem[]>(UnityEngine.Object.FindAnyObjectByType<SnowstormView>(), "particleSystems").Single();
            var lighting = UnityEngine.Object.FindAnyObjectByType<CustomLightingView>();
            Light sun = World.GetField<Light>(lighting, "globalLight"), interiorLight = World.GetField<Light>(lighting, "interiorLight");
            // The lamp was placed disabled, so its being on here comes from booting inside the
            // cabin.
            Assert.True(lamp.enabled);

            // In each round, the player first leaves to the outside arrival point: the lamp goes
            // off, snowfall plays, the sun light is on, and the ambient turns mid grey. The player
            // then returns to (0, 1, 0), where the cabin's ambient colour and the lamp come back.
            // Across both rounds, the interior state changes read false, true, false, true.
            for (int round = 0; round < 2; round++)
            {
                OpenNearestDoor();
                Assert.Equal(new Vector3(50f, 1f, 48.5f), World.Player.position);
                Assert.False(InteriorController.IsInsideInterior);
                Assert.Equal(InteriorGroundType.Snow, InteriorController.CurrentGroundType);
                Assert.False(lamp.enabled);
                Assert.True(snowfall.isPlaying);
                Assert.Equal((true, false), (sun.enabled, interiorLight.enabled));
                Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), lighting.AmbientLightColor);

                OpenNearestDoor();
                Assert.Equal(new Vector3(0f, 1f, 0f), World.Player.position);
                Assert.True(InteriorController.IsInsideInterior);
                Assert.Equal(InteriorGroundType.Wood, InteriorController.CurrentGroundType);
                Assert.Equal(new Vector3(40f, 0f, 25f), InteriorController.GetWorldPositionOfCurrentInterior());
                Assert.True(lamp.enabled);
                Assert.False(snowfall.isPlaying);
                Assert.Equal((false, true), (sun.enabled, interiorLight.enabled));
                Assert.Equal(new Color(0.3f, 0.2f, 0.1f, 1f), lighting.AmbientLightColor);
            }
            Assert.Equal(new[] { false, true, false, true }, changes);
        }

        [Fact]
        public void OutsideAtDuskThePlayersLightTakesItsColourAndIndoorsItGoesOff()
        {
            BootInCabin();
            Light light = World.GetField<Light>(UnityEngine.Object.FindAnyObjectByType<PlayerLightController>(), "characterLight");
            OpenNearestDoor();

            // The player is outdoors now. Time passes until at least 605 game seconds have gone
            // since the start, whatever the boot and the walk already used.
            World.PassGameTime(0.5f * 1200f + 5f - GameTimeController.GetGameTime());
            World.Frames(150); // it fades over 2 s
            // Outdoors, the character light is on with intensity 0.6 and blue at 0.55. Back
            // inside, it is off with zero intensity.
            Assert.True(light.enabled);
            Assert.Equal(0.6f, light.intensity, 3);
            Assert.Equal(0.55f, light.color.b, 3);

            OpenNearestDoor();
            Assert.False(light.enabled);
            Assert.Equal(0f, light.intensity);
        }

        [Fact]
        public void WalkingOnTheSnowLeavesFootprintsAndPlaysFootsteps_OnTheCabinsFloorOnlyFootsteps()
        {
            BootInCabin();
            var move = MIVEREX.Input.ControlScheme.Default.Move;
            // Walk holds the move action to the right for 60 frames, then releases it for one
            // frame so the player stops.
            void Walk()
            {
                move.StandInSetValue(new Vector2(1f, 0f));
                World.Frames(60);
                move.StandInSetValue(Vector2.zero);
                World.Frames(1);
            }
            // Footsteps lists the clip names of every playing AudioSource whose clip name starts
            // with "footsteps".
            List<string> Footsteps() => UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None)
                .Where(source => source.isPlaying).Select(source => source.clip.name).Where(clip => clip.StartsWith("footsteps")).ToList();

            // Inside on the wood floor, walking leaves no footprint decals and plays only wood
            // clips.
            Walk();
            Assert.Empty(UnityEngine.Object.FindObjectsByType<FootprintDecalView>(FindObjectsSortMode.None));
            Assert.NotEmpty(Footsteps());
            Assert.All(Footsteps(), clip => Assert.StartsWith("footstepsWood_", clip));

            // The player is put back at the inside door's arrival point, 1.5 units from the door,
            // so the door is the nearest interactable. Outside, the same walk leaves two decals
            // just above the ground's top at y 0.
            World.Player.position = new Vector3(0f, 1f, 0f);
            OpenNearestDoor();
            Walk();
            var prints = UnityEngine.Object.FindObjectsByType<FootprintDecalView>(FindObjectsSortMode.None);
            Assert.Equal(2, prints.Length);
            Assert.All(prints, print => Assert.Equal(0.01f, print.transform.position.y, 3));
            Assert.Contains(Footsteps(), clip => clip.StartsWith("footsteps_"));
        }

        [Fact]
        public void TheMapShowsItsMarkersAndTheCompassLeadsToAWaypointUntilItIsReached()
        {
            World.Boot(null);
            var popup = UnityEngine.Object.FindAnyObjectByType<MapPopup>(FindObjectsInactive.Include);
            var compass = UnityEngine.Object.FindAnyObjectByType<MapCompassView>(FindObjectsInactive.Include);
            // The Map key shows the legend: a row for the hinted radio tower, not yet discovered, none
            // for the hidden cabin and body.
            World.WakeUp();
            // The first press opens the map and the second closes it. Refresh then rebuilds the
            // indicator list, which holds a single marker before the reveal and two after the
            // point of interest 2001 is revealed.
            World.Press(MIVEREX.Input.ControlScheme.Default.Map);
            MapLegendElementView[] legend = World.GetField<MapLegendElementView[]>(popup, "legendViews").Where(row => row.gameObject.activeInHierarchy).ToArray();
            Assert.Equal(new[] { "Radio Tower" }, legend.Select(row => World.GetField<TMPro.TMP_Text>(row, "text").text));
            Assert.True(World.GetField<GameObject>(legend[0], "notDiscoveredMarker").activeSelf);
            World.Press(MIVEREX.Input.ControlScheme.Default.Map);
            popup.Refresh();
            var markers = World.GetField<List<PointOfInterestIndicator>>(popup, "_poiIndicators");
            Assert.Single(markers);

            PointOfInterestController.UpdatePointOfInterestState(new GUID(2001, 1), poi => poi.visibility = PointOfInterestVisibility.Revealed);
            popup.Refresh();
            Assert.Equal(2, World.GetField<List<PointOfInterestIndicator>>(popup, "_poiIndicators").Count);

            var reached = 0;
            MapViewController.OnWaypointReached.AddVoidListener(() => reached++);
            // A click on the map's pixel (612, 512) of 1024: 50 units east of the map's centre.
            MapViewController.SetWaypointFromMapCoords(new Vector3(612f, 512f, 0f));
            // After one frame the compass shows and nothing has been reached. Standing at (48, 1,
            // 0) counts as reaching the waypoint: the event fires once and the active waypoint is
            // cleared.
            World.Frames(1);
            Assert.True(compass.gameObject.activeSelf);
            Assert.Equal(0, reached);

            World.Player.position = new Vector3(48f, 1f, 0f);
            World.Frames(1);
            Assert.Equal(1, reached);
            Assert.Null(MapViewController.ActiveWaypoint);
        }

        private static void PlaceRegion(string name, long guid, float x0, float z0, float x1, float z1)
        {
            // The region sits at the origin, and its corners are children placed in world space,
            // so each corner lands at the given position whatever the parent's transform.
            var region = World.Place<RegionTriggerObject>(name, Vector3.zero);
            World.SetField(region, "regionID", new GUID(guid, 1));
            // Corners clockwise seen from above.
            foreach (var corner in new[] { new Vector3(x0, 0f, z0), new Vector3(x0, 0f, z1), new Vector3(x1, 0f, z1), new Vector3(x1, 0f, z0) })
            {
                var point = new GameObject(name + "Corner");
                point.transform.SetParent(region.transform, false);
                point.transform.position = corner;
            }
        }

        [Fact]
        public void EnteringARegionDiscoversItAndARevealedPointStaysRevealedAfterLoading()
        {
            // PineForest spans 20 to 60 on both x and z. Lakeshore is its mirror on x, spanning
            // -20 to -60.
            Action level = () =>
            {
                PlaceRegion("PineForest", 1002, 20f, 20f, 60f, 60f);
                // The same corner order mirrored on x: counter-clockwise seen from above.
                PlaceRegion("Lakeshore", 1001, -20f, 20f, -60f, 60f);
            };
            World.Boot(level);
            var discovered = new List<GUID>();
            RegionsController.OnPlayerDiscoveredRegion.AddListener(region => discovered.Add(region.guid));
            // Lakeshore counts as visited from the start, and PineForest does not.
            Assert.True(RegionsController.IsRegionVisited(new GUID(1001, 1)));
            Assert.False(RegionsController.IsRegionVisited(new GUID(1002, 1)));

            // Entering PineForest, leaving it and entering again discovers it only once.
            World.Player.position = new Vector3(40f, 1f, 40f);
            World.Frames(2);
            World.Player.position = new Vector3(0f, 1f, 0f);
            World.Frames(2);
            World.Player.position = new Vector3(40f, 1f, 40f);
            World.Frames(2);
            Assert.Equal(new[] { new GUID(1002, 1) }, discovered);
            Assert.True(RegionsController.IsRegionVisited(new GUID(1002, 1)));
            // A region whose corners run counter-clockwise is entered all the same.
            var entered = new List<GUID>();
            // Walking into Lakeshore raises one enter event for it.
            RegionsController.OnPlayerEnterRegion.AddListener(region => entered.Add(region.guid));
            World.Player.position = new Vector3(-40f, 1f, 40f);
            World.Frames(2);
            Assert.Equal(new[] { new GUID(1001, 1) }, entered);
            PointOfInterestController.UpdatePointOfInterestState(new GUID(2001, 1), poi => poi.visibility = PointOfInterestVisibility.Revealed);

            // After the reload, PineForest is still visited, and the point of interest 2001 is
            // found again at (40, 0, 25).
            World.Restart();
            World.Boot(level, World.SaveFolder);
            Assert.True(RegionsController.IsRegionVisited(new GUID(1002, 1)));
            Assert.True(PointOfInterestController.FindPointOfInterestState(new GUID(2001, 1), out PointOfInterestState cabin));
            Assert.Equal(PointOfInterestVisibility.Visible, cabin.visibility);
            Assert.Equal(new Vector3(40f, 0f, 25f), cabin.worldPosition);
        }

        private static SleepingSpotView PlaceBed(string name, Vector3 position, bool repaired)
        {
            // isInitiallyActive is true for the usable bed and false for the broken one.
            var bed = World.Place<SleepingSpotView>(name, position);
            World.SetField(bed, "isInitiallyActive", repaired);
            return bed;
        }

        [Fact]
        public void ARepairedBedLetsATiredPlayerSleepHoursAway()
        {
            // The repaired bed is 1.5 units ahead of the player. The broken bed at (60, 0, 60)
            // carries a delivery point with the CabinWoodshed ID.
            World.Boot(() =>
            {
                PlaceBed("Bed", new Vector3(0f, 0f, 1.5f), true);
                // The broken bed's repair: a delivery point on it, as the level holds it.
                var repair = PlaceBed("BrokenBed", new Vector3(60f, 0f, 60f), false).gameObject.AddComponent<DeliveryPointView>();
                World.SetField(repair, "deliveryPointIDs", new List<DeliveryPointID> { new DeliveryPointID { ID = "CabinWoodshed" } });
            });
            var rested = new List<Transform>();
            var repaired = new List<Transform>();
            SleepingSpotsController.OnSleepingSpotInteracted.AddListener(rested.Add);
            SleepingSpotsController.OnSleepingSpotRepaired.AddListener((spot, state) => repaired.Add(spot));
            var view = UnityEngine.Object.FindAnyObjectByType<SleepingTimeView>(FindObjectsInactive.Include);
            Transform bed = World.SelectNearest().Transform;

            // With the starting energy, the bed refuses with the not-tired hint and the sleep view
            // stays hidden.
            InteractionResult awake = InteractablesController.PerformInteractionWithObject(World.Context(bed));
            Assert.False(awake.succeded);
            Assert.Equal(LocalizationController.GetLocalizedString("HINT_NOT_TIRED"), awake.interactionFailureMessage);
            Assert.False(view.gameObject.activeSelf);

            // At energy 10, both start and perform succeed, each raising OnSleepingSpotInteracted,
            // and the view opens.
            World.Energy = 10f;
            Assert.True(InteractablesController.StartInteractionWithObject(World.Context(bed)).succeded);
            Assert.True(InteractablesController.PerformInteractionWithObject(World.Context(bed)).succeded);
            Assert.Equal(new[] { bed, bed }, rested);
            Assert.True(view.gameObject.activeSelf);
            // Sleeping with the slider at 8 for 240 frames moves game time 400 to 405 seconds
            // forward and brings energy to 90.
            World.GetField<Slider>(view, "sleepTimeSlider").value = 8f;
            float before = GameTimeController.GetGameTime();
            World.GetField<AlvetroButton>(view, "sleepButton").OnClick.Invoke();
            World.Frames(240);

            Assert.False(view.gameObject.activeSelf);
            Assert.InRange(GameTimeController.GetGameTime() - before, 400f, 405f);
            Assert.Equal(90f, World.Energy, 0);

            // The broken bed is found among inactive objects too. From 1.5 units south, the
            // nearest interactable is its delivery point. Three sticks are delivered and the
            // delivery is completed; after 120 frames the bed has been repaired once and is itself
            // the nearest interactable.
            Transform brokenBed = UnityEngine.Object.FindObjectsByType<SleepingSpotView>(FindObjectsInactive.Include, FindObjectsSortMode.None).Single(spot => spot.name == "BrokenBed").transform;
            World.Player.position = new Vector3(60f, 1f, 58.5f);
            Assert.Equal(InteractableType.DeliveryPoint, World.SelectNearest().Type);
            InventoryController.TryAddItemsToStorage(new Item(World.Def("Stick"), 1f), out _, 3);
            InteractablesController.PerformInteractionWithObject(World.Context(brokenBed));
            DeliveryPointsController.DeliverAvailableItemsToLatestDeliveryPoint();
            DeliveryPointsController.TryCompleteLatestDeliveryPoint();
            World.Frames(120);
            Assert.Equal(new[] { brokenBed }, repaired);
            Assert.Same(brokenBed, World.SelectNearest().Transform);
        }

        [Fact]
        public void TheWorldCoolsAtNightAndASnowstormComesAndGoesWithTheSchedule()
        {
            // The world temperature starts at -5.
            World.Boot(null);
            var snowstorms = new List<int>();
            WorldTemperatureController.OnSnowstormActivated.AddListener(snowstorms.Add);
            WorldTemperatureController.OnSnowstormDeactivated.AddVoidListener(() => snowstorms.Add(0));
            var snowfall = UnityEngine.Object.FindAnyObjectByType<SnowstormView>(FindObjectsInactive.Include);
            Assert.Equal(-5f, WorldTemperatureController.CurrentWorldTemperature);

            // After 1040 game seconds it lies between -23 and -15, with no snowstorm yet.
            World.PassGameTime(0.7f * 1200f + 200f);
            Assert.InRange(WorldTemperatureController.CurrentWorldTemperature, -23f, -15f);
            Assert.Empty(snowstorms);
            // A further 2500 seconds brings snowstorm 1, with an emission of 400, a
            // fire-extinguishing rate of 0.5 and a temperature of -27.
            World.PassGameTime(2 * 1200f + 100f);
            Assert.Equal(new[] { 1 }, snowstorms);
            Assert.True(WorldTemperatureController.IsAnySnowstormActive);
            Assert.Equal(400f, snowfall.ParticleIntensity.emissionRate);
            Assert.Equal(0.5f, WorldTemperatureController.SnowstormFireExtinguishingRate);
            Assert.Equal(-27f, WorldTemperatureController.CurrentWorldTemperature, 1);

            // Deactivating raises the void event, recorded as 0. Within 10 seconds the emission
            // drops to 50 and the extinguishing rate to 0.
            WorldTemperatureController.DeactivateSnowstorm();
            World.PassGameTime(10f);
            Assert.Equal(new[] { 1, 0 }, snowstorms);
            Assert.Equal(0f, WorldTemperatureController.SnowstormFireExtinguishingRate);
            Assert.Equal(50f, snowfall.ParticleIntensity.emissionRate);
        }

        [Fact]
        public void AFireNearThePlayerWarmsTheWorldAroundIt()
        {
            // The zone at (0, 0, 3) has range 5. From the start position, the world reads 10.
            // Moved to (0, 1, 10), about 7.07 from the zone, the reading is -5 with no frame
            // stepped between the move and the read.
            World.Boot(() =>
            {
                var fire = World.Place<TemperatureZone>("Campfire", new Vector3(0f, 0f, 3f));
                fire.Range = 5f;
            });
            Assert.Equal(10f, WorldTemperatureController.CurrentWorldTemperature);
            World.Player.position = new Vector3(0f, 1f, 10f);
            Assert.Equal(-5f, WorldTemperatureController.CurrentWorldTemperature);
        }

        /// <summary>
        /// A building put in the bag and used from it: the bag opened, its slot double-clicked; the preview it starts.
        /// </summary>
        private static GameObject BuildFromTheBag(string item)
        {
            // Adds one of the item, opens the inventory with the OpenEquipment press, finds the
            // item's bag slot and double-clicks it. The building in placement is returned after
            // two frames.
            InventoryController.TryAddItemsToStorage(new Item(World.Def(item), 1f), out _, 1);
            World.Press(MIVEREX.Input.ControlScheme.Default.OpenEquipment);
            var popup = UnityEngine.Object.FindAnyObjectByType<InventoryPopup>();
            int slot = InventoryController.MainStorageSlotStates.ToList().FindIndex(state => state.Item?.Definition == World.Def(item));
            DoubleClick(popup, "storageSlots", slot);
            World.Frames(2);
            return BuildingController.CurrentlyPlacedBuilding;
        }

        [Fact]
        public void ACampfireATentAndATrapArePlacedFromTheBag_RefusedInANoBuildZone()
        {
            // The no-build zone is centred at (0, 0, 40) with range 5, well away from the three
            // placements near the origin.
            World.Boot(() => World.Place<BuildingBlockerEffect>("Camp", new Vector3(0f, 0f, 40f)).range = 5f);
            World.WakeUp();

            var placed = new List<GameObject>();
            foreach (var (item, x) in new[] { ("Campfire", -4f), ("Tent", 0f), ("SnareTrap", 4f) })
            {
                // Each preview appears 2 units ahead at (x, 0, 2). The Interaction press places it
                // and leaves placement mode, and the bag is left without the item.
                World.Player.position = new Vector3(x, 1f, 0f);
                GameObject building = BuildFromTheBag(item);
                Assert.Equal(new Vector3(x, 0f, 2f), building.transform.position);
                World.Press(MIVEREX.Input.ControlScheme.Default.Interaction);
                Assert.False(BuildingController.IsInPlacementMode);
                Assert.Equal(0, World.CountInInventory(item));
                placed.Add(building);
            }
            // The campfire and the tent are now interactables of the world where they were put; the trap waits for prey.
            foreach (GameObject building in placed.Take(2))
            {
                // Standing one unit in front of the campfire and the tent makes each one the
                // nearest interactable. The trap is checked through HuntingController instead.
                World.Player.position = building.transform.position + new Vector3(0f, 1f, -1f);
                Assert.Same(building.transform, World.SelectNearest()?.Transform);
            }
            Assert.True(HuntingController.IsTransformATrap(placed[2].transform));

            // In the camp's no-build zone the campfire is refused; cancelled, it goes back to the bag.
            World.Player.position = new Vector3(0f, 1f, 37f);
            // From z 37, the preview lands at z 39, one unit from the zone's centre. The
            // Interaction press leaves placement mode on. Close then cancels it, hides the preview
            // and returns the campfire to the bag.
            GameObject blocked = BuildFromTheBag("Campfire");
            World.Press(MIVEREX.Input.ControlScheme.Default.Interaction);
            Assert.True(BuildingController.IsInPlacementMode);
            World.Press(MIVEREX.Input.ControlScheme.Default.Close);
            Assert.False(BuildingController.IsInPlacementMode);
            Assert.False(blocked.activeSelf);
            Assert.Equal(1, World.CountInInventory("Campfire"));

            World.Restart();
            // After the reload, two frames are stepped before the saved tent at (0, 0, 2) is found
            // as the nearest interactable.
            World.Boot(null, World.SaveFolder);
            World.Frames(2);
            Assert.Equal(new Vector3(0f, 0f, 2f), World.SelectNearest().Transform.position);
        }

        [Fact]
        public void ReleasingDropDuringATakeAllHoldOnlyCancelsTheHold()
        {
            World.Boot(() => PlaceCrate("Crate", new Vector3(0f, 0f, 1.5f), 72, loot: new[] { ("Stick", 3) }));
            Transform crate = World.SelectNearest().Transform;
            InteractablesController.PerformInteractionWithObject(World.Context(crate));
            var actions = MIVEREX.Input.ControlScheme.Default;

            // The take-all hold is released after only 20 frames, with a Drop press in between,
            // and nothing moves to the bag; the 90-frame hold in other cases takes everything.
            actions.UIActionTertiary.StandInPress();
            World.Frames(20);
            World.Press(actions.Drop);
            actions.UIActionTertiary.StandInRelease();
            World.Frames(2);

            Assert.Equal(0, World.CountInInventory("Stick"));
        }

        [Fact]
        public void TheHudClockShowsTheTimeOfDayAndTheSpanASleepWouldSkip()
        {
            World.Boot(null);
            // At the start the clock text reads 06:00, and 300 game seconds later it reads 12:00.
            var clock = UnityEngine.Object.FindAnyObjectByType<DayNightCycleView>(FindObjectsInactive.Include);
            var text = World.GetField<TMPro.TMP_Text>(clock, "timeText");
            Assert.Equal("06:00", text.text);
            World.PassGameTime(300f);
            Assert.Equal("12:00", text.text);

            var sleepSpan = World.GetField<Image>(clock, "sleepIndicator");
            Assert.False(sleepSpan.gameObject.activeSelf);
            // Showing the sleep indicator with 6 fills it to 0.25, and hiding it deactivates its
            // object.
            DayNightCycleViewController.ShowSleepIndicator(6);
            Assert.True(sleepSpan.gameObject.activeSelf);
            Assert.Equal(0.25f, sleepSpan.fillAmount);
            DayNightCycleViewController.HideSleepIndicator();
            Assert.False(sleepSpan.gameObject.activeSelf);
        }

        [Fact]
        public void AfterDeathTheDayStartsAgainFromItsMorning()
        {
            // After 2100 game seconds, the period is Night.
            World.Boot(null);
            var periods = new List<DayPeriod>();
            var reinitialized = 0;
            DayNightCycleController.OnDayPeriodStarted.AddListener(periods.Add);
            DayNightCycleController.OnReinitialize.AddVoidListener(() => reinitialized++);
            World.PassGameTime(1200f + 900f);
            Assert.Equal(DayPeriod.Night, DayNightCycleController.GetCurrentDayPeriod());

            // Reinitialize(true) raises OnReinitialize once and sets day 1 at time 0. After one
            // frame, Day is the last period reported.
            DayNightCycleController.Reinitialize(true);
            Assert.Equal(1, reinitialized);
            Assert.Equal(1, DayNightCycleController.CurrentDay);
            Assert.Equal(0f, DayNightCycleController.GetTimeInCurrentDay(), 3);
            World.Frames(1);
            Assert.Equal(DayPeriod.Day, periods.Last());

            // Reinitialize(false) also leaves day 1, with the time under 0.1.
            DayNightCycleController.Reinitialize(false);
            Assert.Equal(1, DayNightCycleController.CurrentDay);
            Assert.InRange(DayNightCycleController.GetTimeInCurrentDay(), 0f, 0.1f);
        }
    }
}
