/*
 * One slot of the recipe grid. Init stores a recipe index and a callback and sets the icon,
 * background, name, new badge and crafting-table marker. A click reports the stored index, plays
 * the click sound and hides the badge at once. Awake hides both indicators until Init runs.
 */
using MIVEREX.Sound;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Crafting
{
    public class CraftingRecipeListElement : MonoBehaviour
    {
        [SerializeField] private Image mainIcon;
        [SerializeField] private Image slotImg;
        [SerializeField] private TMPro.TMP_Text itemName;
        [SerializeField] private Button mainButton;
        [SerializeField] private GameObject newIndicator;
        [SerializeField] private Image craftingTableIndicator;
        
        /// <summary>
        /// Index into the category's full recipe list, not this slot's position in the grid.
        /// </summary>
        private int _recipeID;

        private Action<int> _onClickCallback;

        public int RecipeID => _recipeID;

        public void Init(int id, Sprite itemIcon, Sprite slotSprite, string displayName, Action<int> onClickCallback, bool isNew, bool requiresCraftingTable)
        {
            _recipeID = id;
            _onClickCallback = onClickCallback;

            itemName.SetText(displayName);
            mainIcon.sprite = itemIcon;
            slotImg.sprite = slotSprite;
            newIndicator.SetActive(isNew);
            craftingTableIndicator.gameObject.SetActive(requiresCraftingTable);
        }

        private void OnClick()
        {
            _onClickCallback?.Invoke(_recipeID);
            SoundController.PlayOneTimeSound2D(SoundDatabase.GameplayButtonClickSettings);
            // Hidden here so the badge goes away even before the popup rebuilds the grid.
            newIndicator.SetActive(false);
        }

        private void Awake()
        {
            mainButton.onClick.AddListener(OnClick);
            newIndicator.SetActive(false);
            craftingTableIndicator.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            mainButton.onClick.RemoveListener(OnClick);
        }
    }
}
