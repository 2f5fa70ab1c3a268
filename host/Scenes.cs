using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ALVETRO;
using ALVETRO.DevTools;
using ALVETRO.DevTools.CommandLine;
using ALVETRO.FloatingText;
using Animancer;
using Cinemachine;
using MIVEREX;
using MIVEREX.CameraSystem;
using MIVEREX.CombatTutorial;
using MIVEREX.Cooking;
using MIVEREX.Currency;
using MIVEREX.CustomLighting;
using MIVEREX.Crafting;
using MIVEREX.Cutscene;
using MIVEREX.DayNightCycle;
using MIVEREX.DayNightCycle.SleepingSpots;
using MIVEREX.DeathScreen;
using MIVEREX.DeliveryPoints;
using MIVEREX.DialogueSystemWrapper;
using MIVEREX.Equipment;
using MIVEREX.EscapeMenu;
using MIVEREX.GameSettings;
using MIVEREX.Hints;
using MIVEREX.Interactables;
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.Items.Clothes;
using MIVEREX.Items.Tiers;
using MIVEREX.Journal;
using MIVEREX.Lootables;
using MIVEREX.MainMenu;
using MIVEREX.Map;
using MIVEREX.Notifications;
using MIVEREX.Player;
using MIVEREX.PlayerTemperature;
using MIVEREX.Quests;
using MIVEREX.Regions;
using MIVEREX.SaveLoading;
using MIVEREX.SceneManagement;
using MIVEREX.SurvivedStreak;
using MIVEREX.Temperature;
using MIVEREX.VisualUtilities;
using Modules.Player;
using Newtonsoft.Json.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.StandIn;
using UnityEngine.UI;
using WalkManifold;

namespace MIVEREXHost
{
    /// <summary>
    /// The game's scenes as Unity would hold them: the boot object, and the scenes the code loads by
    /// name, each with only the root objects the start path looks up and cannot run without.
    /// </summary>
    public static class Scenes
    {
        public const string Main = "Main";
        public const string MainMenu = "MainMenu";

        /// <summary>
        /// Registers the scenes; placeInMain adds objects to the main scene as a level holds them
        /// (the tests place the world objects they act on).
        /// </summary>
        public static void Register(Action placeInMain = null)
        {
            Engine.RegisterScene(Main, () =>
            {
                BuildMain();
                placeInMain?.Invoke();
            });
            // Loaded by name at the end of the game; nothing in it is looked up.
            Engine.RegisterScene(MainMenu, () => { });
        }

        /// <summary>
        /// The first scene's object: GlobalDispatcher, kept across loads, with the screen fade the
        /// main scene uses.
        /// </summary>
        public static GlobalDispatcher CreateBootObject()
        {
            var boot = new GameObject(nameof(GlobalDispatcher));
            boot.AddComponent<DontDestroyOnLoad>();
            var fade = new GameObject(nameof(FadeViewController));
            fade.transform.SetParent(boot.transform, false);
            fade.AddComponent<CanvasGroup>();
            fade.AddComponent<FadeViewController>();
            return boot.AddComponent<GlobalDispatcher>();
        }

        private static void BuildMain()
        {
            Add<MainSceneDispatcher>(dispatcher => SetFieldsFromData(dispatcher, nameof(MainSceneDispatcher)));
            Add<CommandLineView>();
            Add<StartGamePopup>(popup => popup.gameObject.SetActive(false));

            Add<MainCamera>(camera =>
            {
                camera.gameObject.tag = "MainCamera";
                camera.gameObject.AddComponent<Camera>();
            });
            // The rig over the player, looking down on it.
            Add<CinemachineVirtualCamera>(rig =>
            {
                rig.FollowOffset = new Vector3(0f, 15f, -12f);
                rig.transform.rotation = Quaternion.Euler(50f, 0f, 0f);
            });
            Add<UnityEngine.EventSystems.EventSystem>();

            Add<PlayerView>(player =>
            {
                player.gameObject.tag = "Player";
                player.gameObject.AddComponent<ManifoldCharacterController>();
                player.gameObject.AddComponent<CharacterStateController>();
                // The body the area triggers see (they check its "Player" tag), on the layer of the
                // character's parts (CharacterStateController), which building placement does not test.
                player.gameObject.AddComponent<BoxCollider>();
                player.gameObject.layer = LayerMask.NameToLayer("Character");
                PlayerParts(player);
            });
            Add<PlayerSpawnPoint>(spawn => Set(spawn, "<IsDefault>k__BackingField", true));
            // Each need's bar with two down and two up arrows (the change-rate stages reach -2 and 2).
            foreach (PlayerNeed need in Enum.GetValues(typeof(PlayerNeed)))
                Add<PlayerNeedView>(view =>
                {
                    Set(view, "correspondingPlayerNeed", need);
                    foreach (string arrows in new[] { "negativeChangeRateIndicators", "positiveChangeRateIndicators" })
                        Set(view, arrows, Array.ConvertAll(Children<RectTransform>(view, 2), arrow => arrow.gameObject));
                });
            Add<PlayerHealthBarView>();
            Add<PlayerStaminaBarView>();
            Add<PlayerTemperatureStateView>();
            Add<SnowstormView>(view => Set(view, "particleSystems", Children<ParticleSystem>(view, 1)));
            Add<DayNightCycleView>();
            // The scene's lights: the sun on, the interior light off until the player goes in.
            Add<CustomLightingView>(view =>
            {
                Light[] lights = Children<Light>(view, 2);
                Set(view, "globalLight", lights[0]);
                Set(view, "interiorLight", lights[1]);
                lights[1].enabled = false;
            });
            Add<PlayerDeadBodyView>();

            // The tracker's rows, an icon and a have/need count each.
            Add<RequiredItemsTrackingView>(view =>
            {
                Set(view, "itemIcons", new List<Image>(Children<Image>(view, 4)));
                Set(view, "itemCountTexts", new List<TMPro.TMP_Text>(Children<TMPro.TextMeshProUGUI>(view, 4)));
            });
            Add<SaveLoadingView>();
            Add<FloatingTextController>(controller => Set(controller, "floatingTextView", Children<FloatingTextView>(controller, 1)[0]));
            // The settings window's eight rows in their on-screen order, each with its selector.
            Add<GameSettingsPopup>(popup =>
            {
                foreach (string row in new[] { "languageView", "resolutionView", "vsyncView", "frameLimiterView", "screenModeView" })
                    Set(popup, row, Row<DiscreteOptionView, OptionSelector>(popup, "optionSelector"));
                foreach (string row in new[] { "masterVolumeView", "musicVolumeView", "sfxVolumeView" })
                    Set(popup, row, Row<SliderOptionView, SliderSelector>(popup, "sliderSelector"));
            });
            // The pool of dropped item views, hidden until an item drops (DroppedItemsViewController's capacity).
            for (int i = 0; i < 128; i++)
                Add<DroppedItemView>(view => view.gameObject.SetActive(false));
            InventorySettings inventory = Addressables.LoadAssetAsync<InventoryBaseSettings>(nameof(InventoryBaseSettings)).WaitForCompletion().InventorySettings;
            int containerCapacity = BaseSettings<LootableBaseSettings, LootablesSettings>.Settings.DefaultContainerItemCapacity;
            Add<InventoryPopup>(popup =>
            {
                Slots(popup, "storageSlots", "storageGraphGenerator", inventory.InventorySlotCount, new Vector2(1000f, 600f));
                // One slot view per equipment slot (InventoryController's six).
                Slots(popup, "equipmentSlots", "equipmentGraphGenerator", 6, new Vector2(400f, 600f));
                // The body picture: an image a clothing slot (the slots of InventorySettings' default pictures).
                Set(popup, "equipmentSlotsRepresentations", Array.ConvertAll(new[] { ItemTargetSlot.Head, ItemTargetSlot.Body, ItemTargetSlot.Feet, ItemTargetSlot.Hands, ItemTargetSlot.Legs },
                    slot => new EquipmentSlotRepresentation { targetSlot = slot, image = Children<Image>(popup, 1)[0] }));
                Set(popup, "itemInfoPanelView", ItemInfoPanel(popup));
            });
            Add<HUDToolView>();
            Add<QuickAccessView>(view => Slots(view, "itemSlots", null, inventory.QuickAccessSlotIndices.Count, new Vector2(860f, 100f)));
            Add<LootablePopup>(popup =>
            {
                Slots(popup, "containerSlots", "containerGraphGenerator", containerCapacity, new Vector2(400f, 600f));
                Slots(popup, "storageSlots", "storageGraphGenerator", inventory.InventorySlotCount, new Vector2(1000f, 600f));
                // The item info panels: index 0 for the container's items, 1 for the bag's.
                Set(popup, "itemInfoPanelViews", new List<ItemInfoPanelView> { ItemInfoPanel(popup), ItemInfoPanel(popup) });
            });
            Add<CraftingPopup>(popup =>
            {
                // Three rows of recipe views, with the navigation graph over them.
                CraftingRecipeListElement[] recipeViews = Children<CraftingRecipeListElement>(popup, 12);
                Grid(recipeViews, new Vector2(600f, 700f));
                Set(popup, "craftingList", recipeViews);
                Set(popup, "recipeNavigationGraphGenerator", Navigation(popup.transform, Array.ConvertAll(recipeViews, view => (RectTransform)view.transform)));
                // A tab for each category, and the selected recipe's ingredient rows, bonus rows and
                // durability points.
                Set(popup, "tabs", Children<CraftingTabView>(popup, 4));
                CraftingRecipeView selected = Children<CraftingRecipeView>(popup, 1)[0];
                Set(selected, "requiredItems", Children<CraftingRequiedItemView>(selected, 4));
                BonusRows(selected, PartObject(selected, "itemBonusesParent"));
                DurabilityPoints(selected, PartObject(selected, "clothingBonusesParent"));
                Set(popup, "selectedRecipe", selected);
            });
            Add<CookingPopup>(popup =>
            {
                // Two rows of recipe thumbnails with the navigation graph over them, and the recipe view
                // with its ingredient rows, its bonus rows and its cook button.
                CookingRecipeThumbnail[] thumbnails = Children<CookingRecipeThumbnail>(popup, 8);
                Grid(thumbnails, new Vector2(600f, 600f));
                Set(popup, "recipeThumbnails", thumbnails);
                Set(popup, "recipeNavigationGraphGenerator", Navigation(popup.transform, Array.ConvertAll(thumbnails, view => (RectTransform)view.transform)));
                CookingRecipeView recipe = Children<CookingRecipeView>(popup, 1)[0];
                Set(recipe, "ingredientViews", Children<CookingIngredientView>(recipe, 3));
                BonusRows(recipe, PartObject(recipe, "itemBonusesParent"));
                Button cook = Children<Button>(recipe, 1)[0];
                cook.targetGraphic = cook.gameObject.AddComponent<Image>();
                Set(recipe, "craftButton", cook);
                Set(popup, "recipeView", recipe);
            });
            Add<CookingVFXView>();
            // The tier panels one under the other, inside the scroll band (400..830 of 1080), each
            // panel's recipes in a row.
            Add<TiersPopup>(popup =>
            {
                RectTransform main = PartObject(popup, "mainGameObject");
                GridLayoutGroup panels = Children<GridLayoutGroup>(main, 1)[0];
                panels.transform.position = new Vector3(600f, 700f, 0f);
                (panels.cellSize, panels.constraintCount) = (new Vector2(400f, 150f), 1);
                Set(popup, "tierPanelViewsParent", panels.transform);
                var panel = (TierPanelView)Placeholders.Create(typeof(TierPanelView), "TierPanelView");
                GridLayoutGroup recipes = Children<GridLayoutGroup>(panel, 1)[0];
                recipes.constraintCount = 4;
                Set(panel, "itemViewsParent", recipes.transform);
                Set(popup, "tierPanelViewPrefab", panel);
                // The recipe's tooltip: its ingredient rows (as many as the crafting view's), bonus rows
                // and durability points on its inner object.
                TierTooltipView tooltip = Part<TierTooltipView>(popup, "tooltipView", popup);
                RectTransform tooltipMain = PartObject(tooltip, "mainGameObject");
                Set(tooltip, "ingredientViews", new List<TierTooltipIngredientView>(Children<TierTooltipIngredientView>(tooltipMain, 4)));
                BonusRows(tooltip, tooltipMain);
                DurabilityPoints(tooltip, tooltipMain);
            });
            Add<SleepingTimeView>();
            Add<DeathScreen>();
            Add<DeliveryPointPopup>(popup =>
            {
                // A row of required item views (a point asks for up to four items), and the storage
                // grid with the navigation graph over its slots.
                var requiredItems = new GameObject("RequiredItems");
                requiredItems.transform.SetParent(popup.transform, false);
                Set(popup, "requiredItemViews", Children<DeliveryPointRequiredItemView>(requiredItems.transform, 4));
                Slots(popup, "storageItems", "navigationGraphGenerator", inventory.InventorySlotCount, new Vector2(1000f, 600f));
                // The track and untrack buttons, with their images.
                foreach (string button in new[] { "trackButton", "untrackButton" })
                    Set(popup, button, Buttons<AlvetroButton>(popup, 1, 1)[0]);
            });
            // One button a place on the board (QuestsBaseSettings' four columns, three rows).
            Add<QuestBoardPopupView>(board => Set(board, "questBoardButtons", new List<QuestBoardButton>(Buttons<QuestBoardButton>(board, 12, 4))));
            Add<QuestPopupView>();
            Add<NotePopupView>();
            Add<PhotoPopupView>();
            Add<NotesPopupView>(popup => Set(popup, "noteButtons", new List<NoteButton>(Buttons<NoteButton>(popup, 6, 1))));
            Add<PhotosPopupView>(popup => Set(popup, "photoButtons", new List<PhotoButton>(Buttons<PhotoButton>(popup, 6, 3))));
            Add<JournalView>();
            Add<MapPopup>(popup =>
            {
                Image map = Children<Image>(popup, 1)[0];
                map.sprite = new Sprite { name = "Map" };
                Set(popup, "mapVisualsImage", map);
                // A legend row for each point of interest.
                Set(popup, "legendViews", Children<MapLegendElementView>(popup, PointOfInterestDatabase.Points.Count()));
            });
            Add<MapCompassView>();
            // The panels the game registers, each shown by its view's own object, with a tab button each.
            Add<EquipmentPopup>(popup => Set(popup, "panelParents", new[]
            {
                Panel<InventoryPopup>(popup, EquipmentPanel.Inventory), Panel<CraftingPopup>(popup, EquipmentPanel.Crafting),
                Panel<QuestBoardPopupView>(popup, EquipmentPanel.QuestBoard), Panel<JournalView>(popup, EquipmentPanel.Journal), Panel<MapPopup>(popup, EquipmentPanel.Map)
            }));
            Add<NotificationPanel>(panel =>
            {
                // Three slots on top of each other, and a notice view for each.
                RectTransform[] slots = Children<RectTransform>(panel, 3);
                for (int i = 0; i < slots.Length; i++)
                    slots[i].position = new Vector3(0f, 100f * i, 0f);
                Set(panel, "notificationSlots", slots);
                Children<NotificationView>(panel, slots.Length);
            });
            Add<HintView>();
            // The experience counter (targetCurrency's default, Exp) and the streak counter.
            Add<CurrencyStateView>();
            Add<SurvivedStreakView>();
            Add<InteractableIconIndicator>();
            // The prompt's rows: at most two show at once (building's cancel and place).
            Add<InteractableIndicator>(indicator => Set(indicator, "indicatorEntries", new List<InteractableIndicatorEntry>(Children<InteractableIndicatorEntry>(indicator, 2))));
            Add<CutsceneController>();

            // The Dialogue Manager: its database from data/, and the events on the same object, as the
            // conversation events reach only the manager's own object (or a participant's).
            Add<DialogueSystemController>(manager =>
            {
                manager.initialDatabase = Addressables.LoadAssetAsync<DialogueDatabase>("DialogueDatabase").WaitForCompletion();
                manager.gameObject.AddComponent<DialogueSystemEvents>();
            });
            Add<PixelCrushers.DialogueSystem.Wrappers.StandardDialogueUI>(ui =>
            {
                // The response menu, hidden until the player answers, with its buttons (each clicks
                // through its AlvetroButton).
                var menu = Children<PixelCrushers.DialogueSystem.Wrappers.StandardUIMenuPanel>(ui, 1)[0];
                menu.buttons = Array.ConvertAll(Buttons<PixelCrushers.DialogueSystem.Wrappers.StandardUIResponseButton>(menu, 4, 1), button =>
                {
                    Set(button, "alvetroButton", button.gameObject.AddComponent<AlvetroButton>());
                    return (StandardUIResponseButton)button;
                });
                menu.gameObject.SetActive(false);
                // The continue button: its key trigger clicks it on the "Continue" input button.
                var continueButton = Children<CustomUIContinueButtonFastForward>(ui, 1)[0];
                continueButton.continueButton = continueButton.gameObject.AddComponent<Button>();
                continueButton.continueButton.onClick.AddListener(continueButton.OnFastForward);
                continueButton.gameObject.AddComponent<PixelCrushers.DialogueSystem.Wrappers.UIButtonKeyTrigger>().buttonName = "Continue";
            });
            Add<CombatTutorialPopup>(popup =>
            {
                AlvetroButton continueButton = Buttons<AlvetroButton>(popup, 1, 1)[0];
                Set(popup, "continueButton", continueButton);
                Set(popup, "navigationGraphGenerator", Navigation(popup.transform, (RectTransform)continueButton.transform));
            });
            // The endings' screens, hidden until a sequence shows them.
            Add<CreditsPopup>(popup =>
            {
                Set(popup, "canvasGroup", popup.gameObject.AddComponent<CanvasGroup>());
                Set(popup, "logo", Children<Image>(popup, 1)[0]);
                Set(popup, "scrollRect", Children<ScrollRect>(popup, 1)[0]);
                Set(popup, "endLogoImage", Children<Image>(popup, 1)[0]);
                CanvasGroup skipGroup = Children<CanvasGroup>(popup, 1)[0];
                Set(popup, "skipGroup", skipGroup);
                Set(popup, "skipFill", Children<Image>(skipGroup, 1)[0]);
                popup.gameObject.SetActive(false);
            });
            Add<EndGamePopup>(popup =>
            {
                Set(popup, "closeButton", Children<Button>(popup, 1)[0]);
                popup.gameObject.SetActive(false);
            });
        }

        private static void Add<T>(Action<T> setUp = null) where T : Component
        {
            T component = new GameObject(typeof(T).Name).AddComponent<T>();
            setUp?.Invoke(component);
        }

        /// <summary>
        /// A popup's item grid with its slot views, as its prefab holds it: laid out from position,
        /// each view its own hit area; and the navigation graph over them (when navigationField is given).
        /// </summary>
        private static void Slots(Component popup, string gridField, string navigationField, int slots, Vector2 position)
        {
            var grid = new GameObject(gridField).AddComponent<ItemsGridView>();
            grid.transform.SetParent(popup.transform, false);
            ItemStorageView[] views = Children<ItemStorageView>(grid, slots);
            Grid(views, position);
            foreach (ItemStorageView view in views)
                Set(view, "mainRectTransform", view.transform);
            Set(grid, "itemStorageViews", new List<ItemStorageView>(views));
            Set(popup, gridField, grid);
            if (navigationField != null)
                Set(popup, navigationField, Navigation(grid.transform, Array.ConvertAll(views, view => (RectTransform)view.transform)));
        }

        /// <summary>The views a prefab holds under a parent.</summary>
        private static T[] Children<T>(Component parent, int count) where T : Component
        {
            var children = new T[count];
            for (int i = 0; i < count; i++)
            {
                children[i] = new GameObject(typeof(T).Name).AddComponent<T>();
                children[i].transform.SetParent(parent.transform, false);
            }
            return children;
        }

        /// <summary>A view's part under the given parent, set in the view's field.</summary>
        private static T Part<T>(Component view, string field, Component parent) where T : Component
        {
            T part = Children<T>(parent, 1)[0];
            Set(view, field, part);
            return part;
        }

        /// <summary>A view's part object (a GameObject field) under it, holding other parts.</summary>
        private static RectTransform PartObject(Component view, string field)
        {
            RectTransform part = Children<RectTransform>(view, 1)[0];
            Set(view, field, part.gameObject);
            return part;
        }

        /// <summary>
        /// An item info panel under the popup, its parts on its inner object: name, description, bonus
        /// rows, warmth, perk and markers.
        /// </summary>
        private static ItemInfoPanelView ItemInfoPanel(Component popup)
        {
            ItemInfoPanelView info = Children<ItemInfoPanelView>(popup, 1)[0];
            Transform panel = PartObject(info, "mainGameObject");
            Set(info, "itemBonusUndiscoveredView", Children<RectTransform>(panel, 1)[0].gameObject);
            Part<TMPro.TextMeshProUGUI>(info, "itemNameText", panel);
            Part<TMPro.TextMeshProUGUI>(info, "itemDescriptionText", panel);
            Part<Image>(info, "perkInfluenceIcon", panel);
            Part<Image>(info, "brokenImage", panel);
            WarmthIndicator warmth = Part<WarmthIndicator>(info, "warmthIndicator", panel);
            Part<TMPro.TextMeshProUGUI>(warmth, "temperatureText", warmth);
            Part<Image>(warmth, "typeIcon", warmth);
            ItemPerkView perk = Part<ItemPerkView>(info, "itemPerkView", panel);
            Set(perk, "mainGameObject", perk.gameObject);
            Part<TMPro.TextMeshProUGUI>(perk, "descriptionText", perk);
            BonusRows(info, panel);
            return info;
        }

        /// <summary>A view's four bonus rows under parent, each with its icon and amount text.</summary>
        private static void BonusRows(Component view, Component parent)
        {
            ItemBonusView[] bonuses = Children<ItemBonusView>(parent, 4);
            foreach (ItemBonusView bonus in bonuses)
            {
                Part<Image>(bonus, "iconImage", bonus);
                Part<TMPro.TextMeshProUGUI>(bonus, "amountText", bonus);
            }
            Set(view, "itemBonusViews", new List<ItemBonusView>(bonuses));
        }

        /// <summary>A view's durability row under parent: a point image for each of ItemsSettings' points.</summary>
        private static void DurabilityPoints(Component view, Component parent)
        {
            DurabilityPointsView row = Part<DurabilityPointsView>(view, "durabilityPointsView", parent);
            int points = Addressables.LoadAssetAsync<ItemsSettings>(nameof(ItemsSettings)).WaitForCompletion().MaxDurabilityPoints;
            Set(row, "points", new List<Image>(Children<Image>(row, points)));
        }

        /// <summary>A popup's navigation graph over the given nodes.</summary>
        private static NavigationGraphGenerator Navigation(Transform parent, params RectTransform[] nodes)
        {
            var generator = new GameObject(nameof(NavigationGraphGenerator)).AddComponent<NavigationGraphGenerator>();
            generator.transform.SetParent(parent, false);
            Set(generator, "nodeRects", nodes);
            return generator;
        }

        /// <summary>
        /// The serialized fields the scene sets on an object, from data/&lt;name&gt;.json: each
        /// field holds the address of an asset.
        /// </summary>
        private static void SetFieldsFromData(Component target, string name)
        {
            JObject fields = JObject.Parse(File.ReadAllText(Path.Combine(Engine.DataPath, name + ".json")));
            foreach (JProperty field in fields.Properties())
                Set(target, field.Name, Addressables.LoadAssetAsync<ScriptableObject>((string)field.Value).WaitForCompletion());
        }

        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>A panel of the equipment popup: the panel's view, and its tab button under the popup.</summary>
        private static EquipmentPopup.EquipmentPanelParent Panel<T>(EquipmentPopup popup, EquipmentPanel panel) where T : Component =>
            new EquipmentPopup.EquipmentPanelParent { panel = panel, panelParent = UnityEngine.Object.FindAnyObjectByType<T>().gameObject, tabButton = Children<EquipmentTabButtonView>(popup, 1)[0] };

        /// <summary>Views laid out on screen in rows of four cells of 100 x 100, the first at position.</summary>
        private static void Grid(Component[] views, Vector2 position)
        {
            for (int i = 0; i < views.Length; i++)
                views[i].transform.position = new Vector3(position.x + i % 4 * 100f, position.y - i / 4 * 100f, 0f);
        }

        /// <summary>A settings row under the window, with its selector under it.</summary>
        private static TRow Row<TRow, TSelector>(Component window, string selectorField) where TRow : Component where TSelector : Component
        {
            TRow row = Children<TRow>(window, 1)[0];
            Set(row, selectorField, Children<TSelector>(row, 1)[0]);
            return row;
        }

        /// <summary>
        /// A popup's buttons as its prefab lays them out, each with its rect and image: a grid of
        /// the given columns, row after row.
        /// </summary>
        private static T[] Buttons<T>(Component parent, int count, int columns) where T : Component
        {
            var buttons = new T[count];
            for (int i = 0; i < count; i++)
            {
                var button = new GameObject(typeof(T).Name);
                button.transform.SetParent(parent.transform, false);
                button.AddComponent<RectTransform>().position = new Vector3(i % columns * 200f, -(i / columns) * 100f, 0f);
                button.AddComponent<Image>();
                buttons[i] = button.AddComponent<T>();
            }
            return buttons;
        }

        /// <summary>
        /// The player prefab's parts: the animated model, which relays its clips' events, with the feet and
        /// the footprint the steps leave; the character's light; the character's own idle, walking and attack
        /// clips (those of the player's animation settings) and its clothes, hidden until worn, over the bare
        /// look of each clothing category.
        /// </summary>
        private static void PlayerParts(PlayerView player)
        {
            AnimancerComponent model = Children<AnimancerComponent>(player, 1)[0];
            model.gameObject.AddComponent<PlayerAnimationEventsHandler>();
            Set(player, "animator", model);
            Set(player, "feetTransform", Array.ConvertAll(new[] { -0.15f, 0.15f }, x =>
            {
                Transform foot = new GameObject("Foot").transform;
                foot.SetParent(model.transform, false);
                foot.localPosition = new Vector3(x, 0f, 0f);
                return foot;
            }));
            var footprint = (FootprintDecalView)Placeholders.Create(typeof(FootprintDecalView), "FootprintDecal");
            Set(footprint, "baseOpacity", 1f);
            Set(player, "footprintDecalView", footprint);

            Set(player.gameObject.AddComponent<PlayerLightController>(), "characterLight", Children<Light>(player, 1)[0]);

            var character = player.GetComponent<CharacterStateController>();
            var clips = BaseSettings<PlayerVisualBaseSettings, PlayerVisualSettings>.Settings.PlayerAnimationStateSettings;
            AnimationClip Clip(PlayerState state) => clips.First(setting => setting.CorrespondingState == state).Clip;
            Set(character, "defaultState", new CharacterStateController.CharacterState
            {
                stateName = "Default",
                stateSpecificObjects = new List<GameObject>(),
                idleAnimation = Clip(PlayerState.Idle),
                walkingAnimation = Clip(PlayerState.Walking)
            });
            Set(character, "attackAnimations", new List<AnimationClip> { Clip(PlayerState.Attack) });
            Set(character, "clothesObjects", ClothesDatabase.Clothes.Select(clothes =>
            {
                SkinnedMeshRenderer worn = Children<SkinnedMeshRenderer>(model, 1)[0];
                worn.enabled = false;
                return new CharacterStateController.ClothesObject { targetItem = clothes.Definition, renderer = worn };
            }).ToList());
            Set(character, "defaultObjects", Enumerable.Range(0, ItemDatabase.GetItemSubtypeNamesForType(ItemType.Clothes).Count).Select(category => new CharacterStateController.ClothesSubtypeObject
            {
                targetItemSubtype = new ItemSubtypeDefinition(ItemType.Clothes, category),
                renderer = Children<SkinnedMeshRenderer>(model, 1)[0]
            }).ToList());
        }
    }
}
