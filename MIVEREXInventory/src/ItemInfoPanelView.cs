/*
 * Fills a details panel for one item: its name, description, stat rows, warmth indicator, broken
 * marker and any related perk. Init resets each optional element before filling it, so the same
 * panel can be reused for another item without leftover state. Stat rows come from ItemDatabase
 * into a reused list and are shown one per ItemBonusView. Their values pass through
 * PerksController, so perk modifiers appear in the shown numbers. Consumables the player has not
 * discovered hide their description and all bonus rows.
 */
using MIVEREX.Items;
using MIVEREX.Perks;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Inventory
{
    public class ItemInfoPanelView : MonoBehaviour
    {
        [SerializeField] private GameObject mainGameObject;
        [SerializeField] private TMP_Text itemNameText;
        [SerializeField] private TMP_Text itemDescriptionText;
        [SerializeField] private List<ItemBonusView> itemBonusViews;
        [SerializeField] private GameObject itemBonusUndiscoveredView;
        [SerializeField] private WarmthIndicator warmthIndicator;
        [SerializeField] private ItemPerkView itemPerkView;
        [SerializeField] private Image perkInfluenceIcon;
        [SerializeField] private Image brokenImage;

        /// <summary>
        /// Reused across calls to avoid allocating. It is cleared at the start of SetItemBonuses
        /// and indexed in step with itemBonusViews.
        /// </summary>
        private readonly List<ItemBonusInfo> _itemBonuses = new List<ItemBonusInfo>(4);

        public void Init(Item item)
        {
            ItemSettings itemSettings = ItemDatabase.GetItemSettings(item.Definition);

            itemNameText.SetText(itemSettings.DisplayName);
            // The description is hidden when it is empty or whitespace, or when the item is an
            // undiscovered consumable, which matches the hidden bonus rows.
            if (string.IsNullOrWhiteSpace(itemSettings.Description) || (ItemsController.IsConsumable(item.Definition) && !ItemsController.IsItemDiscovered(item.Definition)))
            {
                itemDescriptionText.gameObject.SetActive(false);
            }
            else
            {
                itemDescriptionText.gameObject.SetActive(true);
                itemDescriptionText.SetText(itemSettings.Description);
            }

            warmthIndicator.Init();
            warmthIndicator.Hide();

            // Both are reset here because CheckPerkInfluence only ever switches the perk icon on,
            // and the broken marker is only switched on below.
            perkInfluenceIcon.gameObject.SetActive(false);
            brokenImage.gameObject.SetActive(false);
            // Durability is floored first, so clothing with 0.6 left already shows as broken.
            if (item.Definition.ItemType == ItemType.Clothes && Mathf.FloorToInt(item.Durability) <= 0f)
            {
                brokenImage.gameObject.SetActive(true);
            }

            SetItemBonuses(item);
            SetPerkViewForItem(item);
        }

        public void SetVisible(bool visible)
        {
            mainGameObject.SetActive(visible);
        }

        private void SetPerkViewForItem(Item item)
        {
            if (PerksController.FindPerkForItem(item.Definition, out PerkDefinition perkDefinition))
            {
                itemPerkView.Init(perkDefinition);
                itemPerkView.SetVisible(true);
            }
            else
            {
                itemPerkView.SetVisible(false);
            }
        }

        private void SetItemBonuses(Item item)
        {
            _itemBonuses.Clear();

            if (ItemsController.IsConsumable(item.Definition) && !ItemsController.IsItemDiscovered(item.Definition))
            {
                itemBonusUndiscoveredView.SetActive(true);
                // Consumables that have never been discovered yet are displayed without any information about their function
                foreach (ItemBonusView itemBonusView in itemBonusViews)
                {
                    itemBonusView.SetVisible(false);
                }
            }
            else
            {
                itemBonusUndiscoveredView.SetActive(false);

                ItemDatabase.GetItemBonusInfoIntoList(_itemBonuses, item.Definition);
                // Rows are capped by the number of views. With 5 views and 3 bonuses, views 0 to 2
                // are filled and views 3 and 4 are hidden; bonuses past the last view are not
                // shown.
                for (int i = 0; i < itemBonusViews.Count; i++)
                {
                    if (i < _itemBonuses.Count)
                    {
                        ShowItemStat(item, i);
                    }
                    else
                    {
                        itemBonusViews[i].SetVisible(false);
                    }
                }
            }
        }

        /// <summary>
        /// Warmth on clothing is drawn by the warmth indicator instead of a bonus row, so that row is hidden.
        /// </summary>
        private void ShowItemStat(Item? selectedItem, int selectedIndex)
        {
            if (selectedItem == null)
            {
                itemBonusViews[selectedIndex].SetVisible(false);
                return;
            }

            // This runs before the warmth branch, so a warmth bonus on clothing can still turn on
            // the perk influence icon.
            CheckPerkInfluence(selectedItem.Value.Definition.ItemType, _itemBonuses[selectedIndex].bonusType);
            if (_itemBonuses[selectedIndex].bonusType == ItemBonusType.Warmth)
            {
                if (selectedItem.Value.Definition.ItemType == ItemType.Clothes)
                {
                    itemBonusViews[selectedIndex].SetVisible(false);
                    // The cast truncates, so an amount of 2.7 shows as 2 on the indicator.
                    warmthIndicator.DisplayWarmthIndicator((int)_itemBonuses[selectedIndex].numericBonusAmount);
                    return;
                }
            }

            bool valueIsNatural = false;
            // Only negative Protection values are checked. The flag is set only when the shoes
            // warmth perk value is -100 or lower.
            if (_itemBonuses[selectedIndex].bonusType == ItemBonusType.Protection && _itemBonuses[selectedIndex].numericBonusAmount < 0f)
            {
                // Shoes have a bad protection value, but if the player has a perk that interacts with it, then don't mark the value as 'Negative'
                if (PerksController.FindPerkBonusValue(PerkBonusType.ShoesWarmthMultiplierPercentage) <= -100f)
                {
                    valueIsNatural = true;
                }
            }

            itemBonusViews[selectedIndex].Init(_itemBonuses[selectedIndex].bonusType, FindDisplayAmount(selectedItem.Value.Definition.ItemType, _itemBonuses[selectedIndex]), valueIsNatural);
            itemBonusViews[selectedIndex].SetVisible(true);
        }

        private void CheckPerkInfluence(ItemType itemType, ItemBonusType bonusType)
        {
            // && binds tighter than ||. The icon turns on when perks impact this item type and
            // bonus pair, or when the item is clothing and either clothes multiplier is non-zero.
            if (PerksController.IsItemBonusImpacted(itemType, bonusType) || itemType == ItemType.Clothes && (PerksController.FindPerkBonusValue(PerkBonusType.ClothesBonusMultiplierPercentage) != 0f || PerksController.FindPerkBonusValue(PerkBonusType.ClothesWarmthMultiplierPercentage) != 0f))
            {
                perkInfluenceIcon.gameObject.SetActive(true);
            }
        }

        private string FindDisplayAmount(ItemType itemType, ItemBonusInfo itemBonusInfo)
        {
            // InternalData rows show their stored text unchanged. Every other type shows the
            // numeric amount after perk adjustment, formatted with ToString.
            if (itemBonusInfo.bonusType == ItemBonusType.InternalData)
            {
                return itemBonusInfo.bonusAmount;
            }

            return PerksController.FindImpactedBonusValue(itemType, itemBonusInfo.bonusType, itemBonusInfo.numericBonusAmount).ToString();
        }
    }
}
