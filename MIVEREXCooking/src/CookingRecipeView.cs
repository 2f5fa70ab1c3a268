/*
 * Fills the detail panel for one meal: its icon and name, a bonus badge per bonus view, one row
 * per ingredient, the craft button colour and how many of the meal the inventory holds. Bonuses
 * stay hidden behind a placeholder until the meal is discovered. SetEmptyTextActive switches
 * between the empty message and the inventory count.
 */
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.Items.Meals;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Cooking
{
    public class CookingRecipeView : MonoBehaviour
    {
        [SerializeField]
        private Image mainImage;
        [SerializeField]
        private TMP_Text recipeName;
        [SerializeField]
        private Button craftButton;
        [SerializeField]
        private GameObject itemBonusesParent;
        [SerializeField]
        private List<ItemBonusView> itemBonusViews;
        [SerializeField]
        private GameObject itemBonusUndiscoveredView;
        [SerializeField]
        private CookingIngredientView[] ingredientViews;
        [SerializeField]
        private Image buttonHoldIndicator;
        [SerializeField]
        private GameObject craftButtonText;
        [SerializeField]
        private TMP_Text emptyText;
        [SerializeField]
        private TextMeshProUGUI itemsInInventoryAmount;

        /// <summary>
        /// Reused on every Initialize and cleared first, so bonuses from the previous meal never
        /// carry over.
        /// </summary>
        private readonly List<ItemBonusInfo> _itemBonuses = new List<ItemBonusInfo>(4);

        public void Initialize(MealSettings mealSettings, Action onCraftCallback, List<(ItemDefinition, Sprite, int, int)> ingredients, bool canBeCooked)
        {
            emptyText.gameObject.SetActive(false);
            mainImage.sprite = mealSettings.Icon;
            recipeName.SetText(mealSettings.DisplayName);

            // Item bonuses
            if (!ItemsController.IsItemDiscovered(mealSettings.Definition))
            {
                itemBonusUndiscoveredView.SetActive(true);
                itemBonusesParent.SetActive(false);
                foreach (ItemBonusView itemBonusView in itemBonusViews)
                {
                    itemBonusView.SetVisible(false);
                }
            }
            else
            {
                itemBonusesParent.SetActive(true);

                int restoredHP = mealSettings.RestoredHP;
                int restoredEnergy = mealSettings.RestoredEnergy;
                // Temperature and hunger are rounded to whole numbers, so 12.6 shows as +13, while
                // 0.4 becomes 0 and gets no badge.
                int restoredTemperature = Mathf.RoundToInt(mealSettings.RestoredPercentageTemperature);
                int restoredHunger = Mathf.RoundToInt(mealSettings.RestoredHunger);

                itemBonusUndiscoveredView.SetActive(false);

                // Get the item bonuses for the new item.
                _itemBonuses.Clear();
                // Bonuses are collected in a fixed order of HP, energy, temperature and hunger,
                // and zeros are skipped. Values print with a sign and their absolute size, so -5
                // shows as -5 and 5 as +5.
                if (restoredHP != 0)
                {
                    _itemBonuses.Add(new ItemBonusInfo()
                    {
                        bonusAmount = restoredHP > 0 ? string.Format("+{0}", restoredHP) : string.Format("-{0}", Mathf.Abs(restoredHP)),
                        bonusType = ItemBonusType.bonusHP,
                        numericBonusAmount = restoredHP
                    });
                }

                if (restoredEnergy != 0)
                {
                    _itemBonuses.Add(new ItemBonusInfo()
                    {
                        bonusAmount = restoredEnergy > 0 ? string.Format("+{0}", restoredEnergy) : string.Format("-{0}", Mathf.Abs(restoredEnergy)),
                        bonusType = ItemBonusType.bonusMaxEnergy,
                        numericBonusAmount = restoredEnergy
                    });
                }

                if (restoredTemperature != 0)
                {
                    _itemBonuses.Add(new ItemBonusInfo()
                    {
                        bonusAmount = restoredTemperature > 0 ? string.Format("+{0}", restoredTemperature) : string.Format("-{0}", Mathf.Abs(restoredTemperature)),
                        bonusType = ItemBonusType.bonusTemperature,
                        numericBonusAmount = restoredTemperature
                    });
                }

                if (restoredHunger != 0)
                {
                    _itemBonuses.Add(new ItemBonusInfo()
                    {
                        bonusAmount = restoredHunger > 0 ? string.Format("+{0}", restoredHunger) : string.Format("-{0}", Mathf.Abs(restoredHunger)),
                        bonusType = ItemBonusType.bonusFood,
                        numericBonusAmount = restoredHunger
                    });
                }

                // Badges fill the views from the first; spare views are hidden, and bonuses beyond
                // the view count are not shown.
                for (int i = 0; i < itemBonusViews.Count; i++)
                {
                    if (i < _itemBonuses.Count)
                    {
                        itemBonusViews[i].Init(_itemBonuses[i].bonusType, _itemBonuses[i].bonusAmount);
                        itemBonusViews[i].SetVisible(true);
                    }
                    else
                    {
                        itemBonusViews[i].SetVisible(false);
                    }
                }
            }

            // Each tuple holds definition, icon, required count and available count. Views past
            // the ingredient count are hidden, and ingredients past the view count are not shown.
            for (int i = 0; i < ingredientViews.Length; i++)
            {
                ingredientViews[i].gameObject.SetActive(i < ingredients.Count);
                // Ingredients
                if (i < ingredients.Count)
                {
                    ingredientViews[i].Init(ingredients[i].Item1, ingredients[i].Item2, ingredients[i].Item3, ingredients[i].Item4);
                }
            }

            // Craft button color
            craftButton.targetGraphic.color = canBeCooked ? CookingController.Settings.SufficientItemsButtonColor : CookingController.Settings.InsufficientItemsButtonColor;

            // Every new recipe starts with the hold indicator hidden and the button label shown.
            buttonHoldIndicator.gameObject.SetActive(false);
            craftButtonText.SetActive(true);

            // The count is the meal's total across the inventory and is shown even if the empty
            // text was active before.
            int totalItemCountInInventory = InventoryController.GetTotalItemCount(mealSettings.Definition);
            itemsInInventoryAmount.text = string.Format("{0}", totalItemCountInInventory);
            itemsInInventoryAmount.gameObject.SetActive(true);
        }

        /// <summary>
        /// The empty text and the inventory count are always set opposite to each other; the popup
        /// turns the empty text on when it closes.
        /// </summary>
        public void SetEmptyTextActive(bool active)
        {
            emptyText.gameObject.SetActive(active);
            itemsInInventoryAmount.gameObject.SetActive(!active);
        }
    }
}
