/*
 * Fills one ingredient slot of the recipe tooltip. It looks up the item's settings for the icon
 * and writes the count as "x" followed by the number, so a count of 3 shows x3. When a hover
 * trigger is assigned, it binds the trigger to the slot's rect and the item.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static MIVEREX.Items.ItemDatabase;

namespace MIVEREX.Items.Tiers
{
    public class TierTooltipIngredientView : MonoBehaviour
    {
        [SerializeField]
        private GameObject mainGameObject;

        [SerializeField]
        private Image itemImage;

        [SerializeField]
        private TMP_Text amountText;

        [SerializeField]
        private ItemInfoHoverTrigger infoHoverTrigger;

        public void SetContent(ItemRecipeRequirement ingredientRequirement)
        {
            var itemSettings = GetItemSettings(ingredientRequirement.Item);

            itemImage.sprite = itemSettings.Icon;
            amountText.SetText($"x{ingredientRequirement.Count}");

            if (infoHoverTrigger != null)
            {
                infoHoverTrigger.Init(mainGameObject.transform as RectTransform, ingredientRequirement.Item);
            }
        }
    }
}
