/*
 * One ingredient row: sets the icon, the count text such as "3/5" and the font material that
 * colors it, and binds hover info to the ingredient item.
 */
using MIVEREX.Items;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Crafting
{
    public struct CraftingRequiredItemViewData
    {
        public Sprite Icon;
        public string CountText;
        public Material CountTextColor;
    }
    
    public class CraftingRequiedItemView : MonoBehaviour
    {
        [SerializeField] private Image mainIcon;
        [SerializeField] private TMP_Text itemCount;
        [SerializeField] private ItemInfoHoverTrigger infoHoverTrigger;

        public void Init(ItemDefinition itemDefinition, Sprite itemIcon, string countText, Material textColorMaterial)
        {
            mainIcon.sprite = itemIcon;
            itemCount.SetText(countText);
            itemCount.fontMaterial = textColorMaterial;

            // The hover trigger is optional; rows without one get no item info.
            if (infoHoverTrigger != null)
            {
                infoHoverTrigger.Init(transform as RectTransform, itemDefinition);
            }
        }
    }
}
