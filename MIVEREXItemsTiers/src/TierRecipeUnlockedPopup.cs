/*
 * A popup showing the item made by an unlocked recipe. SetContent fills the icon and name from the
 * recipe result's ItemSettings. Open and Close toggle the root object, and IsOpen mirrors them.
 * The close button is wired to Close once, in Awake.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Items.Tiers
{
    /// <summary>
    /// Shows the item of a recipe that was just unlocked until it is closed.
    /// </summary>
    public class TierRecipeUnlockedPopup : MonoBehaviour
    {
        [SerializeField] private GameObject mainGameObject;
        [SerializeField] private Image itemIcon;
        [SerializeField] private TMP_Text itemNameText;
        [SerializeField] private Button closeButton;

        /// <summary>
        /// Set only by Open and Close, so activating mainGameObject by other means leaves it
        /// unchanged.
        /// </summary>
        private bool _isOpen;

        public bool IsOpen => _isOpen;

        private void Awake()
        {
            closeButton.onClick.AddListener(Close);
        }

        /// <summary>
        /// Only fills the fields; Open has to be called separately to show the popup.
        /// </summary>
        public void SetContent(ItemRecipe recipe)
        {
            ItemSettings itemSettings = ItemDatabase.GetItemSettings(recipe.Result.Item);
            itemIcon.sprite = itemSettings.Icon;
            itemNameText.SetText(itemSettings.DisplayName);
        }

        public void Open()
        {
            _isOpen = true;
            mainGameObject.SetActive(true);
        }

        public void Close()
        {
            _isOpen = false;
            mainGameObject.SetActive(false);
        }
    }
}
