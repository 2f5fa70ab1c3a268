/*
 * Runs the crafting panel of the equipment screen. Init registers input, open, close and
 * notification callbacks with EquipmentViewController and sets a "new" flag to false for each
 * recipe result item. Opening a category rebuilds the recipe grid from that category's unlocked
 * recipes. Selecting a slot fills the detail view and shows the craft button. Crafting works by
 * holding: a button press or the secondary action starts a coroutine that fills the glyph and,
 * when the time runs out, asks the detail view to craft, which calls back into OnCraft.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.DeliveryPoints;
using MIVEREX.Equipment;
using MIVEREX.Interactables;
using MIVEREX.Items;
using MIVEREX.Localization;
using MIVEREX.Sound;
using MIVEREX.SaveLoading;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MIVEREX.Crafting
{
    using Time = UnityEngine.Time;
    public class CraftingPopup : MonoBehaviour
    {
        /// <summary>
        /// Number of grid columns; the scroll snapping turns slot indices into rows with it, e.g.
        /// slot 9 is row 2.
        /// </summary>
        private const int VIEWS_PER_ROW = 4;

        /// <summary>
        /// Tab i is bound to _tabCategories[i] in Init, so there can be at most four tabs.
        /// </summary>
        [SerializeField] private CraftingTabView[] tabs;

        [SerializeField] private CraftingRecipeListElement[] craftingList;

        [SerializeField] private CraftingRecipeView selectedRecipe;

        [SerializeField] private ScrollRect recipeScrollRect;

        [SerializeField] private NavigationGraphGenerator recipeNavigationGraphGenerator;

        [SerializeField] private GlyphUIView craftGlyph;

        [SerializeField] private ButtonEventsHandler buttonEventsEventHandler;

        private Coroutine _holdToCraftRoutine;

        private NavigationGraph _recipeNavigationGraph;

        /// <summary>
        /// Reused buffer for the ingredient rows; it is cleared and refilled on each selection and
        /// handed to the detail view, which reads it only inside SetData.
        /// </summary>
        private readonly List<CraftingRequiredItemViewData>
            _requiredItemsData = new(capacity: 8);

        private ItemRecipeCategory _latestSelectedCategory = ItemRecipeCategory.Structures;
        /// <summary>
        /// Index into the current category's full recipe list, locked recipes included; -1 means
        /// nothing is selected.
        /// </summary>
        private int _selectedRecipeID = -1;
        /// <summary>
        /// Count of slots shown by the last rebuild; HandleInput uses it to jump to the last slot.
        /// </summary>
        private int _totalViews;

        private readonly List<ItemRecipeCategory> _tabCategories = new()
        {
            ItemRecipeCategory.Structures,
            ItemRecipeCategory.Misc,
            ItemRecipeCategory.Apparel,
            ItemRecipeCategory.Items,
        };

        /// <summary>
        /// Keyed by recipe result item, so recipes with the same result share one flag;
        /// UpdateTabNewIndicator reads it by indexer, which throws KeyNotFoundException for an item
        /// that was not added in Init.
        /// </summary>
        private readonly Dictionary<ItemDefinition, bool> _newRecipeViewStatus = new();

        #region Crafting Popup
        private void Awake()
        {
            // The two callbacks are the same start and stop used for the secondary action, so
            // pointer and gamepad share one hold-to-craft path.
            buttonEventsEventHandler.Init(StartCrafting, StopCrafting);
        }

        public void Init()
        {
            var panelHandler = new EquipmentViewController.EquipmentPanelHandler
            {
                HandleInput = HandleInput,
                OnOpen = Open,
                OnClose = Close,
                CheckNotifications = IsAnyRecipeNew,
            };

            EquipmentViewController.RegisterPanelHandler(EquipmentPanel.Crafting, panelHandler);

            foreach (ItemRecipe recipe in ItemDatabase.RecipesDatabase.ItemRecipes)
            {
                // TryAdd keeps the first entry when two recipes share a result item, so a
                // duplicate does not throw.
                _newRecipeViewStatus.TryAdd(recipe.Result.Item, false);
            }

            ItemsController.OnRecipeUnlocked.AddListener(OnRecipeUnlocked);

            Close();

            _recipeNavigationGraph = recipeNavigationGraphGenerator.GenerateGraph(OnRecipeViewSelected);

            craftGlyph.SetHoldFillEnabled(true);

            selectedRecipe.Init();

            // -- START: DEFAULT ACTIVE TAB CONFIG -- //
            // Reconfigures the panel so that the active tab is set
            // accordingly and no other is visible
            for (var i = 0; i < tabs.Length; i++)
            {
                tabs[i].Init(i, _tabCategories[i], OnTabSelected);
                UpdateTabNewIndicator(tabs[i]);
            }
            // -- END: DEFAULT ACTIVE TAB CONFIG -- //
            
            // -- START: DEV QOL -- //  
            if (SaveLoadingController.StartingNewSave)
            {
                // This flag is set after the tab loop above, so the tab badges show it at the next
                // RefreshAllTabIndicators, while IsAnyRecipeNew sees it at once.
                ItemRecipe recipe = ItemDatabase.RecipesDatabase.GetItemRecipeByInstance("Stone Axe");
                _newRecipeViewStatus[recipe.Result.Item] = true;
            }
            // -- END: DEV QOL -- //
        }

        private void Open()
        {
            Open(_latestSelectedCategory);
        }

        private void Open(ItemRecipeCategory onCategory)
        {
            // NotSet keeps the stored category: the grid is rebuilt from the last category, and
            // since no tab has NotSet, every tab gets the inactive sprite.
            if(onCategory != ItemRecipeCategory.NotSet)
            {
                _latestSelectedCategory = onCategory;
            }
            
            Refresh(onCategory);
            _recipeNavigationGraph.SelectDefaultNode();
        }

        /// <summary>
        /// Resets the panel for a category without a selection on screen: highlights the matching
        /// tab, cancels any hold, rebuilds the grid and hides the detail view and craft button. It
        /// does not clear _selectedRecipeID, which OnCraft relies on to reselect after crafting.
        /// </summary>
        private void Refresh(ItemRecipeCategory onCategory)
        {
            foreach (var tab in tabs)
            {
                tab.SetBackgroundSprite(tab.Category == onCategory
                    ? CraftingController.Settings.ActiveCategorySprite
                    : CraftingController.Settings.InactiveCategorySprite);
            }

            StopCrafting();
            RefreshThumbnailList();

            selectedRecipe.Hide();

            buttonEventsEventHandler.gameObject.SetActive(false);

            craftGlyph.SetHoldFillAmount(0.0f);
        }

        private void Close()
        {
            craftGlyph.SetHoldFillAmount(0.0f);
            // Clearing the selection keeps RefreshThumbnailList from highlighting the same index
            // in another category.
            _selectedRecipeID = -1;
        }

        private void HandleInput(ControlSchemeMain.DefaultActions actions)
        {
            // This is -1 if the stored category is not a tab category; then the left trigger does
            // nothing and the right one selects tab 0.
            int currentCategoryIndex = _tabCategories.IndexOf(_latestSelectedCategory);

            // Each branch returns, so at most one action runs per frame, in this priority; the
            // triggers stop at the first and last tab instead of wrapping around.
            if (actions.TriggerLeft.WasPressedThisFrame())
            {
                if (currentCategoryIndex > 0)
                {
                    OnTabSelected(currentCategoryIndex - 1);
                }

                return;
            }

            if (actions.TriggerRight.WasPressedThisFrame())
            {
                if (currentCategoryIndex < _tabCategories.Count - 1)
                {
                    OnTabSelected(currentCategoryIndex + 1);
                }

                return;
            }

            if (actions.UIActionSecondary.WasPressedThisFrame())
            {
                StartCrafting();
                return;
            }

            if (actions.UIActionSecondary.WasReleasedThisFrame())
            {
                StopCrafting();
                return;
            }

            var (handled, direction) = _recipeNavigationGraph.HandleInput(actions);

            // When the graph cannot move right, the selection jumps to the last shown slot, e.g.
            // index 5 with 6 slots.
            if (!handled && direction.HasValue && direction.Value == NavigationDirection.Right)
            {
                _recipeNavigationGraph.ForceSelectNode(_totalViews - 1);
            }
        }

        private void StartCrafting()
        {
            if (_holdToCraftRoutine != null || _selectedRecipeID < 0)
            {
                return;
            }
            
            ItemRecipe recipe = ItemDatabase.RecipesDatabase.GetItemRecipesByCategory(_latestSelectedCategory)[_selectedRecipeID];

            // Only a craftable recipe starts the hold; a lack of energy shows a floating message
            // at the button, and any other shortfall does nothing.
            if (CraftingController.CanCraftRecipe(recipe))
            {
                _holdToCraftRoutine = CoroutineUtility.StartRoutine(HoldAndCraftRoutine(CraftingController.Settings.CraftingButtonHoldTime));
            }
            else if (!CraftingController.HasEnoughEnergyToCraft(recipe))
            {
                ALVETRO.FloatingText.FloatingTextController.ShowText(CraftingController.Settings.NotEnoughEnergyMessage, buttonEventsEventHandler.transform.position);
            }
        }

        private void StopCrafting()
        {
            // Also runs from Refresh and at the end of the routine, so the fill is reset and the
            // handle cleared whether the hold finished or was released.
            craftGlyph.SetHoldFillAmount(0.0f);

            CoroutineUtility.StopRoutine(_holdToCraftRoutine);
            _holdToCraftRoutine = null;
        }

        /// <summary>
        /// The fill after each frame is elapsed/duration: with duration 1 and 0.25-second frames it
        /// reads 0.25, 0.5, 0.75, 1, then crafts. An overshooting last frame can push it past 1,
        /// and a duration of 0 or less skips the loop and crafts at once.
        /// </summary>
        private IEnumerator HoldAndCraftRoutine(float duration)
        {
            float timeLeft = duration;

            while (timeLeft > 0.0f)
            {
                timeLeft -= Time.deltaTime;

                // The remap makes sure the fill starts at 0
                float countdownNormalizedValue = (duration - timeLeft) / duration;

                craftGlyph.SetHoldFillAmount(countdownNormalizedValue);
                
                yield return null;
            }

            selectedRecipe.OnCraftClicked();

            // Clears the handle so the next press can start a new hold, also when the detail view
            // refused to craft.
            StopCrafting();
        }
        #endregion

        #region Recipe List & Selected Recipe
        /// <summary>
        /// Fills slots in order with the category's unlocked recipes, skips locked ones and hides
        /// leftover slots. Example: recipes [A locked, B, C locked, D] and 3 slots give slot 0 =
        /// index 1 (B), slot 1 = index 3 (D), slot 2 hidden, and a count of 2.
        /// </summary>
        private void RefreshThumbnailList()
        {
            IReadOnlyList<ItemRecipe> itemRecipesForCategory = ItemDatabase.RecipesDatabase.GetItemRecipesByCategory(_latestSelectedCategory);

            // The first variable is the slot that holds the selected recipe, the second counts the
            // slots shown, and the third walks the category list.
            int activeRecipeViewIndex = -1;
            int validRecipeViewIndex = 0;
            int recipeIndex = 0;
            for (var i = 0; i < craftingList.Length; i++)
            {
                CraftingRecipeListElement craftingElement = craftingList[i];
                //find the next valid recipe index
                for (; recipeIndex < itemRecipesForCategory.Count
                       && !ItemsController.HasUnlockedRecipe(itemRecipesForCategory[recipeIndex])
                       ; recipeIndex++)
                {
                }

                if (recipeIndex < itemRecipesForCategory.Count)
                {
                    ItemRecipe recipe = itemRecipesForCategory[recipeIndex];
                    ItemSettings itemSettings = ItemDatabase.GetItemSettings(recipe.Result.Item);

                    bool canCraft = CraftingController.CanCraftRecipe(recipe);
                    bool isNewRecipeView = _newRecipeViewStatus[recipe.Result.Item];

                    Sprite backgroundSprite;

                    if (recipeIndex == _selectedRecipeID)
                    {
                        activeRecipeViewIndex = i;
                        backgroundSprite =
                            canCraft ? CraftingController.Settings.SelectedCanCraftSlotSprite : CraftingController.Settings.SelectedCantCraftSlotSprite;
                    }
                    else
                    {
                        backgroundSprite = canCraft
                            ? CraftingController.Settings.CanCraftSlotSprite
                            : CraftingController.Settings.CantCraftSlotSprite;
                    }

                    craftingElement.Init(
                        recipeIndex,
                        itemSettings.Icon,
                        backgroundSprite,
                        itemSettings.DisplayName, OnRecipeSelected,
                        isNewRecipeView,
                        recipe.AdvancementLevel >= ItemRecipe.ADVANCEMENT_LEVEL_CRAFTING_TABLE
                    );
                    craftingElement.gameObject.SetActive(true);
                    recipeIndex++;
                    validRecipeViewIndex++;
                }
                else
                {
                    craftingElement.gameObject.SetActive(false);
                }
            }

            // Runs only when the selected recipe is shown and more than 8 slots are filled. With
            // 14 slots there are 4 rows and visibleRowCount is 2. Slot 9 is row 2, which is
            // decremented to 1, so the position is clamped to [0, 0.5]; slot 5 (row 1, then 0) is
            // clamped to [0.5, 1]. The scroll moves only when the current position is outside that
            // band.
            if (activeRecipeViewIndex >= 0 && validRecipeViewIndex > VIEWS_PER_ROW * 2)
            {
                // We have more than two full rows, we need to do some math to start snapping
                int rowCount = Mathf.CeilToInt(validRecipeViewIndex / (float) VIEWS_PER_ROW);
                int visibleRowCount = rowCount - 2;
                int rowIndex = activeRecipeViewIndex / VIEWS_PER_ROW;
                if (rowIndex == 0)
                {
                    recipeScrollRect.verticalNormalizedPosition = 1.0f;
                }
                else if (rowIndex == rowCount)
                {
                    recipeScrollRect.verticalNormalizedPosition = 0.0f;
                }
                else
                {
                    rowIndex--;
                    float valueMax = 1.0f - (1.0f / visibleRowCount) * rowIndex;
                    float valueMin = 1.0f - (1.0f / visibleRowCount) * (rowIndex + 1);
                    recipeScrollRect.verticalNormalizedPosition = Mathf.Clamp(recipeScrollRect.verticalNormalizedPosition, valueMin, valueMax);
                }
            }

            _totalViews = validRecipeViewIndex;
        }

        private void OnTabSelected(int id)
        {
            Close();
            Open(_tabCategories[id]);
        }

        private void OnRecipeViewSelected(int viewIndex)
        {
            // Maps a navigation slot index to the recipe index that the slot was filled with.
            OnRecipeSelected(craftingList[viewIndex].RecipeID);
        }

        private void OnRecipeUnlocked(ItemRecipe recipe)
        {
            // Sets the item's flag even if Init did not add it, then updates every tab badge.
            _newRecipeViewStatus[recipe.Result.Item] = true;
            RefreshAllTabIndicators();

            EquipmentViewController.RefreshView();
        }

        /// <summary>
        /// An out-of-range id, such as -1, clears the selection and leaves the detail view as it
        /// was. A valid id clears that recipe's new flag before the grid is rebuilt, so its badge
        /// disappears in the same pass.
        /// </summary>
        private void OnRecipeSelected(int id)
        {
            _selectedRecipeID = id;

            IReadOnlyList<ItemRecipe> itemRecipesForCategory = ItemDatabase.RecipesDatabase.GetItemRecipesByCategory(_latestSelectedCategory);
            if (_selectedRecipeID < 0 || _selectedRecipeID >= itemRecipesForCategory.Count)
            {
                _selectedRecipeID = -1;
            }
            else
            {
                _newRecipeViewStatus[itemRecipesForCategory[id].Result.Item] = false;
                OnRecipeSelected(itemRecipesForCategory[id]);
            }

            EquipmentViewController.RefreshView();
            RefreshAllTabIndicators();
        }

        /// <summary>
        /// Builds the detail view data. Each ingredient row reads available/wanted, e.g. 3 of 5
        /// gives "3/5" with the insufficient material, while 5 of 5 gets the sufficient one.
        /// </summary>
        private void OnRecipeSelected(ItemRecipe recipe)
        {
            Sprite resultingItemIconSprite = null;
            resultingItemIconSprite = ItemDatabase.GetItemSettings(recipe.Result.Item).Icon;

            string resultingItemName = null;
            resultingItemName = ItemDatabase.GetItemSettings(recipe.Result.Item).DisplayName;

            // Rebuilt so the selected slot gets its selected background and loses its new badge.
            RefreshThumbnailList();

            _requiredItemsData.Clear();

            for (var j = 0; j < recipe.Ingredients.Count; j++)
            {
                ItemRecipeRequirement requirement = recipe.Ingredients[j];

                ItemSettings itemSettings = ItemDatabase.GetItemSettings(requirement.Item);

                Sprite icon = itemSettings.Icon;

                int count =
                    CraftingController.GetAvailableItemsCount(recipe, j);

                int wantedAmount = requirement.Count;

                Material colorMaterial = count >= wantedAmount
                    ? CraftingController.Settings.SufficientItemsTextMaterial
                    : CraftingController.Settings.InsufficientItemsTextMaterial;

                var countData = new CraftingRequiredItemViewData
                {
                    Icon = icon,
                    CountText = $"{count}/{wantedAmount}",
                    CountTextColor = colorMaterial,
                };

                _requiredItemsData.Add(countData);
            }

            bool canCraft = CraftingController.CanCraftRecipe(recipe);

            Color craftButtonColor = canCraft
                ? CraftingController.Settings.SufficientItemsButtonColor
                : CraftingController.Settings.InsufficientItemsButtonColor;

            bool atCraftingTable = EquipmentViewController.Source == EquipmentViewSource.CraftingTable;
            
            // CanBeCrafted covers only the crafting-table rule: it is true when the panel was
            // opened from a crafting table or the recipe's advancement level is below the
            // crafting-table level. Resource checks go through canCraft.
            var viewData = new CraftingRecipeViewData()
                           {
                               ResultingItemIcon = resultingItemIconSprite,
                               RequiredItemsData = _requiredItemsData,
                               CraftButtonColor = craftButtonColor,
                               ResultingItemName = resultingItemName,
                               CanBeCrafted = atCraftingTable || recipe.AdvancementLevel < ItemRecipe.ADVANCEMENT_LEVEL_CRAFTING_TABLE,
                           };

            selectedRecipe.SetData(recipe, viewData, OnCraft);

            buttonEventsEventHandler.gameObject.SetActive(true);
            craftGlyph.SetEnabled(canCraft);
        }

        private void OnCraft(ItemRecipe recipe)
        {
            // Every source other than Inventory, a crafting table included, is reported as
            // Interactable.
            CraftingSource source = EquipmentViewController.Source == EquipmentViewSource.Inventory
                ? CraftingSource.Inventory
                : CraftingSource.Interactable;

            CraftingController.CraftRecipe(recipe, source);

            SoundController.PlayOneTimeSound2D(SoundDatabase.CraftItemSettings);

            // Refresh rebuilds the grid with the new counts and hides the detail view; reselecting
            // the still-stored index brings the view back with updated numbers.
            Refresh(_latestSelectedCategory);
            OnRecipeSelected(_selectedRecipeID);
        }

        /// <summary>
        /// The tab shows the badge if any recipe in its category, locked or not, has its result
        /// flagged new.
        /// </summary>
        private void UpdateTabNewIndicator(CraftingTabView tab)
        {
            IReadOnlyList<ItemRecipe> itemRecipes = ItemDatabase.RecipesDatabase.GetItemRecipesByCategory(tab.Category);

            bool isNew = false;
            foreach (var recipe in itemRecipes)
            {
                if (_newRecipeViewStatus[recipe.Result.Item])
                {
                    isNew = true;
                    break;
                }
            }

            tab.SetNewIndicator(isNew);
        }

        private void RefreshAllTabIndicators()
        {
            foreach (var tab in tabs)
            {
                UpdateTabNewIndicator(tab);
            }
        }

        private bool IsAnyRecipeNew()
        {
            foreach (var tab in tabs)
            {
                foreach (var recipe in ItemDatabase.RecipesDatabase.GetItemRecipesByCategory(tab.Category))
                {
                    // TryGetValue makes an item that was never added count as not new instead of
                    // throwing.
                    if (_newRecipeViewStatus.TryGetValue(recipe.Result.Item, out bool isNew) && isNew)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
