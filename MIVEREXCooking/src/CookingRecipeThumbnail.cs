/*
 * One grid slot of the cooking menu. Init stores a recipe ID, icon, name and click callback, and a
 * button click hands that ID back to the callback and plays the button sound. The slot sprite is
 * set separately so the popup can show selection and cookability.
 */
using MIVEREX.Sound;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Cooking
{
    public class CookingRecipeThumbnail : MonoBehaviour
    {
        [SerializeField]
        private Image mainImage;
        [SerializeField]
        private Button mainButton;
        [SerializeField]
        private Image slotImage;
        [SerializeField]
        private TMP_Text recipeName;

        private int _recipeID;
        private Action<int> _onClicked;

        public int RecipeID
        {
            get
            {
                return _recipeID;
            }
        }

        private void Awake()
        {
            mainButton.onClick.AddListener(OnClicked);
        }

        private void OnDestroy()
        {
            mainButton.onClick.RemoveListener(OnClicked);
        }

        public void Init(int recipeID, Sprite mainIcon, Action<int> onClicked, string recipeName)
        {
            _recipeID = recipeID;
            _onClicked = onClicked;
            this.recipeName.SetText(recipeName);
            mainImage.sprite = mainIcon;
        }

        public void SetSlotSprite(Sprite sprite)
        {
            slotImage.sprite = sprite;
        }

        private void OnClicked()
        {
            // The click sound plays even when no callback has been set.
            _onClicked?.Invoke(_recipeID);
            SoundController.PlayOneTimeSound2D(SoundDatabase.GameplayButtonClickSettings);
        }
    }
}
