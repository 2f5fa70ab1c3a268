/*
 * xUnit tests that drive the whole game through GameFixture and Engine. Each test starts a game on
 * its own save folder and acts through controllers, console commands typed with GameFixture.Type,
 * simulated input and UI handlers. It then checks slots, events and on-screen text. The
 * constructor hooks the error log and the drop event, and Dispose unhooks them, stops the game,
 * deletes the folder, and fails the test if any error or exception was logged. Many helpers read
 * private view fields by name, so renaming such a field breaks every test that names it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MIVEREX;
using MIVEREX.Building;
using MIVEREX.Cooking;
using MIVEREX.Crafting;
using MIVEREX.Currency;
using MIVEREX.Equipment;
using MIVEREX.Interactables;
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.Items.Tiers;
using MIVEREX.Perks;
using MIVEREX.Player;
using MIVEREX.SaveLoading;
using MIVEREX.Tests;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Xunit;

namespace ItemsTests
{
    /// <summary>
    /// The item jobs, each on the game started as the host starts it (GameFixture), the player
    /// awake after the wake-up cutscene.
    /// </summary>
    public class ItemsTests : IDisposable
    {
        /// <summary>
        /// One engine step; Tap and the frame-by-frame waits advance time by this amount.
        /// </summary>
        private const float FRAME = GameFixture.FRAME;
        /// <summary>
        /// Each test instance gets its own folder, so one test never loads another test's save.
        /// </summary>
        private readonly string _saveFolder = GameFixture.NewSaveFolder();
        /// <summary>
        /// Filled by OnLogged; Dispose asserts that it is empty.
        /// </summary>
        private readonly List<string> _errorsLogged = new();
        /// <summary>The items the game drops on the ground, one a unit.</summary>
        private readonly List<ItemDefinition> _dropped = new();

        public ItemsTests()
        {
            // Hooked before the game starts, so errors logged during start-up count too.
            UnityEngine.Debug.Logged += OnLogged;
            DroppedItemsController.onItemDropped.AddListener(OnItemDropped);
        }

        public void Dispose()
        {
            UnityEngine.Debug.Logged -= OnLogged;
            DroppedItemsController.onItemDropped.RemoveListener(OnItemDropped);
            // The game is stopped before its save folder is deleted.
            GameFixture.Stop();
            if (Directory.Exists(_saveFolder))
                Directory.Delete(_saveFolder, true);
            // The error check runs after cleanup, so a failing check still leaves the game stopped
            // and the folder removed.
            Assert.Empty(_errorsLogged);
        }

        private void OnLogged(LogType type, string message)
        {
            // Warnings and plain logs are ignored; only errors and exceptions fail a test.
            if (type == LogType.Error || type == LogType.Exception)
                _errorsLogged.Add(message);
        }

        /// <summary>
        /// Only the definition is kept, so tests compare kinds of item, not instances or
        /// durability.
        /// </summary>
        private void OnItemDropped(DroppedItemInfo info) => _dropped.Add(info.itemState.Item.Definition);

        /// <summary>
        /// A new game on the test's save folder (or the one saved there), with the world objects
        /// placeInScene places, played past the wake-up cutscene.
        /// </summary>
        private void Start(Action placeInScene = null)
        {
            GameFixture.Start(_saveFolder, placeInScene);
            // Runs ten seconds of engine time after the start.
            Engine.Run(10f);
        }

        /// <summary>
        /// Inactive objects are found too, so a popup can be reached before it opens.
        /// </summary>
        private static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>(FindObjectsInactive.Include);

        private static ItemDefinition Def(string name) => ItemDatabase.FindItemSettingsByName(name).Definition;

        private static Item NewItem(string name)
        {
            ItemSettings settings = ItemDatabase.FindItemSettingsByName(name);
            // A fresh item at full durability, not yet in any storage.
            return new Item(settings.Definition, settings.MaxDurability);
        }

        /// <summary>
        /// Indexes the main storage, bar slots included. These tests treat slot 13 onward as the
        /// quick-access bar.
        /// </summary>
        private static int SlotCount(int slot) => InventoryController.MainStorageSlotStates[slot].ContainedItemCount;

        /// <summary>
        /// Returns null for an empty slot.
        /// </summary>
        private static ItemDefinition? SlotItem(int slot) => InventoryController.MainStorageSlotStates[slot].Item?.Definition;

        private static Item? EquippedIn(ItemTargetSlot slot) =>
            InventoryController.TryGetEquippedItemInSlot(slot, out Item item) ? item : null;

        /// <summary>
        /// NeedStates is indexed by the PlayerNeed value.
        /// </summary>
        private static float Energy() => PlayerController.NeedStates[(int)PlayerNeed.Energy].CurrentAmount;

        private static T Add<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

        /// <summary>
        /// Reads a non-public instance field declared on the object's own runtime type. A private
        /// field of a base class is not found, and a wrong name makes the call throw.
        /// </summary>
        private static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        /// <summary>
        /// Invokes the Unity button's onClick directly, with no pointer raycast, so the button's
        /// place on screen and whatever covers it do not matter.
        /// </summary>
        private static void Click(Component view, string buttonField) => Field<UnityEngine.UI.Button>(view, buttonField).onClick.Invoke();

        /// <summary>An action pressed for a frame, then released for a frame.</summary>
        private static void Tap(UnityEngine.InputSystem.InputAction action, object value = null)
        {
            // With no value given the action reads 1, a full press; a Vector2 drives move and
            // stick actions.
            action.StandInSetValue(value ?? 1f);
            Engine.Frame(FRAME);
            // The release frame separates this press from the next Tap's.
            action.StandInRelease();
            Engine.Frame(FRAME);
        }

        private static ControlSchemeMain.DefaultActions Actions => MIVEREX.Input.ControlScheme.Default;

        /// <summary>The backpack's slot views.</summary>
        private static List<ItemStorageView> StorageViews() =>
            Field<List<ItemStorageView>>(Field<ItemsGridView>(Find<InventoryPopup>(), "storageSlots"), "itemStorageViews");

        /// <summary>The level's ground, where dropped items land.</summary>
        private static void PlaceGround()
        {
            var ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Ground") };
            BoxCollider collider = ground.AddComponent<BoxCollider>();
            // The box is 1 unit tall and centred half a unit down, so its top face sits at y = 0
            // and reaches 200 units each way.
            collider.center = new Vector3(0f, -0.5f, 0f);
            collider.size = new Vector3(400f, 1f, 400f);
        }

        // Adding, stacking, the full inventory ---------------------------------------------------

        [Fact]
        public void AddCommands_StackUpToTheStackSize_ToolsGoToTheQuickAccessBar()
        {
            Start();
            GameFixture.Type("addmaterial stick 25");
            GameFixture.Type("addtool stoneaxe");
            GameFixture.Type("additem cookedmeat 2");

            // 25 sticks with a stack size of 20 fill slot 0 and leave 5 in slot 1. The meal takes
            // slot 2, the next free main slot, while the axe lands in slot 13 on the bar.
            Assert.Equal((Def("stick"), 20), (SlotItem(0).Value, SlotCount(0)));
            Assert.Equal((Def("stick"), 5), (SlotItem(1).Value, SlotCount(1)));
            Assert.Equal(Def("stoneaxe"), SlotItem(13));
            Assert.Equal(Def("cookedmeat"), SlotItem(2));
            Assert.Equal(25, InventoryController.GetItemCountInStorage(Def("stick")));
            // The collected count covers everything added, not only what is held now.
            Assert.Equal(25, InventoryController.GetNumberOfItemsCollected(Def("stick")));

            // More sticks fill the part stack before opening a new one.
            GameFixture.Type("addmaterial stick 18");
            // Of the 18 new sticks, 15 top up slot 1 to 20. The other 3 skip slot 2, which holds
            // the meal, and open slot 3.
            Assert.Equal((20, 20, 3), (SlotCount(0), SlotCount(1), SlotCount(3)));
        }

        [Fact]
        public void BuildingItem_FittingAnExistingStack_LeavesNoEmptyStackInTheBar()
        {
            Start();
            Item campfire = NewItem("campfire");
            InventoryController.TryAddItemsToStorage(campfire, out _, 1);
            Assert.Equal(Def("campfire"), SlotItem(13));

            // The second campfire joins the first in slot 13 instead of taking another bar slot.
            InventoryController.TryAddItemsToStorage(campfire, out int notAdded, 1);

            Assert.Equal((0, 2), (notAdded, SlotCount(13)));
            Assert.Null(SlotItem(14));
            Assert.Null(SlotItem(15));
        }

        [Fact]
        public void FullInventory_RefusesWhatDoesNotFit_AndSaysSo()
        {
            Start();
            // Fifteen axes, one slot each, plus one stack of 18 sticks leave no free slot.
            for (int i = 0; i < 15; i++)
                Assert.True(InventoryController.TryAddItemsToStorage(NewItem("stoneaxe"), out _));
            InventoryController.TryAddItemsToStorage(NewItem("stick"), out _, 18);
            int failures = 0;
            // Hooked after the inventory is filled, so only the failing add below is counted.
            InventoryController.OnAnyItemFailedToBeAddedToInv.AddVoidListener(() => failures++);

            // Only 2 of the 5 sticks fit under the cap of 20, so 3 are refused. The call returns
            // false and the failure event fires once, not once per stick.
            bool added = InventoryController.TryAddItemsToStorage(NewItem("stick"), out int notAdded, 5);

            Assert.False(added);
            Assert.Equal((3, 1), (notAdded, failures));
            Assert.Equal(20, InventoryController.GetItemCountInStorage(Def("stick")));
            // An axe has no stack to join, so it is refused whole.
            Assert.False(InventoryController.TryAddItemsToStorage(NewItem("stoneaxe"), out notAdded));
            Assert.Equal(1, notAdded);
        }

        // Moving, equipping, using, dropping -----------------------------------------------------

        [Fact]
        public void EquipAndUnequip_UseTheItemsSlot_AndApplyItsPerk()
        {
            Start();
            InventoryController.TryAddItemsToStorage(NewItem("leathergloves"), out _);
            // The item as it sits in the first slot, before it is equipped.
            Item gloves = InventoryController.MainStorageSlotStates[0].Item.Value;

            Assert.True(InventoryController.TryEquipItem(gloves));
            InventoryController.RemoveItemFromStorageSlot(0);

            Assert.Equal(gloves.Definition, EquippedIn(ItemTargetSlot.Hands)?.Definition);
            // The gloves' perk halves tool wear: -50 in ToolDurabilityCostDecreasePercent while
            // they are worn, and 0 once they come off.
            Assert.Equal(-50f, PerksController.FindPerkBonusValue(PerkBonusType.ToolDurabilityCostDecreasePercent));
            Assert.True(PerksController.HasPerkForItem(gloves.Definition));
            // A stick has no equipment slot, so equipping it fails.
            Assert.False(InventoryController.TryEquipItem(NewItem("stick")));

            Item unequipped = InventoryController.UnequipItem(ItemTargetSlot.Hands);
            Assert.Equal(gloves.Definition, unequipped.Definition);
            Assert.Null(EquippedIn(ItemTargetSlot.Hands));
            Assert.Equal(0f, PerksController.FindPerkBonusValue(PerkBonusType.ToolDurabilityCostDecreasePercent));
        }

        [Fact]
        public void DraggingAStack_MovesItToTheSlotItIsDroppedOn_AndAToolIsNotEaten()
        {
            Start();
            InventoryController.TryAddItemsToStorage(NewItem("cookedmeat"), out _, 3);
            InventoryController.TryAddItemsToStorage(NewItem("stick"), out _, 7);
            InventoryController.TryAddItemsToStorage(NewItem("stoneaxe"), out _);
            Tap(Actions.OpenEquipment);
            List<ItemStorageView> storage = StorageViews();

            // Once the opening's input cooldown is over, the gamepad moves the selection from the first
            // slot to its right neighbour.
            Assert.True(Field<GameObject>(storage[0], "selectedIndicator").activeSelf);
            Engine.Run(0.3f);
            Tap(Actions.UIMove, new Vector2(1f, 0f));
            Assert.True(Field<GameObject>(storage[1], "selectedIndicator").activeSelf);
            Assert.False(Field<GameObject>(storage[0], "selectedIndicator").activeSelf);

            // The sticks dragged from their slot and let go over slot 5.
            var pointer = new PointerEventData(null);
            storage[1].OnBeginDrag(pointer);
            // The mouse is placed on slot 5 before the drag moves and ends.
            UnityEngine.InputSystem.LowLevel.InputState.Change(UnityEngine.InputSystem.Mouse.current.position, (Vector2)storage[5].transform.position);
            storage[1].OnDrag(pointer);
            storage[1].OnEndDrag(pointer);
            // All 7 sticks land in slot 5, and slot 1 is left empty.
            Assert.Equal((7, (ItemDefinition?)null), (SlotCount(5), SlotItem(1)));

            // On a gamepad the primary action picks the sticks up, they follow the selection two slots
            // right and are put down there.
            var gamepad = UnityEngine.InputSystem.InputSystem.AddDevice<UnityEngine.InputSystem.Gamepad>();
            // A one-frame nudge of the right stick comes before the gamepad taps.
            UnityEngine.InputSystem.LowLevel.InputState.Change(gamepad.rightStick, new Vector2(0.5f, 0f));
            Engine.Frame(FRAME);
            UnityEngine.InputSystem.LowLevel.InputState.Change(gamepad.rightStick, Vector2.zero);
            Tap(Actions.UIActionPrimary);
            // Each selection step waits 0.3 s, as the first move did.
            Engine.Run(0.3f);
            Tap(Actions.UIMove, new Vector2(1f, 0f));
            Engine.Run(0.3f);
            Tap(Actions.UIMove, new Vector2(1f, 0f));
            Engine.Run(0.3f);
            Tap(Actions.UIActionPrimary);
            // Read before the gamepad is removed: the 7 sticks now sit in slot 7, two to the right
            // of slot 5, and slot 5 is empty.
            var moved = (SlotCount(7), SlotItem(5));
            // The gamepad unplugged and the mouse moved, the game is back on mouse and keyboard.
            UnityEngine.InputSystem.InputSystem.RemoveDevice(gamepad);
            UnityEngine.InputSystem.LowLevel.InputState.Change(UnityEngine.InputSystem.Mouse.current.position, Vector2.zero);
            Engine.Frame(FRAME);
            Assert.Equal(MIVEREX.Input.InputState.KeyboardMouse, MIVEREX.Input.CurrentInputState);
            Assert.Equal((7, (ItemDefinition?)null), moved);

            // Consuming from the axe's slot leaves the axe in place.
            InventoryController.ConsumeItemInStorageSlot(13);
            Assert.Equal(Def("stoneaxe"), SlotItem(13));
        }

        [Fact]
        public void Backpack_DoubleClickEquipsATool_AndTheDropButtonDropsTheSelectedStack()
        {
            // Ground is placed so the dropped sticks have somewhere to land.
            Start(PlaceGround);
            var popup = Find<InventoryPopup>();
            var storage = Field<List<ItemStorageView>>(Field<ItemsGridView>(popup, "storageSlots"), "itemStorageViews");
            GameFixture.Type("addmaterial stick 5");
            GameFixture.Type("addtool stoneaxe");
            // The sticks go to slot 0, the hat to slot 1 and the axe to slot 13.
            GameFixture.Type("additem furhat 1");
            EquipmentViewController.OpenPopup(EquipmentViewSource.Equipment, EquipmentViewController.EquipmentPanels, EquipmentPanel.Inventory);

            // Selecting the hat shows its name and its perk on the info panel.
            storage[1].OnPointerDown(new PointerEventData(null));
            var info = Field<ItemInfoPanelView>(popup, "itemInfoPanelView");
            var name = Field<TMPro.TMP_Text>(info, "itemNameText");
            var perk = Field<TMPro.TMP_Text>(Field<ItemPerkView>(info, "itemPerkView"), "descriptionText");
            Assert.True(name.gameObject.activeInHierarchy && perk.gameObject.activeInHierarchy);
            Assert.Equal(("Fur Hat", "Warmer in the cold"), (name.text, perk.text));

            // Two presses on the same slot count as a double click. They equip the axe, empty slot
            // 13 and show the HUD tool view.
            storage[13].OnPointerDown(new PointerEventData(null));
            storage[13].OnPointerDown(new PointerEventData(null));

            Assert.Equal(Def("stoneaxe"), EquippedIn(ItemTargetSlot.Tool)?.Definition);
            Assert.Null(SlotItem(13));
            Assert.True(Find<HUDToolView>().IsVisible);

            storage[0].OnPointerDown(new PointerEventData(null));
            Engine.Run(1f);
            Click(popup, "dropButton");

            // The whole stack of 5 is dropped and reported one unit at a time, so _dropped holds
            // five sticks.
            Assert.Equal(Enumerable.Repeat(Def("stick"), 5), _dropped);
            Assert.Null(SlotItem(0));
        }

        [Fact]
        public void RemovingForACost_TakesFromEveryStack_AndReportsShortfall()
        {
            Start();
            InventoryController.TryAddItemsToStorage(NewItem("stick"), out _, 25);

            // Removing 22 takes from both stacks, 20 and 5, and leaves 3.
            Assert.True(InventoryController.TryRemoveItemFromStorage(Def("stick"), 22));
            Assert.Equal(3, InventoryController.GetTotalItemCount(Def("stick")));
            // Asking for 5 when only 3 are held returns false, yet the 3 are still taken.
            Assert.False(InventoryController.TryRemoveItemFromStorage(Def("stick"), 5));
            Assert.Equal(0, InventoryController.GetTotalItemCount(Def("stick")));
        }

        // Durability -----------------------------------------------------------------------------

        [Fact]
        public void ToolWear_IsLessenedByAPerk_AndBreaksTheToolAtZero()
        {
            Start();
            InventoryController.TryEquipItem(NewItem("stoneaxe"));
            var broken = new List<Item>();
            InventoryController.OnItemBroken.AddListener(broken.Add);

            // A new axe starts at 100, so 30 wear leaves 70.
            InventoryController.DepleteDurabilityInSlot(ItemTargetSlot.Tool, 30f);
            Assert.Equal(70f, EquippedIn(ItemTargetSlot.Tool).Value.Durability);

            InventoryController.TryEquipItem(NewItem("leathergloves"));
            // With the gloves' 50% cut, 30 wear costs 15, so 70 becomes 55.
            InventoryController.DepleteDurabilityInSlot(ItemTargetSlot.Tool, 30f);
            Assert.Equal(55f, EquippedIn(ItemTargetSlot.Tool).Value.Durability);

            // 200 wear, halved to 100, is more than the 55 left. The tool breaks: it leaves the
            // slot, OnItemBroken fires once at durability 0, and floating text names it.
            InventoryController.DepleteDurabilityInSlot(ItemTargetSlot.Tool, 200f);
            Assert.Null(EquippedIn(ItemTargetSlot.Tool));
            Assert.Equal(0f, broken.Single().Durability);
            Assert.Equal("Broken Stone Axe", FloatingText());
        }

        [Fact]
        public void AutoWear_BurnsAnEquippedTorchEverySecond_UntilItIsGone()
        {
            // The inventory's once-a-second clock reads Unity's Time.time, which runs on for the
            // whole process; the stand-in's starts again at each test, so the clock is started
            // again with it, as a fresh process starts it.
            typeof(InventoryController).GetField("_latestAutoDurabilityReductionTime", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0f);
            Start();
            InventoryController.TryEquipItem(NewItem("torch"));
            float Torch() => EquippedIn(ItemTargetSlot.Tool).Value.Durability;

            // The first burn comes within a second of equipping, then one a second.
            for (int frame = 0; frame <= 61 && Torch() == 60f; frame++)
                Engine.Frame(FRAME);
            // The loop above waits, at most 62 frames, for the first burn to take the torch below
            // its starting 60. Another 3.5 s give three more burns, from 59 down to 56.
            Engine.Run(3.5f);
            Assert.Equal(56f, Torch());

            // Sixty more seconds exceed the 56 left, so the torch burns out and leaves the tool
            // slot.
            Engine.Run(60f);
            Assert.Null(EquippedIn(ItemTargetSlot.Tool));
        }

        // The quick-access bar -------------------------------------------------------------------

        [Fact]
        public void QuickAccessBar_ClickEatsAMeal_AndSwapsInATool()
        {
            Start();
            // The bar's views: view 0 shows slot 13 and view 1 shows slot 14.
            var views = Field<List<ItemStorageView>>(Field<ItemsGridView>(Find<QuickAccessView>(), "itemSlots"), "itemStorageViews");

            // Two meals go in slot 13, a torch in slot 14, and an axe in the tool slot.
            InventoryController.TryPutItemIntoStorageSlot(NewItem("cookedmeat"), 2, 13);
            InventoryController.TryPutItemIntoStorageSlot(NewItem("torch"), 1, 14);
            InventoryController.TryEquipItem(NewItem("stoneaxe"));

            Assert.False(ItemsController.IsItemDiscovered(Def("cookedmeat")));
            // Clicking the meal eats one, leaving 1, and marks cooked meat discovered.
            views[0].OnPointerDown(new PointerEventData(null));
            Assert.Equal(1, SlotCount(13));
            Assert.True(ItemsController.IsItemDiscovered(Def("cookedmeat")));

            // Clicking the torch equips it and puts the axe into the torch's bar slot, 14.
            views[1].OnPointerDown(new PointerEventData(null));
            Assert.Equal(Def("torch"), EquippedIn(ItemTargetSlot.Tool)?.Definition);
            Assert.Equal(Def("stoneaxe"), SlotItem(14));
            // With one meal left the count text is empty: a single item shows no number.
            Assert.Equal("", Field<TMPro.TMP_Text>(views[0], "countText").text);
        }

        // Saving ---------------------------------------------------------------------------------

        [Fact]
        public void InventoryAndProgress_SurviveSaveAndLoad()
        {
            Start();
            InventoryController.TryAddItemsToStorage(NewItem("stick"), out _, 12);
            Item axe = NewItem("stoneaxe");
            // Set before equipping, so the saved durability differs from a new axe's.
            axe.Durability = 42f;
            InventoryController.TryEquipItem(axe);
            InventoryController.TryPutItemIntoStorageSlot(NewItem("herb"), 3, 7);
            ItemsController.UnlockRecipe(ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Torch"));
            ItemsController.SetCurrentTier(1);
            ItemsController.SetItemDiscovered(Def("herb"), true);
            // Saved explicitly before stopping; starting on the same folder then loads this save.
            SaveLoadingController.SaveAllModules();
            GameFixture.Stop();

            // No engine time is run: the state is checked right after loading.
            GameFixture.Start(_saveFolder);

            Assert.Equal((Def("stick"), 12), (SlotItem(0).Value, SlotCount(0)));
            Assert.Equal((Def("herb"), 3), (SlotItem(7).Value, SlotCount(7)));
            Assert.Equal(42f, EquippedIn(ItemTargetSlot.Tool).Value.Durability);
            // The collected count survives the load as well.
            Assert.Equal(12, InventoryController.GetNumberOfItemsCollected(Def("stick")));
            Assert.True(ItemsController.HasUnlockedRecipe(ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Torch")));
            // Fur Hat was never unlocked, so loading adds no recipes.
            Assert.False(ItemsController.HasUnlockedRecipe(ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Fur Hat")));
            Assert.Equal(1, ItemsController.CurrentTier);
            Assert.True(ItemsController.IsItemDiscovered(Def("herb")));
        }

        // Progression and perks ------------------------------------------------------------------

        [Fact]
        public void Recipes_AreFreeUpToTheFreeTier_OthersUnlockByCommandOrTier()
        {
            Start();
            ItemRecipe stoneAxe = ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Stone Axe");
            ItemRecipe furHat = ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Fur Hat");
            ItemRecipe gloves = ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Leather Gloves");
            var unlocked = new List<ItemRecipe>();
            ItemsController.OnRecipeUnlocked.AddListener(unlocked.Add);

            // The stone axe recipe is unlocked from the start.
            Assert.True(ItemsController.HasUnlockedRecipe(stoneAxe));
            Assert.False(ItemsController.HasUnlockedRecipe(furHat));
            Assert.False(ItemsController.HasEnoughTierToUnlock(furHat));

            // Tier 1 is enough for the fur hat but not for the gloves. Raising the tier unlocks
            // nothing by itself.
            ItemsController.IncreaseCurrentTier();
            Assert.True(ItemsController.HasEnoughTierToUnlock(furHat));
            Assert.False(ItemsController.HasEnoughTierToUnlock(gloves));

            GameFixture.Type("unlockrecipe furhat");
            Assert.True(ItemsController.HasUnlockedRecipe(furHat));
            // Only the command's unlock raised OnRecipeUnlocked, and only once.
            Assert.Equal(new[] { furHat }, unlocked);
        }

        [Fact]
        public void ConsumableRestores_AreRaisedByTheWornItemsPerk()
        {
            Start();
            ItemDefinition meal = Def("cookedmeat");
            ItemsController.FindConsumableRestores(meal, out float health, out float energy, out _, out float hunger);
            // Cooked meat restores 10 health, 5 energy and 30 food; the fourth value is not
            // checked.
            Assert.Equal((10f, 5f, 30f), (health, energy, hunger));

            InventoryController.TryEquipItem(NewItem("furhat"));
            ItemsController.FindConsumableRestores(meal, out health, out energy, out _, out hunger);

            // Wearing the fur hat raises the meal's health from 10 to 15 and leaves energy and
            // food unchanged.
            Assert.Equal((15f, 5f, 30f), (health, energy, hunger));
            Assert.True(PerksController.IsItemBonusImpacted(ItemType.Meal, ItemBonusType.Health));
            // A stick is not a consumable, so the lookup returns false.
            Assert.False(ItemsController.FindConsumableRestores(Def("stick"), out _, out _, out _, out _));
        }

        // Crafting -------------------------------------------------------------------------------

        /// <summary>The crafting panel's category tabs.</summary>
        private static CraftingTabView[] Tabs() => Field<CraftingTabView[]>(Find<CraftingPopup>(), "tabs");

        /// <summary>The text the HUD's floating text shows now.</summary>
        private static string FloatingText() =>
            Field<TMPro.TMP_Text>(UnityEngine.Object.FindAnyObjectByType<ALVETRO.FloatingText.FloatingText>(), "textMeshPro").text;

        /// <summary>
        /// Every recipe entry, whether the selected tab shows it or hides it.
        /// </summary>
        private static CraftingRecipeListElement[] Recipes() => Field<CraftingRecipeListElement[]>(Find<CraftingPopup>(), "craftingList");

        private static int ShownRecipes() => Recipes().Count(r => r.gameObject.activeSelf);

        private static void HoldCraftButton()
        {
            // The craft button is held down for CraftingButtonHoldTime plus 0.1 s, then released.
            var craftButton = Field<ALVETRO.ButtonEventsHandler>(Find<CraftingPopup>(), "buttonEventsEventHandler");
            craftButton.OnPointerDown(new PointerEventData(null));
            Engine.Run(CraftingController.Settings.CraftingButtonHoldTime + 0.1f);
            craftButton.OnPointerUp(new PointerEventData(null));
        }

        /// <summary>The amounts a view's shown bonus rows read.</summary>
        private static string[] BonusRows(Component view) =>
            Field<List<ItemBonusView>>(view, "itemBonusViews").Where(row => row.gameObject.activeInHierarchy).Select(row => Field<TMPro.TMP_Text>(row, "amountText").text).ToArray();

        /// <summary>How many of a view's durability points show, and how many of those are filled.</summary>
        private static (int, int) DurabilityPoints(Component view)
        {
            var points = Field<DurabilityPointsView>(view, "durabilityPointsView");
            Sprite filled = Field<Sprite>(points, "filledPointSprite");
            List<UnityEngine.UI.Image> shown = Field<List<UnityEngine.UI.Image>>(points, "points").Where(point => point.gameObject.activeInHierarchy).ToList();
            // A point counts as filled when its sprite is the same asset as the filled sprite.
            return (shown.Count, shown.Count(point => point.sprite == filled));
        }

        /// <summary>
        /// The panel is opened from the menu with source Equipment, not from a crafting table.
        /// </summary>
        private static void OpenCraftingFromTheMenu() =>
            EquipmentViewController.OpenPopup(EquipmentViewSource.Equipment, new HashSet<EquipmentPanel> { EquipmentPanel.Inventory, EquipmentPanel.Crafting }, EquipmentPanel.Crafting);

        [Fact]
        public void Crafting_TakesTheIngredients_AndGivesTheItem_OfAnUnlockedRecipe()
        {
            Start();
            CraftingTabView[] tabs = Tabs();
            OpenCraftingFromTheMenu();
            InventoryController.TryAddItemsToStorage(NewItem("stick"), out _, 3);
            InventoryController.TryAddItemsToStorage(NewItem("stone"), out _, 2);
            var crafted = new List<CraftingResult>();
            CraftingController.OnCraftingSucceeded.AddListener(crafted.Add);
            float energy = Energy();

            // Tab 3 shows a single recipe, the stone axe.
            Click(tabs[3], "mainButton");
            Assert.Equal(1, ShownRecipes());
            Click(Recipes()[0], "mainButton");
            // The recipe's ingredients, had over needed.
            var ingredients = Field<CraftingRequiedItemView[]>(Field<CraftingRecipeView>(Find<CraftingPopup>(), "selectedRecipe"), "requiredItems");
            // The recipe needs 2 sticks and 2 stones, while 3 sticks and 2 stones are held.
            Assert.Equal(new[] { "3/2", "2/2" }, ingredients.Where(v => v.gameObject.activeSelf).Select(v => Field<TMPro.TMP_Text>(v, "itemCount").text));
            // Its bonus rows: damage and attack speed.
            CraftingRecipeView selected = Field<CraftingRecipeView>(Find<CraftingPopup>(), "selectedRecipe");
            Assert.Equal(new[] { "10", "Normal" }, BonusRows(selected));
            HoldCraftButton();

            // The craft took 2 sticks and 2 stones, leaving 1 and 0. It cost 5 energy and was
            // credited to the inventory.
            Assert.Equal(Def("stoneaxe"), crafted.Single().Recipe.Result.Item);
            Assert.Equal(CraftingSource.Inventory, crafted.Single().Source);
            Assert.Equal(1, InventoryController.GetTotalItemCount(Def("stoneaxe")));
            Assert.Equal(1, InventoryController.GetTotalItemCount(Def("stick")));
            Assert.Equal(0, InventoryController.GetTotalItemCount(Def("stone")));
            Assert.Equal(energy - 5f, Energy());

            // Without the ingredients the hold does not start.
            HoldCraftButton();
            // Still one result: with 1 stick and no stones left, nothing was crafted.
            Assert.Single(crafted);

            // Too tired, the hold tells so and crafts nothing.
            InventoryController.TryAddItemsToStorage(NewItem("stone"), out _, 2);
            InventoryController.TryAddItemsToStorage(NewItem("stick"), out _, 1);
            // Adds 1 minus the current energy, so energy ends at 1. The ingredients suffice again
            // with 2 sticks and 2 stones, but the energy does not.
            PlayerController.AddNeedAmount(PlayerNeed.Energy, 1f - Energy());
            HoldCraftButton();
            Assert.Single(crafted);
            Assert.Equal("Not enough energy to craft", FloatingText());

            // Unlocking the tier-1 recipe lists it.
            ItemsController.SetCurrentTier(1);
            GameFixture.Type("unlockrecipe torch");
            // Clicking tab 3 again refreshes the list, and the torch joins the stone axe.
            Click(tabs[3], "mainButton");
            Assert.Equal(2, ShownRecipes());

            // A piece of clothing shows its durability, a new one's points all filled.
            GameFixture.Type("unlockrecipe furhat");
            Click(tabs[2], "mainButton");
            Click(Recipes()[0], "mainButton");
            // The same recipe view now shows the fur hat: 5 points shown, all filled.
            Assert.Equal((5, 5), DurabilityPoints(selected));
        }

        [Fact]
        public void CraftFree_CraftsWithoutIngredients_AndCostsNoEnergy()
        {
            Start();
            CraftingTabView[] tabs = Tabs();
            OpenCraftingFromTheMenu();
            float energy = Energy();
            Click(tabs[3], "mainButton");
            Click(Recipes()[0], "mainButton");

            // With no ingredients the hold crafts nothing.
            HoldCraftButton();
            Assert.Equal(0, InventoryController.GetTotalItemCount(Def("stoneaxe")));

            // The command toggles: free crafting is on for the one hold between the two calls,
            // which makes an axe at no energy cost.
            Assert.Equal("Crafting is now free.", GameFixture.Type("craftfree"));
            HoldCraftButton();
            Assert.Equal("Crafting is no longer free.", GameFixture.Type("craftfree"));

            Assert.Equal(1, InventoryController.GetTotalItemCount(Def("stoneaxe")));
            Assert.Equal(energy, Energy());
        }

        [Fact]
        public void TableRecipes_CraftOnlyWhenThePanelIsOpenedAtACraftingTable()
        {
            CraftingTableView table = null;
            // The table object is created during start-up through placeInScene.
            Start(() => table = Add<CraftingTableView>());
            CraftingTabView[] tabs = Tabs();
            ItemsController.SetCurrentTier(1);
            GameFixture.Type("unlockrecipe furhat");
            InventoryController.TryAddItemsToStorage(NewItem("stick"), out _, 2);
            InventoryController.TryAddItemsToStorage(NewItem("rawmeat"), out _, 4);

            OpenCraftingFromTheMenu();
            Click(tabs[2], "mainButton");
            Click(Recipes()[0], "mainButton");
            // Opened from the menu, the fur hat recipe crafts nothing, though its ingredients are
            // held.
            HoldCraftButton();
            Assert.Equal(0, InventoryController.GetTotalItemCount(Def("furhat")));

            EquipmentViewController.ClosePopup();
            // Interacting with the table opens the panel with source CraftingTable, where the same
            // hold crafts the hat.
            InteractablesController.PerformInteractionWithObject(new InteractionContext { target = table.transform });
            Assert.Equal(EquipmentViewSource.CraftingTable, EquipmentViewController.Source);
            Click(tabs[2], "mainButton");
            Click(Recipes()[0], "mainButton");
            HoldCraftButton();
            Assert.Equal(1, InventoryController.GetTotalItemCount(Def("furhat")));
        }

        // Cooking --------------------------------------------------------------------------------

        private static CookingPopup CookingPopup() => Find<CookingPopup>();

        private static CookingSpotType CampfireSpotType() =>
            UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<CookingSpotType>("CampfireSpotType").WaitForCompletion();

        private static Transform PlaceCampfire()
        {
            // Starts placement at the player's transform and places at once, so the campfire
            // stands where the player is.
            GameObject campfire = BuildingController.StartBuildingPlacement(Def("campfire"), PlayerController.PlayerTransform);
            BuildingController.PlaceCurrentBuilding();
            return campfire.transform;
        }

        /// <summary>
        /// Clicks the cooking popup's recipe thumbnail at that index.
        /// </summary>
        private static void ClickRecipe(int thumbnail) =>
            Click(Field<CookingRecipeThumbnail[]>(CookingPopup(), "recipeThumbnails")[thumbnail], "mainButton");

        private static void HoldCookButton()
        {
            // The cook button is held past CookHoldDuration by 0.1 s, then released.
            var cookButton = Field<ALVETRO.ButtonEventsHandler>(CookingPopup(), "buttonEventsEventHandler");
            cookButton.OnPointerDown(new PointerEventData(null));
            Engine.Run(CookingController.Settings.CookHoldDuration + 0.1f);
            cookButton.OnPointerUp(new PointerEventData(null));
        }

        [Fact]
        public void Campfire_IsPlaced_Fuelled_CooksAMeal_AndBurnsOut()
        {
            Start(() => { PlaceGround(); StoryGame.PlaceArrival(); });
            CookingPopup popup = CookingPopup();
            InventoryController.TryAddItemsToStorage(NewItem("stick"), out _, 2);
            InventoryController.TryAddItemsToStorage(NewItem("rawmeat"), out _, 1);
            var burnouts = new List<CookingSpotType>();
            CookingController.OnCookingSpotBurnout.AddListener((_, type) => burnouts.Add(type));
            // The first talk, at the shore, lets the player interact.
            StoryGame.Walk(new Vector2(0f, -1f), 1.5f);
            StoryGame.Continue();

            // The campfire is placed only after the first talk has allowed interaction.
            Transform campfire = PlaceCampfire();
            StoryGame.Interact(campfire);
            Assert.True(popup.IsOpen);
            // A new campfire has 120 s of burning time.
            Assert.Equal(120f, popup.CurrentCookingSpotUsed.ActiveTimeRemaining, 0);

            // 40 s later 80 remain. One stick of fuel adds 30, making 110, and uses 1 of the 2
            // sticks.
            Engine.Run(40f);
            Assert.Equal(80f, popup.CurrentCookingSpotUsed.ActiveTimeRemaining, 0);
            Click(popup, "addFuelButton");
            Assert.Equal(110f, popup.CurrentCookingSpotUsed.ActiveTimeRemaining, 0);
            Assert.Equal(1, InventoryController.GetItemCountInStorage(Def("stick")));

            ClickRecipe(0);
            var recipe = Field<CookingRecipeView>(popup, "recipeView");
            // Before the meal has been eaten, its recipe shows no bonus rows.
            Assert.Empty(BonusRows(recipe));
            HoldCookButton();
            Assert.Equal(1, InventoryController.GetItemCountInStorage(Def("cookedmeat")));
            Assert.Equal(0, InventoryController.GetItemCountInStorage(Def("rawmeat")));
            // The cooking effect is playing after the cook.
            Assert.True(Field<ParticleSystem>(Find<CookingVFXView>(), "particles").isPlaying);

            // A meal shows what it restores once eaten (health, energy, food), not before.
            ClickRecipe(0);
            Assert.Empty(BonusRows(recipe));
            // The popup is closed and the backpack opened. The meal is double-clicked to eat it,
            // then the campfire is opened again.
            Tap(Actions.Close);
            Tap(Actions.OpenEquipment);
            ItemStorageView meal = StorageViews()[InventoryController.MainStorageSlotStates.ToList().FindIndex(slot => slot.Item?.Definition == Def("cookedmeat"))];
            meal.OnPointerDown(new PointerEventData(null));
            meal.OnPointerDown(new PointerEventData(null));
            Tap(Actions.Close);
            StoryGame.Interact(campfire);
            ClickRecipe(0);
            // Once eaten, the meal shows +10 health, +5 energy and +30 food.
            Assert.Equal(new[] { "+10", "+5", "+30" }, BonusRows(recipe));

            // At 100x, 1.2 s of engine time is about 120 s of game time, more than the fire has
            // left. It burns out: OnCookingSpotBurnout fires once with the campfire's spot type,
            // the popup closes and the campfire is disabled.
            MIVEREX.Time.GameTimeController.SetTimeScale(100f);
            Engine.Run(1.2f);
            Assert.Equal(new[] { CampfireSpotType() }, burnouts);
            Assert.False(popup.IsOpen);
            Assert.False(campfire.gameObject.activeSelf);
        }

        [Fact]
        public void CookFree_CooksWithoutIngredients()
        {
            Start(PlaceGround);
            InteractablesController.PerformInteractionWithObject(new InteractionContext { target = PlaceCampfire() });
            ClickRecipe(0);

            // Without raw meat the hold cooks nothing.
            HoldCookButton();
            Assert.Equal(0, InventoryController.GetItemCountInStorage(Def("cookedmeat")));

            Assert.Equal("Cooking is now free.", GameFixture.Type("cookfree"));
            HoldCookButton();
            // The command toggles, so this second call turns free cooking off again.
            Assert.Equal("Cooking is now not free.", GameFixture.Type("cookfree"));

            Assert.Equal(1, InventoryController.GetItemCountInStorage(Def("cookedmeat")));
        }

        [Fact]
        public void PlacedCampfire_SurvivesSaveAndLoad_WithItsFuel()
        {
            Start(PlaceGround);
            Transform campfire = PlaceCampfire();
            campfire.position = new Vector3(4f, 0f, 2f);
            // 20 s of burning takes the new fire from 120 to 100 before the save.
            Engine.Run(20f);
            SaveLoadingController.SaveAllModules();
            GameFixture.Stop();

            GameFixture.Start(_saveFolder, PlaceGround);

            // Exactly one cooking spot exists after loading, at the position set before saving.
            CookingSpotView restored = UnityEngine.Object.FindObjectsByType<CookingSpotView>(FindObjectsSortMode.None).Single();
            Assert.Equal(new Vector3(4f, 0f, 2f), restored.transform.position);
            InteractablesController.PerformInteractionWithObject(new InteractionContext { target = restored.transform });
            Assert.Equal(100f, CookingPopup().CurrentCookingSpotUsed.ActiveTimeRemaining, 0);
        }

        // Tiers ----------------------------------------------------------------------------------

        [Fact]
        public void TierPopup_HoldingAnUnlockableRecipe_UnlocksIt_AndSpendsItsExp()
        {
            Start();
            var popup = Find<TiersPopup>();
            // The player has 12 exp and tier 1 before the popup opens.
            CurrencyController.AddCurrency(CurrencyType.Exp, 12);
            ItemsController.IncreaseCurrentTier();
            TiersViewController.OpenPopup();
            var views = Field<List<TierItemView>>(popup, "_allViews");
            TierItemView View(string instance) => views.Single(v => v.Recipe.Instance == instance);

            // The views are laid out in this order, so one step right from the torch reaches the
            // fur hat.
            Assert.Equal(new[] { "Torch", "Fur Hat", "Herb Stew", "Leather Gloves" }, views.Select(v => v.Recipe.Instance));
            Assert.Equal(TierItemState.AvailableToUnlock, View("Torch").State);
            Assert.Equal(TierItemState.Locked, View("Leather Gloves").State);

            // Once the navigation graph is built over the laid-out views and the opening's cooldown is
            // over, a step right selects the fur hat; holding the primary action unlocks it.
            Engine.Run(0.3f);
            Tap(Actions.UIMove, new Vector2(1f, 0f));
            Actions.UIActionPrimary.StandInPress();
            // Held through the trigger time plus the hold time, with 0.1 s to spare.
            Engine.Run(ItemsController.Settings.UnlockTierItemButtonTriggerTime + ItemsController.Settings.UnlockTierItemButtonHoldTime + 0.1f);
            Actions.UIActionPrimary.StandInRelease();

            Assert.True(ItemsController.HasUnlockedRecipe(View("Fur Hat").Recipe));
            // Unlocking the fur hat spent 5 of the 12 exp, leaving 7.
            Assert.Equal(7, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
            Assert.Equal(TierItemState.Unlocked, View("Fur Hat").State);
            // After that unlock the torch reads UnavailableToUnlock, and the recipe-unlocked popup
            // is open.
            Assert.Equal(TierItemState.UnavailableToUnlock, View("Torch").State);
            Assert.True(Field<TierRecipeUnlockedPopup>(popup, "recipeUnlockedPopup").IsOpen);

            // Letting go before the hold is full unlocks nothing: the unlocked popup closed, a step back
            // left to the torch, half a second held.
            Tap(Actions.Close);
            CurrencyController.AddCurrency(CurrencyType.Exp, 10);
            Tap(Actions.UIMove, new Vector2(-1f, 0f));
            Actions.UIActionPrimary.StandInPress();
            Engine.Run(0.5f);
            Actions.UIActionPrimary.StandInRelease();
            Engine.Run(1.5f);
            Assert.False(ItemsController.HasUnlockedRecipe(View("Torch").Recipe));
            // Released after 0.5 s, short of the full hold: the torch stays locked and the 10 new
            // exp stay unspent, so 7 + 10 = 17.
            Assert.Equal(17, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
        }

        [Fact]
        public void TierTooltip_ShowsWarmthAndDurability_ForClothingOnly()
        {
            Start();
            var popup = Find<TiersPopup>();
            var tooltip = Field<TierTooltipView>(popup, "tooltipView");
            var warmth = Field<WarmthIndicator>(tooltip, "warmthIndicator");
            string[] Ingredients() => Field<List<TierTooltipIngredientView>>(tooltip, "ingredientViews")
                .Where(row => row.gameObject.activeInHierarchy).Select(row => Field<TMPro.TMP_Text>(row, "amountText").text).ToArray();
            ItemsController.IncreaseCurrentTier();
            TiersViewController.OpenPopup();
            // Waits 0.3 s for the layout and the opening cooldown, as in the other tier test.
            Engine.Run(0.3f);

            // A press on the torch, a tool: its ingredients and its bonus rows, no warmth.
            Tap(Actions.UIActionPrimary);
            Assert.True(tooltip.IsVisible);
            Assert.Equal(new[] { "x1", "x1" }, Ingredients());
            Assert.Equal(new[] { "+3", "Slow" }, BonusRows(tooltip));
            Assert.False(warmth.gameObject.activeInHierarchy);

            // A press on the fur hat: its ingredients, its warmth and its durability, no bonus rows.
            Tap(Actions.UIMove, new Vector2(1f, 0f));
            Tap(Actions.UIActionPrimary);
            Assert.True(tooltip.IsVisible);
            Assert.Equal(new[] { "x1", "x2" }, Ingredients());
            Assert.Empty(BonusRows(tooltip));
            Assert.True(warmth.gameObject.activeInHierarchy);
            // The fur hat shows +5°C warmth and all 5 of its 5 durability points filled.
            Assert.Equal("+5°C", Field<TMPro.TextMeshProUGUI>(warmth, "temperatureText").text);
            Assert.Equal((5, 5), DurabilityPoints(tooltip));
        }

        // Equipment popup ------------------------------------------------------------------------

        [Fact]
        public void EquipmentKey_OpensTheBackpack_TabButtonsSwitchPanels_AndShowTheNewRecipeBadge()
        {
            Start();
            var parents = Field<EquipmentPopup.EquipmentPanelParent[]>(Find<EquipmentPopup>(), "panelParents");
            EquipmentPopup.EquipmentPanelParent Panel(EquipmentPanel panel) => parents.Single(parent => parent.panel == panel);
            GameObject inventoryShown = Field<GameObject>(Find<InventoryPopup>(), "mainGameObject");
            GameObject craftingBadge = Field<GameObject>(Panel(EquipmentPanel.Crafting).tabButton, "notificationIcon");

            Tap(Actions.OpenEquipment);
            Assert.True(Panel(EquipmentPanel.Inventory).panelParent.activeSelf);
            Assert.True(inventoryShown.activeSelf);
            // Every tab button is shown when the backpack opens.
            Assert.All(parents, parent => Assert.True(parent.tabButton.gameObject.activeSelf));
            // Opening the equipment popup pauses game time, and closing it resumes time.
            Assert.True(MIVEREX.Time.GameTimeController.ModuleState.GamePaused);
            // A new game marks the stone axe recipe new.
            Assert.True(craftingBadge.activeSelf);

            Click(Panel(EquipmentPanel.Crafting).tabButton, "mainButton");
            Assert.True(Panel(EquipmentPanel.Crafting).panelParent.activeSelf);
            Assert.False(Panel(EquipmentPanel.Inventory).panelParent.activeSelf);
            Assert.False(inventoryShown.activeSelf);

            // Seeing the recipe clears the crafting badge; a recipe unlocked is new again.
            Click(Tabs()[3], "mainButton");
            Click(Recipes()[0], "mainButton");
            // Viewing the recipe's entry clears the badge; unlocking the torch sets it again.
            Assert.False(craftingBadge.activeSelf);
            ItemsController.SetCurrentTier(1);
            GameFixture.Type("unlockrecipe torch");
            Assert.True(craftingBadge.activeSelf);

            // The same key closes it.
            Tap(Actions.OpenEquipment);
            // After the same key is pressed, every panel is hidden.
            Assert.All(parents, parent => Assert.False(parent.panelParent.activeSelf));
            Assert.False(MIVEREX.Time.GameTimeController.ModuleState.GamePaused);
        }
    }
}
