using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ALVETRO.DevTools.CommandLine;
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
using MIVEREX.Items.Tools;
using MIVEREX.Localization;
using MIVEREX.Perks;
using MIVEREX.SaveLoading;
using MIVEREX.Sound;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Xunit;

namespace ItemsTests
{
    /// <summary>
    /// Starts the item modules the way the dispatchers do, on the shipped data/ and a fresh save
    /// folder: GlobalDispatcher.Start (services, Preinit), MainSceneDispatcher.Awake and Start (the
    /// Init calls), and the wiring PlayerDependencyInjector.Init gives these modules.
    /// </summary>
    internal static class ItemsGame
    {
        public const float FRAME = 1f / 60f;

        public static readonly List<(Item item, int count)> Dropped = new();
        public static readonly List<Item> Consumed = new();
        public static float Energy;
        private static bool _interactablesInScene;

        public static T Asset<T>(string address) => Addressables.LoadAssetAsync<T>(address).WaitForCompletion();

        public static ItemDefinition Def(string name) => ItemDatabase.FindItemSettingsByName(name).Definition;

        public static Item NewItem(string name)
        {
            ItemSettings settings = ItemDatabase.FindItemSettingsByName(name);
            return new Item(settings.Definition, settings.MaxDurability);
        }

        public static void Boot(string saveFolder = null)
        {
            Engine.Reset();
            Engine.PersistentDataPath = saveFolder ?? Path.Combine(Path.GetTempPath(), "MIVEREX.ItemsTests", Guid.NewGuid().ToString("N"));
            Dropped.Clear();
            Consumed.Clear();
            Energy = 100f;
            _interactablesInScene = false;

            // GlobalDispatcher.Start
            SaveLoadingController.Init();
            LocalizationController.Init();
            MIVEREX.Input.Init(BaseSettingsOf<InputBaseSettings, InputSettings>());
            SoundController.Init();
            InventoryController.Preinit();
            CurrencyController.Preinit();
            ItemsController.Preinit();
            CookingController.Preinit();

            // MainSceneDispatcher.Awake, with the wiring of PlayerDependencyInjector.Init. Until the
            // dispatchers and the player (039-041, 044) build, what the player does with a consumed
            // or dropped item, and the player's energy, are recorded here instead.
            ItemsController.SetDependencyInterface(new ItemsController.DependencyInterface
            {
                FindImpactedBonusValue = PerksController.FindImpactedBonusValue,
                GetAvailableExpAmount = () => CurrencyController.GetCurrencyAmount(CurrencyType.Exp),
                IsBuildingItem = BuildingController.IsItemABuilding,
            });
            InventoryController.SetExternalFunctions(new InventoryController.ExternalFunctions
            {
                ConsumeItem = Consumed.Add,
                DropItem = (item, count) => Dropped.Add((item, count)),
                CalcDurabilityCostBonusForItem = item => item.Definition.ItemType != ItemType.Tool ? 0f : PerksController.FindPerkBonusValue(PerkBonusType.ToolDurabilityCostDecreasePercent),
                CalcDurabilityBurnBonusForItem = item => item.Definition.ItemType != ItemType.Tool ? 0f : PerksController.FindPerkBonusValue(PerkBonusType.ToolDurabilityBurnDecreasePercent),
            });
            ItemsController.OnRecipeUnlocked.AddListener(recipe => CurrencyController.SubtractCurrency(CurrencyType.Exp, recipe.UnlockCost));
            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(CurrencyController), out CurrencySaveData currencySave);
            CurrencyController.Init(BaseSettingsOf<CurrencyBaseSettings, CurrencySettings>(), currencySave);
            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(ItemsController), out ItemsSaveData itemsSave);
            ItemsController.Init(Asset<ItemsSettings>("ItemsSettings"), itemsSave);
            PerksController.Init(Asset<PerksDatabase>("PerksDatabase"));
            InventoryController.OnItemEquipped.AddListener(item =>
            {
                if (item.Durability > 0f)
                    PerksController.AddItemPerk(item);
            });
            InventoryController.OnItemUnequipped.AddListener(PerksController.RemoveItemPerk);
            InventoryController.OnItemBroken.AddListener(PerksController.RemoveItemPerk);

            CraftingController.SetDependencyInterface(new CraftingController.DependencyInterface
            {
                GetAvailableItemsCount = InventoryController.GetTotalItemCount,
                GetAvailableEnergyAmount = () => Energy,
                OnItemCrafted = result =>
                {
                    Energy -= result.EnergyCost;
                    foreach (ItemRecipeRequirement cost in result.ItemCost ?? new List<ItemRecipeRequirement>())
                        InventoryController.TryRemoveItem(cost.Item, cost.Count);
                    AddOrDropItems(new Item(result.Recipe.Result.Item), result.Recipe.Result.Count);
                },
            });

            // MainSceneDispatcher.Start
            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(InventoryController), out InventorySaveData inventorySave);
            InventoryController.Init(Asset<InventoryBaseSettings>("InventoryBaseSettings").InventorySettings, inventorySave);
        }

        public static int AddOrDropItems(Item item, int count)
        {
            InventoryController.TryAddItemsToStorage(item, out int notAdded, count);
            for (int i = 0; i < notAdded; i++)
                Dropped.Add((item, 1));
            return notAdded;
        }

        /// <summary>
        /// MainSceneDispatcher.Deinit for these modules.
        /// </summary>
        public static void Shutdown()
        {
            if (_interactablesInScene)
                InteractablesController.Deinit();
            ItemsController.Deinit();
            PerksController.Deinit();
            TiersViewController.Deinit();
            CraftingTableViewController.Deinit();
            CraftingController.Deinit();
            CookingController.Deinit();
            InventoryController.Deinit();
            BuildingController.Deinit();
            CurrencyController.Deinit();
            MIVEREX.Time.GameTimeController.Deinit();
        }

        /// <summary>
        /// The main scene's interactable indicator, which the interactables' Deinit clears; placed
        /// where a test registers interactables.
        /// </summary>
        public static void AddInteractablesIndicator()
        {
            Add<InteractableIconIndicator>();
            _interactablesInScene = true;
        }

        private static TSettings BaseSettingsOf<TAsset, TSettings>() where TAsset : ScriptableObject where TSettings : class =>
            ALVETRO.BaseSettings<TAsset, TSettings>.Settings;

        public static int SlotCount(int slot) => InventoryController.MainStorageSlotStates[slot].ContainedItemCount;

        public static ItemDefinition? SlotItem(int slot) => InventoryController.MainStorageSlotStates[slot].Item?.Definition;

        public static Item? EquippedIn(ItemTargetSlot slot) =>
            InventoryController.TryGetEquippedItemInSlot(slot, out Item item) ? item : null;

        /// <summary>
        /// Loads a scene holding the objects build places; the stand-in then wires their other
        /// serialized references as the scene would, and wakes them.
        /// </summary>
        public static void LoadScene(Action build)
        {
            Engine.RegisterScene("ItemsTestScene", build);
            Engine.LoadNow("ItemsTestScene");
        }

        public static T Add<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

        /// <summary>
        /// An item grid with its slot views, as a view's prefab holds it.
        /// </summary>
        public static ItemsGridView Grid(int slots)
        {
            ItemsGridView grid = Add<ItemsGridView>();
            SetField(grid, "itemStorageViews", Enumerable.Range(0, slots).Select(_ => Add<ItemStorageView>()).ToList());
            return grid;
        }

        /// <summary>
        /// A navigation graph generator over the views laid out four to a row, as the popups'
        /// grids are.
        /// </summary>
        public static NavigationGraphGenerator NavigationGrid(IReadOnlyList<Component> views)
        {
            NavigationGraphGenerator generator = Add<NavigationGraphGenerator>();
            for (int i = 0; i < views.Count; i++)
                views[i].transform.position = new Vector3(i % 4 * 100f, -(i / 4) * 100f, 0f);
            SetField(generator, "nodeRects", views.Select(v => (RectTransform)v.transform).ToArray());
            return generator;
        }

        public static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        public static void SetField(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    public class ItemsTests : IDisposable
    {
        private readonly List<string> _errorsLogged = new();

        public ItemsTests()
        {
            UnityEngine.Debug.Logged += OnLogged;
            ItemsGame.Boot();
        }

        public void Dispose()
        {
            UnityEngine.Debug.Logged -= OnLogged;
            ItemsGame.Shutdown();
            Assert.Empty(_errorsLogged);
        }

        private void OnLogged(LogType type, string message)
        {
            if (type == LogType.Error || type == LogType.Exception)
                _errorsLogged.Add(message);
        }

        // Look-ups -------------------------------------------------------------------------------

        [Fact]
        public void ItemsAndRecipes_AreFoundByName_Definition_And_Instance()
        {
            ItemSettings axe = ItemDatabase.FindItemSettingsByName("StoneAxe");
            Assert.IsType<ToolSettings>(axe);
            Assert.Same(axe, ItemDatabase.GetItemSettings(new ItemDefinition(ItemType.Tool, 0, 0)));
            Assert.Equal(ItemTargetSlot.Tool, axe.TargetEquipmentSlot);
            Assert.Null(ItemDatabase.FindItemSettingsByName("stone axe"));
            Assert.False(ItemDatabase.IsValidItemDefinition(new ItemDefinition(ItemType.Tool, 0, 99)));

            ItemRecipe recipe = ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Stone Axe");
            Assert.Equal(axe.Definition, recipe.Result.Item);
            Assert.Contains(ItemDatabase.RecipesDatabase.GetItemRecipesByCategory(ItemRecipeCategory.cooking),
                r => r.Result.Item == ItemsGame.Def("cookedmeat"));
            Assert.Equal(2, ItemsController.MaxTier);
        }

        [Fact]
        public void ItemDefinition_IsAValue_EqualOverTypeSubtypeAndId()
        {
            var a = new ItemDefinition(ItemType.Material, 1, 0);
            Assert.Equal(a, ItemsGame.Def("stone"));
            Assert.NotEqual(a, new ItemDefinition(ItemType.Material, 1, 1));
            Assert.NotEqual(a, new ItemDefinition(ItemType.Ingredient, 1, 0));
            Assert.Single(new HashSet<ItemDefinition> { a, ItemsGame.Def("stone") });
            Assert.Equal(ItemType.None, default(ItemDefinition).ItemType);

            Item first = new Item(a);
            Item copy = first;
            copy.GenerateNewUID();
            Assert.NotEqual(first.NonPersistentUniqueID, copy.NonPersistentUniqueID);
            Assert.Equal(ItemDatabase.GetItemSettings(a).MaxDurability, first.Durability);
        }

        // Adding, stacking, the full inventory ---------------------------------------------------

        [Fact]
        public void AddCommands_StackUpToTheStackSize_ToolsGoToTheQuickAccessBar()
        {
            CommandController.Execute("addmaterial stick 25");
            CommandController.Execute("addtool stoneaxe");
            CommandController.Execute("additem cookedmeat 2");

            Assert.Equal((ItemsGame.Def("stick"), 20), (ItemsGame.SlotItem(0).Value, ItemsGame.SlotCount(0)));
            Assert.Equal((ItemsGame.Def("stick"), 5), (ItemsGame.SlotItem(1).Value, ItemsGame.SlotCount(1)));
            Assert.Equal(ItemsGame.Def("stoneaxe"), ItemsGame.SlotItem(13));
            Assert.Equal(ItemsGame.Def("cookedmeat"), ItemsGame.SlotItem(2));
            Assert.Equal(25, InventoryController.GetItemCountInStorage(ItemsGame.Def("stick")));
            Assert.Equal(25, InventoryController.GetNumberOfItemsCollected(ItemsGame.Def("stick")));

            // More sticks fill the part stack before opening a new one.
            CommandController.Execute("addmaterial stick 18");
            Assert.Equal((20, 20, 3), (ItemsGame.SlotCount(0), ItemsGame.SlotCount(1), ItemsGame.SlotCount(3)));
        }

        [Fact]
        public void BuildingItem_FittingAnExistingStack_LeavesNoEmptyStackInTheBar()
        {
            StartCooking();
            Item campfire = ItemsGame.NewItem("campfire");
            InventoryController.TryAddItemsToStorage(campfire, out _, 1);
            Assert.Equal(ItemsGame.Def("campfire"), ItemsGame.SlotItem(13));

            InventoryController.TryAddItemsToStorage(campfire, out int notAdded, 1);

            Assert.Equal((0, 2), (notAdded, ItemsGame.SlotCount(13)));
            Assert.Null(ItemsGame.SlotItem(14));
            Assert.Null(ItemsGame.SlotItem(15));
        }

        [Fact]
        public void FullInventory_RefusesWhatDoesNotFit_AndSaysSo()
        {
            for (int i = 0; i < 15; i++)
                Assert.True(InventoryController.TryAddItemsToStorage(ItemsGame.NewItem("stoneaxe"), out _));
            InventoryController.TryAddItemsToStorage(ItemsGame.NewItem("stick"), out _, 18);
            int failures = 0;
            InventoryController.OnAnyItemFailedToBeAddedToInv.AddVoidListener(() => failures++);

            bool added = InventoryController.TryAddItemsToStorage(ItemsGame.NewItem("stick"), out int notAdded, 5);

            Assert.False(added);
            Assert.Equal((3, 1), (notAdded, failures));
            Assert.Equal(20, InventoryController.GetItemCountInStorage(ItemsGame.Def("stick")));
            Assert.False(InventoryController.TryAddItemsToStorage(ItemsGame.NewItem("stoneaxe"), out notAdded));
            Assert.Equal(1, notAdded);
        }

        // Moving, equipping, using, dropping -----------------------------------------------------

        [Fact]
        public void EquipAndUnequip_UseTheItemsSlot_AndApplyItsPerk()
        {
            InventoryController.TryAddItemsToStorage(ItemsGame.NewItem("leathergloves"), out _);
            Item gloves = InventoryController.MainStorageSlotStates[0].Item.Value;

            Assert.True(InventoryController.TryEquipItem(gloves));
            InventoryController.RemoveItemFromStorageSlot(0);

            Assert.Equal(gloves.Definition, ItemsGame.EquippedIn(ItemTargetSlot.Hands)?.Definition);
            Assert.Equal(-50f, PerksController.FindPerkBonusValue(PerkBonusType.ToolDurabilityCostDecreasePercent));
            Assert.True(PerksController.HasPerkForItem(gloves.Definition));
            Assert.False(InventoryController.TryEquipItem(ItemsGame.NewItem("stick")));

            Item unequipped = InventoryController.UnequipItem(ItemTargetSlot.Hands);
            Assert.Equal(gloves.Definition, unequipped.Definition);
            Assert.Null(ItemsGame.EquippedIn(ItemTargetSlot.Hands));
            Assert.Equal(0f, PerksController.FindPerkBonusValue(PerkBonusType.ToolDurabilityCostDecreasePercent));
        }

        [Fact]
        public void MoveConsumeAndDrop_ActOnTheirSlots()
        {
            InventoryController.TryAddItemsToStorage(ItemsGame.NewItem("cookedmeat"), out _, 3);
            InventoryController.TryAddItemsToStorage(ItemsGame.NewItem("stick"), out _, 7);
            InventoryController.TryAddItemsToStorage(ItemsGame.NewItem("stoneaxe"), out _);

            // Moving a stack to an empty slot, as the backpack's drag and drop does.
            IReadOnlyItem sticks = InventoryController.MainStorageSlotStates[1];
            InventoryController.TryPutItemIntoStorageSlot(sticks.Item.Value, sticks.ContainedItemCount, 5);
            InventoryController.RemoveItemFromStorageSlot(1, sticks.ContainedItemCount);
            Assert.Equal((7, (ItemDefinition?)null), (ItemsGame.SlotCount(5), ItemsGame.SlotItem(1)));

            InventoryController.ConsumeItemInStorageSlot(0);
            InventoryController.ConsumeItemInStorageSlot(13);
            Assert.Equal(2, ItemsGame.SlotCount(0));
            Assert.Equal(new[] { ItemsGame.Def("cookedmeat") }, ItemsGame.Consumed.Select(i => i.Definition));
            Assert.Equal(ItemsGame.Def("stoneaxe"), ItemsGame.SlotItem(13));

            InventoryController.DropItemFromStorageSlot(5);
            Assert.Equal((ItemsGame.Def("stick"), 7), (ItemsGame.Dropped.Single().item.Definition, ItemsGame.Dropped.Single().count));
            Assert.Null(ItemsGame.SlotItem(5));
        }

        [Fact]
        public void Backpack_DoubleClickEquipsATool_AndTheDropButtonDropsTheSelectedStack()
        {
            List<ItemStorageView> storage = null;
            HUDToolView hudTool = null;
            InventoryPopup popup = null;
            ItemsGame.LoadScene(() =>
            {
                ItemsGame.Add<EquipmentPopup>();
                popup = ItemsGame.Add<InventoryPopup>();
                ItemsGridView storageGrid = ItemsGame.Grid(16), equipmentGrid = ItemsGame.Grid(6);
                storage = ItemsGame.Field<List<ItemStorageView>>(storageGrid, "itemStorageViews");
                ItemsGame.SetField(popup, "storageSlots", storageGrid);
                ItemsGame.SetField(popup, "equipmentSlots", equipmentGrid);
                ItemsGame.SetField(popup, "storageGraphGenerator", ItemsGame.NavigationGrid(storage));
                ItemsGame.SetField(popup, "equipmentGraphGenerator", ItemsGame.NavigationGrid(ItemsGame.Field<List<ItemStorageView>>(equipmentGrid, "itemStorageViews")));
                hudTool = ItemsGame.Add<HUDToolView>();
                QuickAccessView bar = ItemsGame.Add<QuickAccessView>();
                ItemsGame.SetField(bar, "itemSlots", ItemsGame.Grid(3));
            });
            InventoryViewController.Init();
            EquipmentViewController.Init(ItemsGame.Asset<EquipmentBaseSettings>("EquipmentBaseSettings").Settings);
            Engine.Run(0.1f);
            CommandController.Execute("addmaterial stick 5");
            CommandController.Execute("addtool stoneaxe");
            EquipmentViewController.OpenPopup(EquipmentViewSource.Equipment, EquipmentViewController.EquipmentPanels, EquipmentPanel.Inventory);

            storage[13].OnPointerDown(new PointerEventData(null));
            storage[13].OnPointerDown(new PointerEventData(null));

            Assert.Equal(ItemsGame.Def("stoneaxe"), ItemsGame.EquippedIn(ItemTargetSlot.Tool)?.Definition);
            Assert.Null(ItemsGame.SlotItem(13));
            Assert.True(hudTool.IsVisible);

            storage[0].OnPointerDown(new PointerEventData(null));
            Engine.Run(1f);
            ItemsGame.Field<UnityEngine.UI.Button>(popup, "dropButton").onClick.Invoke();

            Assert.Equal((ItemsGame.Def("stick"), 5), (ItemsGame.Dropped.Single().item.Definition, ItemsGame.Dropped.Single().count));
            Assert.Null(ItemsGame.SlotItem(0));
        }

        [Fact]
        public void RemovingForACost_TakesFromEveryStack_AndReportsShortfall()
        {
            InventoryController.TryAddItemsToStorage(ItemsGame.NewItem("stick"), out _, 25);

            Assert.True(InventoryController.TryRemoveItemFromStorage(ItemsGame.Def("stick"), 22));
            Assert.Equal(3, InventoryController.GetTotalItemCount(ItemsGame.Def("stick")));
            Assert.False(InventoryController.TryRemoveItemFromStorage(ItemsGame.Def("stick"), 5));
            Assert.Equal(0, InventoryController.GetTotalItemCount(ItemsGame.Def("stick")));
        }

        // Durability -----------------------------------------------------------------------------

        [Fact]
        public void ToolWear_IsLessenedByAPerk_AndBreaksTheToolAtZero()
        {
            InventoryController.TryEquipItem(ItemsGame.NewItem("stoneaxe"));
            var broken = new List<Item>();
            InventoryController.OnItemBroken.AddListener(broken.Add);

            InventoryController.DepleteDurabilityInSlot(ItemTargetSlot.Tool, 30f);
            Assert.Equal(70f, ItemsGame.EquippedIn(ItemTargetSlot.Tool).Value.Durability);

            InventoryController.TryEquipItem(ItemsGame.NewItem("leathergloves"));
            InventoryController.DepleteDurabilityInSlot(ItemTargetSlot.Tool, 30f);
            Assert.Equal(55f, ItemsGame.EquippedIn(ItemTargetSlot.Tool).Value.Durability);

            InventoryController.DepleteDurabilityInSlot(ItemTargetSlot.Tool, 200f);
            Assert.Null(ItemsGame.EquippedIn(ItemTargetSlot.Tool));
            Assert.Equal(0f, broken.Single().Durability);
        }

        [Fact]
        public void AutoWear_BurnsAnEquippedTorchEverySecond_UntilItIsGone()
        {
            InventoryController.TryEquipItem(ItemsGame.NewItem("torch"));

            Engine.Run(3.5f);
            for (int i = 0; i < 4; i++)
            {
                Engine.Run(1.01f);
                InventoryController.Update();
            }
            Assert.Equal(56f, ItemsGame.EquippedIn(ItemTargetSlot.Tool).Value.Durability);

            for (int i = 0; i < 60; i++)
            {
                Engine.Run(1.01f);
                InventoryController.Update();
            }
            Assert.Null(ItemsGame.EquippedIn(ItemTargetSlot.Tool));
        }

        // The quick-access bar -------------------------------------------------------------------

        [Fact]
        public void QuickAccessBar_ClickEatsAMeal_AndSwapsInATool()
        {
            QuickAccessView bar = null;
            ItemsGridView slots = null;
            ItemsGame.LoadScene(() =>
            {
                bar = ItemsGame.Add<QuickAccessView>();
                slots = ItemsGame.Grid(3);
                ItemsGame.SetField(bar, "itemSlots", slots);
            });
            bar.Init(InventoryController.Settings.QuickAccessSlotIndices);
            var views = ItemsGame.Field<List<ItemStorageView>>(slots, "itemStorageViews");

            InventoryController.TryPutItemIntoStorageSlot(ItemsGame.NewItem("cookedmeat"), 2, 13);
            InventoryController.TryPutItemIntoStorageSlot(ItemsGame.NewItem("torch"), 1, 14);
            InventoryController.TryEquipItem(ItemsGame.NewItem("stoneaxe"));

            views[0].OnPointerDown(new PointerEventData(null));
            Assert.Equal(1, ItemsGame.SlotCount(13));
            Assert.Single(ItemsGame.Consumed);

            views[1].OnPointerDown(new PointerEventData(null));
            Assert.Equal(ItemsGame.Def("torch"), ItemsGame.EquippedIn(ItemTargetSlot.Tool)?.Definition);
            Assert.Equal(ItemsGame.Def("stoneaxe"), ItemsGame.SlotItem(14));
            Assert.Equal("", ItemsGame.Field<TMPro.TMP_Text>(views[0], "countText").text);
        }

        // Saving ---------------------------------------------------------------------------------

        [Fact]
        public void InventoryAndProgress_SurviveSaveAndLoad()
        {
            InventoryController.TryAddItemsToStorage(ItemsGame.NewItem("stick"), out _, 12);
            Item axe = ItemsGame.NewItem("stoneaxe");
            axe.Durability = 42f;
            InventoryController.TryEquipItem(axe);
            InventoryController.TryPutItemIntoStorageSlot(ItemsGame.NewItem("herb"), 3, 7);
            ItemsController.UnlockRecipe(ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Torch"));
            ItemsController.SetCurrentTier(1);
            ItemsController.SetItemDiscovered(ItemsGame.Def("herb"), true);
            SaveLoadingController.SaveAllModules();
            string saveFolder = Engine.PersistentDataPath;
            ItemsGame.Shutdown();

            ItemsGame.Boot(saveFolder);

            Assert.Equal((ItemsGame.Def("stick"), 12), (ItemsGame.SlotItem(0).Value, ItemsGame.SlotCount(0)));
            Assert.Equal((ItemsGame.Def("herb"), 3), (ItemsGame.SlotItem(7).Value, ItemsGame.SlotCount(7)));
            Assert.Equal(42f, ItemsGame.EquippedIn(ItemTargetSlot.Tool).Value.Durability);
            Assert.Equal(12, InventoryController.GetNumberOfItemsCollected(ItemsGame.Def("stick")));
            Assert.True(ItemsController.HasUnlockedRecipe(ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Torch")));
            Assert.False(ItemsController.HasUnlockedRecipe(ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Fur Hat")));
            Assert.Equal(1, ItemsController.CurrentTier);
            Assert.True(ItemsController.IsItemDiscovered(ItemsGame.Def("herb")));
        }

        // Progression and perks ------------------------------------------------------------------

        [Fact]
        public void Recipes_AreFreeUpToTheFreeTier_OthersUnlockByCommandOrTier()
        {
            ItemRecipe stoneAxe = ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Stone Axe");
            ItemRecipe furHat = ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Fur Hat");
            ItemRecipe gloves = ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Leather Gloves");
            var unlocked = new List<ItemRecipe>();
            ItemsController.OnRecipeUnlocked.AddListener(unlocked.Add);

            Assert.True(ItemsController.HasUnlockedRecipe(stoneAxe));
            Assert.False(ItemsController.HasUnlockedRecipe(furHat));
            Assert.False(ItemsController.HasEnoughTierToUnlock(furHat));

            ItemsController.IncreaseCurrentTier();
            Assert.True(ItemsController.HasEnoughTierToUnlock(furHat));
            Assert.False(ItemsController.HasEnoughTierToUnlock(gloves));

            CommandController.Execute("unlockrecipe furhat");
            Assert.True(ItemsController.HasUnlockedRecipe(furHat));
            Assert.Equal(new[] { furHat }, unlocked);
        }

        [Fact]
        public void ConsumableRestores_AreRaisedByTheWornItemsPerk()
        {
            ItemDefinition meal = ItemsGame.Def("cookedmeat");
            ItemsController.FindConsumableRestores(meal, out float health, out float energy, out _, out float hunger);
            Assert.Equal((10f, 5f, 30f), (health, energy, hunger));

            InventoryController.TryEquipItem(ItemsGame.NewItem("furhat"));
            ItemsController.FindConsumableRestores(meal, out health, out energy, out _, out hunger);

            Assert.Equal((15f, 5f, 30f), (health, energy, hunger));
            Assert.True(PerksController.IsItemBonusImpacted(ItemType.Meal, ItemBonusType.Health));
            Assert.False(ItemsController.FindConsumableRestores(ItemsGame.Def("stick"), out _, out _, out _, out _));
        }

        // Required items ---------------------------------------------------------------------------

        [Fact]
        public void RequiredItems_AreTrackedOnTheHud_UntilTrackingStops()
        {
            RequiredItemsTrackingView view = null;
            ItemsGame.LoadScene(() =>
            {
                view = ItemsGame.Add<RequiredItemsTrackingView>();
                ItemsGame.SetField(view, "itemIcons", new List<UnityEngine.UI.Image> { ItemsGame.Add<UnityEngine.UI.Image>(), ItemsGame.Add<UnityEngine.UI.Image>() });
                ItemsGame.SetField(view, "itemCountTexts", new List<TMPro.TMP_Text> { ItemsGame.Add<TMPro.TextMeshProUGUI>(), ItemsGame.Add<TMPro.TextMeshProUGUI>() });
            });
            RequiredItemsTrackingController.Init();
            var needed = new List<RequiredItemData>
            {
                new RequiredItemData { ItemDef = ItemsGame.Def("stick"), RequiredCount = 3, CollectedCount = 1 },
                new RequiredItemData { ItemDef = ItemsGame.Def("stone"), RequiredCount = 2, CollectedCount = 2 },
            };

            RequiredItemsTrackingController.TrackRecipe(RequiredItemsTrackingType.DeliveryPoint, "Camp", "Camp fire", needed);

            Assert.True(RequiredItemsTrackingController.IsTracking);
            Assert.Equal("Camp", RequiredItemsTrackingController.TrackedID);
            Assert.True(ItemsGame.Field<GameObject>(view, "mainGameObject").activeSelf);
            var counts = ItemsGame.Field<List<TMPro.TMP_Text>>(view, "itemCountTexts");
            Assert.Equal(new[] { "1/3", "2/2" }, counts.Select(t => t.text));
            Assert.Equal(ItemsController.Settings.DeliveryPointTrackerFulfillmentMaterial, counts[1].fontSharedMaterial);
            Assert.Equal(ItemsController.Settings.DeliveryPointTrackerBasicMaterial, counts[0].fontSharedMaterial);

            RequiredItemsTrackingController.StopTracking();
            Assert.False(RequiredItemsTrackingController.IsTracking);
            Assert.False(ItemsGame.Field<GameObject>(view, "mainGameObject").activeSelf);
        }

        // Crafting -------------------------------------------------------------------------------

        private sealed class CraftingScene
        {
            public CraftingPopup Popup;
            public CraftingTabView[] Tabs;
            public CraftingRecipeListElement[] Recipes;
            public CraftingRecipeView Selected;
        }

        /// <summary>
        /// The crafting panel as the equipment popup holds it, started as MainSceneDispatcher.Start
        /// does, and opened from the menu.
        /// </summary>
        private static CraftingScene OpenCrafting(EquipmentViewSource source = EquipmentViewSource.Equipment)
        {
            var scene = new CraftingScene();
            ItemsGame.LoadScene(() =>
            {
                ItemsGame.Add<EquipmentPopup>();
                scene.Popup = ItemsGame.Add<CraftingPopup>();
                scene.Tabs = Enumerable.Range(0, 4).Select(_ => ItemsGame.Add<CraftingTabView>()).ToArray();
                scene.Recipes = Enumerable.Range(0, 6).Select(_ => ItemsGame.Add<CraftingRecipeListElement>()).ToArray();
                ItemsGame.SetField(scene.Popup, "tabs", scene.Tabs);
                ItemsGame.SetField(scene.Popup, "craftingList", scene.Recipes);
                ItemsGame.SetField(scene.Popup, "recipeNavigationGraphGenerator", ItemsGame.NavigationGrid(scene.Recipes));
            });
            scene.Selected = ItemsGame.Field<CraftingRecipeView>(scene.Popup, "selectedRecipe");
            EquipmentViewController.Init(ItemsGame.Asset<EquipmentBaseSettings>("EquipmentBaseSettings").Settings);
            CraftingController.Init(ALVETRO.BaseSettings<CraftingBaseSettings, CraftingSettings>.Settings);
            // The popup closes itself a frame after its Start, before the player can open it.
            Engine.Run(0.1f);
            EquipmentViewController.OpenPopup(source, new HashSet<EquipmentPanel> { EquipmentPanel.Inventory, EquipmentPanel.Crafting }, EquipmentPanel.Crafting);
            return scene;
        }

        private static void Click(Component view, string buttonField) => ItemsGame.Field<UnityEngine.UI.Button>(view, buttonField).onClick.Invoke();

        private static void HoldCraftButton(CraftingScene scene)
        {
            var craftButton = ItemsGame.Field<ALVETRO.ButtonEventsHandler>(scene.Popup, "buttonEventsEventHandler");
            craftButton.OnPointerDown(new PointerEventData(null));
            Engine.Run(CraftingController.Settings.CraftingButtonHoldTime + 0.1f);
            craftButton.OnPointerUp(new PointerEventData(null));
        }

        private static int ShownRecipes(CraftingScene scene) => scene.Recipes.Count(r => r.gameObject.activeSelf);

        [Fact]
        public void Crafting_TakesTheIngredients_AndGivesTheItem_OfAnUnlockedRecipe()
        {
            CraftingScene scene = OpenCrafting();
            InventoryController.TryAddItemsToStorage(ItemsGame.NewItem("stick"), out _, 3);
            InventoryController.TryAddItemsToStorage(ItemsGame.NewItem("stone"), out _, 2);
            var crafted = new List<CraftingResult>();
            CraftingController.OnCraftingSucceeded.AddListener(crafted.Add);

            Click(scene.Tabs[3], "mainButton");
            Assert.Equal(1, ShownRecipes(scene));
            Click(scene.Recipes[0], "mainButton");
            HoldCraftButton(scene);

            Assert.Equal(ItemsGame.Def("stoneaxe"), crafted.Single().Recipe.Result.Item);
            Assert.Equal(CraftingSource.Inventory, crafted.Single().Source);
            Assert.Equal(1, InventoryController.GetTotalItemCount(ItemsGame.Def("stoneaxe")));
            Assert.Equal(1, InventoryController.GetTotalItemCount(ItemsGame.Def("stick")));
            Assert.Equal(0, InventoryController.GetTotalItemCount(ItemsGame.Def("stone")));
            Assert.Equal(95f, ItemsGame.Energy);

            // Without the ingredients the hold does not start.
            HoldCraftButton(scene);
            Assert.Single(crafted);

            // Unlocking the tier-1 recipe lists it and marks it new.
            ItemsController.SetCurrentTier(1);
            CommandController.Execute("unlockrecipe torch");
            Click(scene.Tabs[3], "mainButton");
            Assert.Equal(2, ShownRecipes(scene));
            Assert.True(EquipmentViewController.HasNotification(EquipmentPanel.Crafting));
        }

        [Fact]
        public void CraftFree_CraftsWithoutIngredients_AndCostsNoEnergy()
        {
            CraftingScene scene = OpenCrafting();
            Click(scene.Tabs[3], "mainButton");
            Click(scene.Recipes[0], "mainButton");

            HoldCraftButton(scene);
            Assert.Equal(0, InventoryController.GetTotalItemCount(ItemsGame.Def("stoneaxe")));

            CommandController.Execute("craftfree");
            HoldCraftButton(scene);
            CommandController.Execute("craftfree");

            Assert.Equal(1, InventoryController.GetTotalItemCount(ItemsGame.Def("stoneaxe")));
            Assert.Equal(100f, ItemsGame.Energy);
            Assert.Equal(new[] { "Crafting is now free.", "> craftfree", "Crafting is no longer free." }, CommandController.Scrollback.TakeLast(3));
        }

        [Fact]
        public void CraftingTable_OpensTheCraftingPanel_WhereTableRecipesCanBeCrafted()
        {
            CraftingTableView table = null;
            ItemsGame.LoadScene(() =>
            {
                table = ItemsGame.Add<CraftingTableView>();
                ItemsGame.AddInteractablesIndicator();
            });
            CraftingTableViewController.Init(ALVETRO.BaseSettings<CraftingBaseSettings, CraftingSettings>.Settings);
            int opened = 0;
            CraftingTableViewController.CraftingTableInteractedWith.AddVoidListener(() => opened++);

            InteractablesController.PerformInteractionWithObject(new InteractionContext { target = table.transform });

            Assert.Equal(1, opened);
        }

        [Fact]
        public void TableRecipes_CraftOnlyWhenThePanelIsOpenedAtACraftingTable()
        {
            ItemsController.SetCurrentTier(1);
            CommandController.Execute("unlockrecipe furhat");
            InventoryController.TryAddItemsToStorage(ItemsGame.NewItem("stick"), out _, 2);
            InventoryController.TryAddItemsToStorage(ItemsGame.NewItem("rawmeat"), out _, 4);

            CraftingScene scene = OpenCrafting(EquipmentViewSource.Inventory);
            Click(scene.Tabs[2], "mainButton");
            Click(scene.Recipes[0], "mainButton");
            HoldCraftButton(scene);
            Assert.Equal(0, InventoryController.GetTotalItemCount(ItemsGame.Def("furhat")));

            EquipmentViewController.ClosePopup();
            EquipmentViewController.OpenPopup(EquipmentViewSource.CraftingTable, new HashSet<EquipmentPanel> { EquipmentPanel.Inventory, EquipmentPanel.Crafting }, EquipmentPanel.Crafting);
            Click(scene.Tabs[2], "mainButton");
            Click(scene.Recipes[0], "mainButton");
            HoldCraftButton(scene);
            Assert.Equal(1, InventoryController.GetTotalItemCount(ItemsGame.Def("furhat")));
        }

        // Cooking --------------------------------------------------------------------------------

        private sealed class CookingScene
        {
            public CookingPopup Popup;
            public CookingRecipeThumbnail[] Recipes;
            public Transform Player;
        }

        /// <summary>
        /// The cooking popup and VFX as the main scene holds them, cooking started as
        /// MainSceneDispatcher.Start does, with the wiring of PlayerDependencyInjector.Init.
        /// </summary>
        private static CookingScene StartCooking()
        {
            var scene = new CookingScene();
            ItemsGame.LoadScene(() =>
            {
                scene.Popup = ItemsGame.Add<CookingPopup>();
                scene.Recipes = Enumerable.Range(0, 2).Select(_ => ItemsGame.Add<CookingRecipeThumbnail>()).ToArray();
                ItemsGame.SetField(scene.Popup, "recipeThumbnails", scene.Recipes);
                ItemsGame.SetField(scene.Popup, "recipeNavigationGraphGenerator", ItemsGame.NavigationGrid(scene.Recipes));
                CookingRecipeView recipeView = ItemsGame.Add<CookingRecipeView>();
                ItemsGame.SetField(scene.Popup, "recipeView", recipeView);
                var cookButton = ItemsGame.Add<UnityEngine.UI.Button>();
                cookButton.targetGraphic = ItemsGame.Add<UnityEngine.UI.Image>();
                ItemsGame.SetField(recipeView, "craftButton", cookButton);
                ItemsGame.Add<CookingVFXView>();
                scene.Player = new GameObject("Player").transform;
                ItemsGame.AddInteractablesIndicator();
            });
            // The campfire prefab's fire mesh, which building placement measures.
            ItemsGame.Asset<CookingSpotType>("CampfireSpotType").Prefab.gameObject.AddComponent<MeshRenderer>();
            CookingController.SetDependencyInterface(new CookingController.DependencyInterface
            {
                GetAvailableItemsCount = InventoryController.GetItemCountInStorage,
                RemoveItems = InventoryController.TryRemoveItemFromStorage,
                AddItems = ItemsGame.AddOrDropItems,
            });
            BuildingController.Init(ALVETRO.BaseSettings<BuildingBaseSettings, BuildingSettings>.Settings);
            CookingController.Init(ALVETRO.BaseSettings<CookingBaseSettings, CookingSettings>.Settings);
            CookingViewController.Init();
            MIVEREX.Time.GameTimeController.Init(null);
            MIVEREX.Time.GameTimeController.StartTimer();
            Engine.Frame(ItemsGame.FRAME);
            return scene;
        }

        /// <summary>
        /// The frames as MainSceneDispatcher runs cooking.
        /// </summary>
        private static void RunCooking(float seconds)
        {
            for (float t = 0f; t < seconds; t += ItemsGame.FRAME)
            {
                Engine.Frame(ItemsGame.FRAME);
                MIVEREX.Time.GameTimeController.UpdateGameTime();
                CookingController.Update();
                CookingViewController.Update();
                CookingController.LateUpdate();
            }
        }

        private static Transform PlaceCampfire(CookingScene scene)
        {
            GameObject campfire = BuildingController.StartBuildingPlacement(ItemsGame.Def("campfire"), scene.Player);
            BuildingController.PlaceCurrentBuilding();
            return campfire.transform;
        }

        private static void HoldCookButton(CookingScene scene)
        {
            var cookButton = ItemsGame.Field<ALVETRO.ButtonEventsHandler>(scene.Popup, "buttonEventsEventHandler");
            cookButton.OnPointerDown(new PointerEventData(null));
            RunCooking(CookingController.Settings.CookHoldDuration + 0.1f);
            cookButton.OnPointerUp(new PointerEventData(null));
        }

        [Fact]
        public void Campfire_IsPlaced_Fuelled_CooksAMeal_AndBurnsOut()
        {
            CookingScene scene = StartCooking();
            InventoryController.TryAddItemsToStorage(ItemsGame.NewItem("stick"), out _, 2);
            InventoryController.TryAddItemsToStorage(ItemsGame.NewItem("rawmeat"), out _, 1);
            var burnouts = new List<CookingSpotType>();
            CookingController.OnCookingSpotBurnout.AddListener((_, type) => burnouts.Add(type));

            Transform campfire = PlaceCampfire(scene);
            InteractablesController.PerformInteractionWithObject(new InteractionContext { target = campfire });
            Assert.True(scene.Popup.IsOpen);
            Assert.Equal(120f, scene.Popup.CurrentCookingSpotUsed.ActiveTimeRemaining);

            RunCooking(40f);
            Assert.Equal(80f, scene.Popup.CurrentCookingSpotUsed.ActiveTimeRemaining, 0);
            ItemsGame.Field<UnityEngine.UI.Button>(scene.Popup, "addFuelButton").onClick.Invoke();
            Assert.Equal(110f, scene.Popup.CurrentCookingSpotUsed.ActiveTimeRemaining, 0);
            Assert.Equal(1, InventoryController.GetItemCountInStorage(ItemsGame.Def("stick")));

            ItemsGame.Field<UnityEngine.UI.Button>(scene.Recipes[0], "mainButton").onClick.Invoke();
            HoldCookButton(scene);
            Assert.Equal(1, InventoryController.GetItemCountInStorage(ItemsGame.Def("cookedmeat")));
            Assert.Equal(0, InventoryController.GetItemCountInStorage(ItemsGame.Def("rawmeat")));

            MIVEREX.Time.GameTimeController.SetTimeScale(100f);
            RunCooking(1.2f);
            Assert.Equal(new[] { ItemsGame.Asset<CookingSpotType>("CampfireSpotType") }, burnouts);
            Assert.False(scene.Popup.IsOpen);
            Assert.False(campfire.gameObject.activeSelf);
        }

        [Fact]
        public void CookFree_CooksWithoutIngredients()
        {
            CookingScene scene = StartCooking();
            InteractablesController.PerformInteractionWithObject(new InteractionContext { target = PlaceCampfire(scene) });
            ItemsGame.Field<UnityEngine.UI.Button>(scene.Recipes[0], "mainButton").onClick.Invoke();

            HoldCookButton(scene);
            Assert.Equal(0, InventoryController.GetItemCountInStorage(ItemsGame.Def("cookedmeat")));

            CommandController.Execute("cookfree");
            HoldCookButton(scene);
            CommandController.Execute("cookfree");

            Assert.Equal(1, InventoryController.GetItemCountInStorage(ItemsGame.Def("cookedmeat")));
            Assert.Equal(new[] { "Cooking is now free.", "Cooking is now not free." }, CommandController.Scrollback.Where(l => l.StartsWith("Cooking")).TakeLast(2));
        }

        [Fact]
        public void PlacedCampfire_SurvivesSaveAndLoad_WithItsFuel()
        {
            CookingScene scene = StartCooking();
            Transform campfire = PlaceCampfire(scene);
            campfire.position = new Vector3(4f, 0f, 2f);
            RunCooking(20f);
            SaveLoadingController.SaveAllModules();
            string saveFolder = Engine.PersistentDataPath;
            CookingController.Deinit();
            ItemsGame.Shutdown();

            ItemsGame.Boot(saveFolder);
            scene = StartCooking();
            RunCooking(ItemsGame.FRAME);

            CookingSpotView restored = UnityEngine.Object.FindObjectsByType<CookingSpotView>(FindObjectsSortMode.None).Single();
            Assert.Equal(new Vector3(4f, 0f, 2f), restored.transform.position);
            InteractablesController.PerformInteractionWithObject(new InteractionContext { target = restored.transform });
            Assert.Equal(100f, scene.Popup.CurrentCookingSpotUsed.ActiveTimeRemaining, 0);
        }

        // Tiers ----------------------------------------------------------------------------------

        [Fact]
        public void TierPopup_HoldingAnUnlockableRecipe_UnlocksIt_AndSpendsItsExp()
        {
            TiersPopup popup = null;
            ItemsGame.LoadScene(() => popup = ItemsGame.Add<TiersPopup>());
            TiersViewController.Init();
            CurrencyController.AddCurrency(CurrencyType.Exp, 12);
            Engine.Frame(ItemsGame.FRAME);
            ItemsController.IncreaseCurrentTier();
            TiersViewController.OpenPopup();
            var views = ItemsGame.Field<List<TierItemView>>(popup, "_allViews");
            TierItemView View(string instance) => views.Single(v => v.Recipe.Instance == instance);

            Assert.Equal(new[] { "Torch", "Fur Hat", "Herb Stew", "Leather Gloves" }, views.Select(v => v.Recipe.Instance));
            Assert.Equal(TierItemState.AvailableToUnlock, View("Torch").State);
            Assert.Equal(TierItemState.Locked, View("Leather Gloves").State);

            View("Torch").OnPointerDown();
            Engine.Run(ItemsController.Settings.UnlockTierItemButtonTriggerTime + ItemsController.Settings.UnlockTierItemButtonHoldTime + 0.1f);
            View("Torch").OnPointerUp();

            Assert.True(ItemsController.HasUnlockedRecipe(View("Torch").Recipe));
            Assert.Equal(2, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
            Assert.Equal(TierItemState.Unlocked, View("Torch").State);
            Assert.Equal(TierItemState.UnavailableToUnlock, View("Fur Hat").State);
            Assert.True(ItemsGame.Field<TierRecipeUnlockedPopup>(popup, "recipeUnlockedPopup").IsOpen);

            // Letting go before the hold is full unlocks nothing.
            CurrencyController.AddCurrency(CurrencyType.Exp, 10);
            View("Fur Hat").OnPointerDown();
            Engine.Run(0.5f);
            View("Fur Hat").OnPointerUp();
            Engine.Run(1.5f);
            Assert.False(ItemsController.HasUnlockedRecipe(View("Fur Hat").Recipe));
            Assert.Equal(12, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
        }

        [Fact]
        public void TierTooltip_ShowsWarmthAndDurability_ForClothingOnly()
        {
            TiersPopup popup = null;
            ItemsGame.LoadScene(() => popup = ItemsGame.Add<TiersPopup>());
            TiersViewController.Init();
            Engine.Frame(ItemsGame.FRAME);
            var tooltip = ItemsGame.Field<TierTooltipView>(popup, "tooltipView");
            var warmth = ItemsGame.Field<WarmthIndicator>(tooltip, "warmthIndicator");
            TierItemView anyView = ItemsGame.Field<List<TierItemView>>(popup, "_allViews")[0];

            tooltip.SetContent(anyView, ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Stone Axe"));
            Assert.False(warmth.gameObject.activeSelf);

            tooltip.SetContent(anyView, ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Fur Hat"));
            Assert.True(warmth.gameObject.activeSelf);
            Assert.Equal("+5°C", ItemsGame.Field<TMPro.TextMeshProUGUI>(warmth, "temperatureText").text);
            Assert.True(ItemsGame.Field<DurabilityPointsView>(tooltip, "durabilityPointsView").gameObject.activeSelf);
        }

        // Equipment popup ------------------------------------------------------------------------

        [Fact]
        public void EquipmentPopup_OpensTheAskedPanel_AndShowsPanelBadges()
        {
            EquipmentPopup.EquipmentPanelParent[] parents = null;
            ItemsGame.LoadScene(() =>
            {
                EquipmentPopup popup = ItemsGame.Add<EquipmentPopup>();
                parents = new[] { EquipmentPanel.Inventory, EquipmentPanel.Crafting }.Select(panel => new EquipmentPopup.EquipmentPanelParent
                {
                    panel = panel,
                    panelParent = new GameObject(panel.ToString()),
                    tabButton = ItemsGame.Add<EquipmentTabButtonView>(),
                }).ToArray();
                ItemsGame.SetField(popup, "panelParents", parents);
            });
            EquipmentViewController.Init(Asset<EquipmentBaseSettings>().Settings);
            var opened = new List<string>();
            bool craftingHasNews = false;
            EquipmentViewController.RegisterPanelHandler(EquipmentPanel.Inventory, new EquipmentViewController.EquipmentPanelHandler
            {
                OnOpen = () => opened.Add("inventory"),
            });
            EquipmentViewController.RegisterPanelHandler(EquipmentPanel.Crafting, new EquipmentViewController.EquipmentPanelHandler
            {
                OnOpen = () => opened.Add("crafting"),
                CheckNotifications = () => craftingHasNews,
            });

            EquipmentViewController.OpenPopup(EquipmentViewSource.CraftingTable,
                new HashSet<EquipmentPanel> { EquipmentPanel.Inventory, EquipmentPanel.Crafting }, EquipmentPanel.Crafting);

            Assert.Equal(new[] { "crafting" }, opened);
            Assert.Equal(EquipmentViewSource.CraftingTable, EquipmentViewController.Source);
            Assert.True(parents[1].panelParent.activeSelf);
            Assert.False(parents[0].panelParent.activeSelf);
            Assert.True(MIVEREX.Time.GameTimeController.ModuleState.GamePaused);
            Assert.False(EquipmentViewController.HasAnyNotification());

            craftingHasNews = true;
            EquipmentViewController.RefreshView();
            Assert.True(EquipmentViewController.HasNotification(EquipmentPanel.Crafting));
            Assert.True(ItemsGame.Field<GameObject>(parents[1].tabButton, "notificationIcon").activeSelf);

            EquipmentViewController.ClosePopup();
            Assert.False(parents[1].panelParent.activeSelf);
        }

        private static T Asset<T>() where T : ScriptableObject => ItemsGame.Asset<T>(typeof(T).Name);
    }
}
