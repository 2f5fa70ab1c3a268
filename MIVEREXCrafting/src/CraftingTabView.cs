/*
 * A category tab button. Init stores its index, click callback and category and looks up the
 * category icon in crafting settings; the popup then sets its background and new badge. A click
 * passes the stored index back and plays the click sound.
 */
using System;
using MIVEREX.Items;
using MIVEREX.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Crafting
{
    public class CraftingTabView : MonoBehaviour
    {
        [SerializeField] private Image mainBackground;
        [SerializeField] private Button mainButton;
        [SerializeField] private Image categoryIconImage;
        [SerializeField] private GameObject newIndicator;

        private int _id;
        private Action<int> _onClickCallback;
        
        /// <summary>
        /// The popup reads this to match tabs to categories for highlighting and badges.
        /// </summary>
        private ItemRecipeCategory _category;
        public ItemRecipeCategory Category => _category;

        private void Awake()
        {
            mainButton.onClick.AddListener(OnClick);
        }
        
        private void OnDestroy()
        {
            mainButton.onClick.RemoveListener(OnClick);
        }

        public void Init(int id, ItemRecipeCategory category, Action<int> onClickCallback)
        {
            _id = id;
            _onClickCallback = onClickCallback;
            _category = category;

            CraftingSettings.CraftingCategoryData categoryData = CraftingController.Settings.FindCategoryData(_category);

            // When settings hold no data for the category, the icon keeps the sprite it already
            // had.
            if (categoryData != null)
            {
                categoryIconImage.sprite = categoryData.IconSprite;
            }
        }

        public void SetBackgroundSprite(Sprite sprite)
        {
            mainBackground.sprite = sprite;
        }

        public void SetNewIndicator(bool isNew)
        {
            newIndicator.SetActive(isNew);
        }

        private void OnClick()
        {
            _onClickCallback?.Invoke(_id);
            SoundController.PlayOneTimeSound2D(SoundDatabase.GameplayButtonClickSettings);
        }
    }
}
