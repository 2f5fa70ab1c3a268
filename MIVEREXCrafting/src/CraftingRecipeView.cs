/*
 * Shows the selected recipe in detail. SetData fills the result icon and name, one row per
 * ingredient, the owned count of the result, bonus rows for consumables and tools, and warmth and
 * durability for clothes. It also stores the recipe, the craft callback and the crafting-table
 * flag that OnCraftClicked checks before calling back. Hide returns the panel to its empty-text
 * state. Init must run first so the warmth and durability views are set up, the latter with the
 * maximum from item settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.Localization;
using MIVEREX.Sound;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Crafting
{
    /// <summary>
    /// Built by the popup on each selection; RequiredItemsData lines up index for index with the
    /// recipe's ingredients and is read only during SetData.
    /// </summary>
    public struct CraftingRecipeViewData
    {
        public Sprite ResultingItemIcon;
        public List<CraftingRequiredItemViewData> RequiredItemsData;
        public Color CraftButtonColor;
        public string ResultingItemName;
        public bool CanBeCrafted;
    }
    
    public class CraftingRecipeView : MonoBehaviour
    {
        [SerializeField] private Image resultingItemIcon;
        [SerializeField] private CraftingRequiedItemView[] requiredItems;
        
        [SerializeField] private TMP_Text resultingItemName;
        [SerializeField] private TMP_Text requiredMaterialsLabel;
        [SerializeField] private Image headerImage;
        [SerializeField] private TMP_Text emptyText;
        [SerializeField] private GameObject craftedAtCraftingTableObject;
        [SerializeField] private TMP_Text itemsInInventoryAmount;
        [SerializeField] private GameObject itemBonusesParent;
        [SerializeField] private GameObject clothingBonusesParent;
        [SerializeField] private List<ItemBonusView> itemBonusViews;
        [SerializeField] private WarmthIndicator warmthIndicator;
        [SerializeField] private DurabilityPointsView durabilityPointsView;

        /// <summary>
        /// Reused buffer, cleared before each fill.
        /// </summary>
        private readonly List<ItemBonusInfo> _itemBonuses = new(capacity: 4);
        private ItemRecipe _currentRecipe;
        private Action<ItemRecipe> _onCraftCallback;
        private bool _isPointerDown;
        private Coroutine _holdAndProgressCoroutine;
        private ButtonEventsHandler _buttonEventsEventHandler;
        /// <summary>
        /// Copied from the view data in SetData; false when the recipe needs a crafting table and
        /// the panel was not opened from one.
        /// </summary>
        private bool _canBeCrafted;

        public void Init()
        {
            warmthIndicator.Init();
            durabilityPointsView.Init(max: ItemsController.Settings.MaxDurabilityPoints);
        }
        
        public void SetData(ItemRecipe recipe, CraftingRecipeViewData viewData, Action<ItemRecipe> onCraftCallback)
        {
            emptyText.gameObject.SetActive(false);

            _onCraftCallback = onCraftCallback;

            _currentRecipe = recipe;

            resultingItemIcon.gameObject.SetActive(true);
            resultingItemIcon.sprite = viewData.ResultingItemIcon;
            resultingItemName.SetText(viewData.ResultingItemName);
            // The header shows only for a name with visible characters.
            headerImage.gameObject.SetActive(!string.IsNullOrWhiteSpace(viewData.ResultingItemName));

            requiredMaterialsLabel.gameObject.SetActive(true);
            // Ingredient slots past the recipe's ingredient count are hidden, and ingredients past
            // the slot count are not shown.
            for (var i = 0; i < requiredItems.Length; i++)
            {
                if (i < recipe.Ingredients.Count)
                {
                    Sprite itemIcon =
                        viewData.RequiredItemsData[i].Icon;

                    string itemCount = viewData.RequiredItemsData[i].CountText;

                    Material textColorMaterial = viewData.RequiredItemsData[i].CountTextColor;

                    requiredItems[i].Init(recipe.Ingredients[i].Item, itemIcon, itemCount, textColorMaterial);
                    requiredItems[i].gameObject.SetActive(true);
                }
                else
                {
                    requiredItems[i].gameObject.SetActive(false);
                }
            }

            var itemDefinition = recipe.Result.Item;
            var itemSettings = ItemDatabase.GetItemSettings(recipe.Result.Item);
            _canBeCrafted = viewData.CanBeCrafted;
            // The crafting-table marker is the inverse of CanBeCrafted.
            craftedAtCraftingTableObject.SetActive(!viewData.CanBeCrafted);

            // Shows how many of the result item the inventory holds.
            itemsInInventoryAmount.text = InventoryController.GetTotalItemCount(itemDefinition).ToString();

            // Bonus views are filled in order and the rest are hidden, e.g. 2 bonuses with 4 views
            // shows views 0 and 1.
            if (ItemsController.IsConsumable(itemDefinition) ||
                itemDefinition.ItemType == ItemType.Tool)
            {
                itemBonusesParent.SetActive(true);
                _itemBonuses.Clear();
                ItemDatabase.GetItemBonusInfoIntoList(_itemBonuses, itemDefinition);

                for (var i = 0; i < itemBonusViews.Count; i++)
                {
                    if (i < _itemBonuses.Count)
                    {
                        itemBonusViews[i].Init(_itemBonuses[i].bonusType, _itemBonuses[i].bonusAmount, showSign: false);
                        itemBonusViews[i].SetVisible(true);
                    }
                    else
                    {
                        itemBonusViews[i].SetVisible(false);
                    }
                }
            }
            else
            {
                itemBonusesParent.SetActive(false);
                foreach (ItemBonusView itemBonusView in itemBonusViews)
                {
                    itemBonusView.SetVisible(false);
                }
            }

            // Refills the same buffer for clothes. First throws InvalidOperationException when the
            // item has no Warmth bonus, so each clothing item needs one. Durability shows as full,
            // e.g. MaxDurability 12.7 gives 12/12.
            if (itemDefinition.ItemType == ItemType.Clothes)
            {
                clothingBonusesParent.SetActive(true);
                _itemBonuses.Clear();
                ItemDatabase.GetItemBonusInfoIntoList(_itemBonuses, itemDefinition);

                warmthIndicator.DisplayWarmthIndicator((int)_itemBonuses
                    .First(itemBonus => itemBonus.bonusType == ItemBonusType.Warmth).numericBonusAmount);

                durabilityPointsView.SetVisible(true);
                durabilityPointsView.SetPoints(current: Mathf.FloorToInt(itemSettings.MaxDurability),
                                               max: Mathf.FloorToInt(itemSettings.MaxDurability));
            }
            else
            {
                clothingBonusesParent.SetActive(false);
            }
        }

        /// <summary>
        /// Resets only the visuals; the stored recipe, callback and _canBeCrafted stay as they
        /// were.
        /// </summary>
        public void Hide()
        {
            resultingItemIcon.gameObject.SetActive(false);
            
            foreach (var view in requiredItems)
            {
                view.gameObject.SetActive(false);
            }

            resultingItemName.SetText(string.Empty);
            headerImage.gameObject.SetActive(false);

            emptyText.gameObject.SetActive(true);
            requiredMaterialsLabel.gameObject.SetActive(false);
            craftedAtCraftingTableObject.SetActive(false);
            itemBonusesParent.SetActive(false);
            clothingBonusesParent.SetActive(false);
        }

        /// <summary>
        /// Called by the popup when a hold completes; does nothing when a crafting table is
        /// required but was not used.
        /// </summary>
        public void OnCraftClicked()
        {
            if (!_canBeCrafted)
            {
                return;
            }
            _onCraftCallback?.Invoke(_currentRecipe);
        }
    }
}
