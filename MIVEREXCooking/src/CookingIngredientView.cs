/*
 * Fills one ingredient row: its icon, a held/required count, a text material chosen by whether
 * enough is held, and the item info shown on hover when a hover trigger is assigned.
 */
using MIVEREX.Items;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Cooking
{
    /// <summary>
    /// Shows the icon and count of an ingredient in the cooking pot UI.
    /// </summary>
    public class CookingIngredientView : MonoBehaviour
    {
        [SerializeField] private Image                  mainImage;
        [SerializeField] private TMP_Text               countText;
        [SerializeField] private ItemInfoHoverTrigger   infoHoverTrigger;

        public void Init(ItemDefinition itemDefinition, Sprite icon, int count, int countInInventory)
        {
            mainImage.sprite = icon;
            // For example, 2 held of 5 required shows "2/5" in InsufficientItemsTextMaterial,
            // while 5 of 5 uses the sufficient material.
            countText.SetText($"{countInInventory}/{count}");
            countText.fontMaterial = countInInventory >= count ? CookingController.Settings.SufficientItemsTextMaterial : CookingController.Settings.InsufficientItemsTextMaterial;

            // The hover trigger is optional, so rows without one show only the icon and the count.
            if (infoHoverTrigger != null)
            {
                infoHoverTrigger.Init(transform as RectTransform, itemDefinition);
            }
        }
    }
}
