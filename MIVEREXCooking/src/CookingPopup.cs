/*
 * Runs the cooking menu for one cooking spot. Open stores the spot state and the fuel callback,
 * fills the recipe thumbnail grid, builds a navigation graph over it and pushes the CookingMenu
 * input region; Close hides everything and removes that region. Choosing a thumbnail, by click or
 * by navigation, goes through OnRecipeClicked. That method fills the detail view, stores the
 * recipe index in _latestSelectedRecipeID and re-runs Refresh so the selected slot sprite follows.
 * Cooking needs the cook control held: StartCrafting starts a coroutine that fills the glyph and
 * calls OnCraft when the hold completes, and releasing early calls StopCrafting.
 */
using ALVETRO;
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.Items.Meals;
using MIVEREX.Sound;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ControlSchemeMain;

namespace MIVEREX.Cooking
{
    public class CookingPopup : MonoBehaviour
    {
        /// <summary>
        /// Thumbnails per grid row; Refresh uses it to turn a thumbnail index into a row when
        /// scrolling.
        /// </summary>
        private const int VIEWS_PER_ROW = 4;

        [SerializeField]
        private Button fadeButton;
        [SerializeField]
        private CookingRecipeThumbnail[] recipeThumbnails;
        [SerializeField]
        private GameObject mainGameobject;
        [SerializeField]
        private CookingRecipeView recipeView;
        [SerializeField]
        private Image durabilityIndicator;
        [SerializeField]
        private Button addFuelButton;
        [SerializeField]
        private TMP_Text addFuelButtonText;
        [SerializeField]
        private Image fuelItemIcon;
        [SerializeField]
        private ScrollRect recipeScrollRect;
        [SerializeField]
        private NavigationGraphGenerator recipeNavigationGraphGenerator;
        [SerializeField]
        private GlyphUIView cookGlyph;
        [SerializeField]
        private ButtonEventsHandler buttonEventsEventHandler;

        private NavigationGraph _recipeNavigationGraph;
        /// <summary>
        /// Index into the full cooking recipe list, locked recipes included, rather than into
        /// recipeThumbnails. It starts at 0, so the first recipe counts as selected until another
        /// is clicked.
        /// </summary>
        private int _latestSelectedRecipeID;
        private CookingSpotState _cookingSpotState;
        private Action<CookingSpotState> _onAddFuelClicked;
        private bool _isOpen;
        /// <summary>
        /// Handle of the running hold-to-cook routine, or null when no hold is in progress;
        /// StartCrafting checks it to refuse a second start.
        /// </summary>
        private Coroutine _holdToCookCoroutine;
        /// <summary>
        /// Fill ratio from the previous UpdateDurability call, kept to detect the moment fuel runs
        /// out or comes back.
        /// </summary>
        private float _lastDurability;
        /// <summary>
        /// Number of thumbnails shown by the last Refresh; HandleInput uses it to jump to the last
        /// one.
        /// </summary>
        private int _totalViews;

        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
        }

        public CookingSpotState CurrentCookingSpotUsed
        {
            get
            {
                return _cookingSpotState;
            }
        }

        private void Awake()
        {
            fadeButton.onClick.AddListener(Close);
            addFuelButton.onClick.AddListener(OnAddFuelClicked);
            // The glyph shows hold progress, and StartCrafting and StopCrafting are handed to the
            // button event handler so the on-screen button drives the same hold routine as
            // HandleInput.
            cookGlyph.SetHoldFillEnabled(true);
            buttonEventsEventHandler.Init(StartCrafting, StopCrafting, null, null);
        }

        private void OnDestroy()
        {
            fadeButton.onClick.RemoveListener(Close);
            addFuelButton.onClick.RemoveListener(OnAddFuelClicked);
        }

        private void Start()
        {
            // Hides the menu at startup; this also removes any CookingMenu region, so the menu
            // starts without input focus.
            Close();
            // While this region is active, input goes to HandleInput and the virtual cursor is
            // shown.
            Input.RegisterRegionHandler(Input.InputRegion.CookingMenu, new InputRegionHandler()
            {
                OnRegionEntered = () => Input.SetVirtualCursorVisible(true, true),
                OnRegionExited = () => Input.SetVirtualCursorVisible(false, true),
                HandleInput = HandleInput,
            });
        }

        public void Open(CookingSpotState state, Action<CookingSpotState> onAddFuelClicked)
        {
            _onAddFuelClicked = onAddFuelClicked;
            mainGameobject.SetActive(true);
            // The state is stored before Refresh because later steps read it through
            // OnRecipeClicked and UpdateDurability.
            _cookingSpotState = state;
            Refresh();
            // Generated after Refresh, so the thumbnails are already initialised and toggled when
            // the graph is built; the default node is selected only after the input region is
            // pushed.
            _recipeNavigationGraph = recipeNavigationGraphGenerator.GenerateGraph(OnRecipeViewClicked, null);
            _isOpen = true;
            Input.PushRegion(Input.InputRegion.CookingMenu);
            _recipeNavigationGraph.SelectDefaultNode();
        }

        public void Close()
        {
            _isOpen = false;
            mainGameobject.SetActive(false);
            // The detail view is hidden and reset to its empty text so no stale recipe stays
            // visible.
            recipeView.gameObject.SetActive(false);
            recipeView.SetEmptyTextActive(true);
            Input.RemoveRegion(Input.InputRegion.CookingMenu);
        }

        public void UpdateDurability()
        {
            // Refresh recipe view once the cooking spot has no fuel left or gets fuel.
            float newDurability = _cookingSpotState.ActiveTimeRemaining / _cookingSpotState.Type.Durability;
            // The fill is remaining active time over the spot type's durability; for example, 30
            // of 60 gives 0.5.
            durabilityIndicator.fillAmount = newDurability;
            // Only a crossing of zero re-runs OnRecipeClicked, which recomputes whether the
            // selected recipe can be cooked. Because _lastDurability starts at 0, the first call
            // while the spot has fuel also triggers it.
            if (_lastDurability > 0 && newDurability <= 0 || _lastDurability <= 0 && newDurability > 0)
            {
                OnRecipeClicked(_latestSelectedRecipeID);
            }

            _lastDurability = newDurability;
        }

        /// <summary>
        /// Fills the thumbnails in order with unlocked cooking recipes. Each slot skips forward
        /// past locked recipes, so thumbnail i shows the i-th unlocked recipe but keeps its
        /// full-list index as its recipe ID. Slots beyond the unlocked count are hidden.
        /// </summary>
        private void Refresh()
        {
            IReadOnlyList<ItemRecipe> cookingRecipes = ItemDatabase.RecipesDatabase.GetItemRecipesByCategory(ItemRecipeCategory.cooking);
            int selectedIndex = -1;
            int numActiveRecipeThumbnail = 0;
            int recipeIndex = 0;
            for (int i = 0; i < recipeThumbnails.Length; i++)
            {
                CookingRecipeThumbnail recipeThumbnail = recipeThumbnails[i];

                while (recipeIndex < cookingRecipes.Count && !ItemsController.HasUnlockedRecipe(cookingRecipes[recipeIndex]))
                {
                    recipeIndex++;
                }

                if (recipeIndex < cookingRecipes.Count)
                {
                    ItemRecipe recipe = cookingRecipes[recipeIndex];
                    MealSettings mealSettings = ItemDatabase.GetItemSettings(recipe.Result.Item) as MealSettings;
                    bool hasSufficientItems = CookingController.CanCookMeal(recipe);
                    Sprite sprite = null;
                    // Selection and cookability together pick one of four slot sprites; selection
                    // is matched against the stored full-list index.
                    if (recipeIndex == _latestSelectedRecipeID)
                    {
                        selectedIndex = i;
                        sprite = hasSufficientItems ? CookingController.Settings.SelectedCanCookThumbnailSprite : CookingController.Settings.SelectedCantCookThumbnailSprite;
                    }
                    else
                    {
                        sprite = hasSufficientItems ? CookingController.Settings.CanCookThumbnailSprite : CookingController.Settings.CantCookThumbnailSprite;
                    }

                    // Passes the full-list index, which is the form OnRecipeClicked expects back.
                    recipeThumbnail.Init(recipeIndex, mealSettings.Icon, OnRecipeClicked, mealSettings.DisplayName);
                    recipeThumbnail.SetSlotSprite(sprite);
                    recipeThumbnail.gameObject.SetActive(true);
                    numActiveRecipeThumbnail++;
                    recipeIndex++;
                }
                else
                {
                    recipeThumbnail.gameObject.SetActive(false);
                }
            }

            ItemSettings fuelSettings = ItemDatabase.GetItemSettings(CookingController.Settings.FuelItemDefinition);
            int ownedCount = CookingController.GetAvailableFuelItemCount();
            fuelItemIcon.sprite = fuelSettings.Icon;
            // The label reads owned over required fuel, for example 3/5.
            addFuelButtonText.SetText(string.Format("{0}/{1}", ownedCount, CookingController.Settings.FuelItemRequiredCount));

            // Scrolling only happens when more than 8 thumbnails are shown and the selection is
            // among them.
            if (selectedIndex >= 0 && numActiveRecipeThumbnail > 8)
            {
                // Scroll to row with selected thumbnail
                int totalNumRows = Mathf.CeilToInt(numActiveRecipeThumbnail / (float)VIEWS_PER_ROW);
                int activeNumRows = totalNumRows - 2;
                int selectedRow = selectedIndex / VIEWS_PER_ROW;
                if (selectedRow == 0)
                {
                    recipeScrollRect.verticalNormalizedPosition = 1f;
                }
                else if (selectedRow == totalNumRows)
                {
                    recipeScrollRect.verticalNormalizedPosition = 0f;
                }
                else
                {
                    // For later rows, the current position is clamped into the band of the row
                    // before the selected one, so the view moves only when that band is out of
                    // range. Example: 13 thumbnails give 4 rows and 2 bands; selectedIndex 9 is
                    // row 2, reduced to 1, which gives the range 0 to 0.5.
                    selectedRow -= 1;
                    float maxY = 1f - (1f / activeNumRows) * selectedRow;
                    float minY = 1f - (1f / activeNumRows) * (selectedRow + 1);
                    recipeScrollRect.verticalNormalizedPosition = Mathf.Clamp(recipeScrollRect.verticalNormalizedPosition, minY, maxY);
                }
            }

            _totalViews = numActiveRecipeThumbnail;
        }

        /// <summary>
        /// Each frame advances the glyph fill by elapsed time over duration. With a duration of 2
        /// and 0.5 s frames, the fill goes 0.25, 0.5, 0.75, 1 before OnCraft runs. A duration of 0
        /// or less skips the loop and cooks at once. StopCrafting afterwards clears the fill and
        /// the handle so a new hold can start.
        /// </summary>
        private IEnumerator HoldAndCraftRoutine(float duration)
        {
            float timeLeft = duration;
            while (timeLeft > 0f)
            {
                timeLeft -= UnityEngine.Time.deltaTime;
                cookGlyph.SetHoldFillAmount((duration - timeLeft) / duration);
                yield return null;
            }

            OnCraft();
            StopCrafting();
        }

        private void OnAddFuelClicked()
        {
            // The callback runs before Refresh so the fuel label reflects whatever the callback
            // changed.
            _onAddFuelClicked?.Invoke(_cookingSpotState);
            SoundController.PlayOneTimeSound2D(SoundDatabase.GameplayButtonClickSettings);
            Refresh();
        }

        private void HandleInput(DefaultActions actions)
        {
            // Close is checked on its own; the remaining actions are exclusive, in order: add
            // fuel, start hold, end hold, then navigation.
            if (actions.Close.WasPerformedThisFrame())
            {
                Close();
            }

            if (actions.UIActionTertiary.WasPressedThisFrame())
            {
                OnAddFuelClicked();
            }
            else if (actions.UIActionSecondary.WasPressedThisFrame())
            {
                StartCrafting();
            }
            else if (actions.UIActionSecondary.WasReleasedThisFrame())
            {
                StopCrafting();
            }
            else
            {
                var (accepted, inputDirection) = _recipeNavigationGraph.HandleInput(actions);
                // When a move down is refused, the selection jumps to the last shown thumbnail.
                if (!accepted && inputDirection == NavigationDirection.Down)
                {
                    _recipeNavigationGraph.ForceSelectNode(_totalViews - 1);
                }
            }
        }

        private void StartCrafting()
        {
            if (_holdToCookCoroutine != null)
            {
                // Already crafting!
                return;
            }

            // The fill is reset before the routine starts so the glyph never shows leftover
            // progress.
            cookGlyph.SetHoldFillAmount(0f);

            _holdToCookCoroutine = CoroutineUtility.StartRoutine(HoldAndCraftRoutine(CookingController.Settings.CookHoldDuration));
        }

        private void StopCrafting()
        {
            cookGlyph.SetHoldFillAmount(0f);
            CoroutineUtility.StopRoutine(_holdToCookCoroutine);
            _holdToCookCoroutine = null;
        }

        private void OnRecipeViewClicked(int id)
        {
            // Navigation nodes report a thumbnail index, which is turned into that thumbnail's
            // full-list recipe index.
            OnRecipeClicked(recipeThumbnails[id].RecipeID);
        }

        private void OnRecipeClicked(int id)
        {
            // id is a full cooking-list index. Each ingredient becomes a tuple of definition,
            // icon, required count and available count.
            ItemRecipe itemRecipe = ItemDatabase.RecipesDatabase.GetItemRecipesByCategory(ItemRecipeCategory.cooking)[id];
            MealSettings mealSettings = ItemDatabase.GetItemSettings(itemRecipe.Result.Item) as MealSettings;
            List<(ItemDefinition, Sprite, int, int)> ingredientsAndItem = new List<(ItemDefinition, Sprite, int, int)>(itemRecipe.Ingredients.Count);
            foreach (ItemRecipeRequirement requirement in itemRecipe.Ingredients)
            {
                int availableCount = CookingController.GetAvailableItemsCount(requirement.Item);
                ItemSettings itemSettings = ItemDatabase.GetItemSettings(requirement.Item);
                ingredientsAndItem.Add((requirement.Item, itemSettings.Icon, requirement.Count, availableCount));
            }

            _latestSelectedRecipeID = id;

            float newDurability = _cookingSpotState.ActiveTimeRemaining / _cookingSpotState.Type.Durability;
            // A recipe counts as cookable only if the ingredients suffice and the spot still has
            // fuel; the glyph is enabled to match. Refresh then redraws the grid with the new
            // selection.
            bool canBeCooked = CookingController.CanCookMeal(itemRecipe) && newDurability > 0f;
            recipeView.Initialize(mealSettings, OnCraft, ingredientsAndItem, canBeCooked);
            recipeView.gameObject.SetActive(true);
            cookGlyph.SetEnabled(canBeCooked);
            Refresh();
        }

        private void OnCraft()
        {
            ItemRecipe recipe = ItemDatabase.RecipesDatabase.GetItemRecipesByCategory(ItemRecipeCategory.cooking)[_latestSelectedRecipeID];
            // Fuel and ingredients are checked again when the hold finishes, since either may have
            // changed during it. On success the grid and the detail view are redrawn so the counts
            // show the used ingredients.
            if (_cookingSpotState.ActiveTimeRemaining > 0 && CookingController.CanCookMeal(recipe))
            {
                CookingController.CookMeal(recipe);
                SoundController.PlayOneTimeSound2D(SoundDatabase.CookingSettings);
                Refresh();
                OnRecipeClicked(_latestSelectedRecipeID);
            }
        }
    }
}
