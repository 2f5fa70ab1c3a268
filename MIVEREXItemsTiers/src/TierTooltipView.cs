/*
 * Builds, positions and hides the recipe tooltip for the tier tree. TiersPopup calls Init once,
 * then calls SetContent with an item view and a recipe, and then Show with that view's rect and a
 * bounds rect. SetContent fills the ingredient slots, the texts and the cost. It enables the
 * hold-to-unlock button only when the recipe is still locked and both the tier and experience
 * checks pass. It then shows bonuses for consumables and tools, or warmth and durability for
 * clothes. The button callbacks wired in Init read the recipe and view stored by SetContent, so
 * SetContent has to run before a hold starts.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace MIVEREX.Items.Tiers
{
    /// <summary>
    /// Tooltip showing a recipe's result, ingredients, unlock cost, bonuses, and for clothing warmth
    /// and durability, plus the hold-to-unlock button.
    /// </summary>
    public class TierTooltipView : MonoBehaviour
    {
        [SerializeField]
        private GameObject mainGameObject;

        [SerializeField]
        private RectTransform tooltipTransform;

        [SerializeField]
        private TMP_Text nameText;

        [SerializeField]
        private TMP_Text descriptionText;

        [SerializeField]
        private List<TierTooltipIngredientView> ingredientViews;

        [SerializeField]
        private TMP_Text costValueText;

        [SerializeField]
        private TiersTooltipUnlockButton holdToUnlockButton;

        [SerializeField]
        private List<ItemBonusView> itemBonusViews;

        [SerializeField]
        private WarmthIndicator warmthIndicator;

        [SerializeField]
        private DurabilityPointsView durabilityPointsView;

        [SerializeField]
        private Sprite warmthSprite;

        /// <summary>
        /// Scratch list that is cleared and refilled by both SetItemBonuses and the clothing branch
        /// of SetContent, so neither can rely on its earlier contents.
        /// </summary>
        private readonly List<ItemBonusInfo> _itemBonuses = new(4);

        /// <summary>
        /// The recipe and item view last passed to SetContent; UnlockRecipe and the button
        /// callbacks act on these.
        /// </summary>
        private ItemRecipe _itemRecipe;
        private TierItemView _tierItemView;
        private bool _isVisible;

        public bool IsVisible { get { return _isVisible; } }

        public void Init()
        {
            // Filling the button unlocks the stored recipe, each fill step is mirrored on the
            // stored item view, and releasing early refreshes that view. _tierItemView stays null
            // until SetContent runs.
            holdToUnlockButton.Init(UnlockRecipe,
                progress => { _tierItemView.SetUnlockProgress(progress); },
                () => { _tierItemView.Refresh(); });

            warmthIndicator.Init();

            // The durability display is sized once to the global maximum number of points, not per
            // item.
            durabilityPointsView.Init(ItemsController.Settings.MaxDurabilityPoints);
        }

        public void SetContent(TierItemView itemView, ItemRecipe itemRecipe)
        {
            _tierItemView = itemView;
            _itemRecipe = itemRecipe;

            // Slot i shows ingredient i while i is below Ingredients.Count, and every later slot
            // is hidden. For example, 4 slots and 2 ingredients give slots 0 and 1 active and
            // slots 2 and 3 hidden. Ingredients beyond the number of slots are not shown.
            for (var i = 0; i < ingredientViews.Count; i++)
            {
                if (i < itemRecipe.Ingredients.Count)
                {
                    var ingredient = itemRecipe.Ingredients[i];

                    ingredientViews[i].gameObject.SetActive(true);
                    ingredientViews[i].SetContent(ingredient);

                    continue;
                }

                ingredientViews[i].gameObject.SetActive(false);
            }

            var result = itemRecipe.Result.Item;
            var resultDefinition = ItemDatabase.GetItemSettings(itemRecipe.Result.Item);

            nameText.SetText(resultDefinition.DisplayName);
            descriptionText.SetText(resultDefinition.Description);
            costValueText.SetText(itemRecipe.UnlockCost.ToString());

            // This is the same three-part test TiersUnlockViewController uses for the world
            // indicator: the recipe is not yet unlocked, the tier is high enough and there is
            // enough experience.
            var canBeUnlocked = !ItemsController.HasUnlockedRecipe(itemRecipe) &&
                                ItemsController.HasEnoughTierToUnlock(itemRecipe) &&
                                ItemsController.HasEnoughExpToUnlock(itemRecipe);

            holdToUnlockButton.SetActive(canBeUnlocked);
            // An unlocked recipe shows a full fill. A locked one resets to empty, so a partial
            // fill from the previously shown recipe does not carry over.
            holdToUnlockButton.SetProgress(ItemsController.HasUnlockedRecipe(itemRecipe) ? 1 : 0);

            // Only consumables and tools list their bonuses; every other item type hides all bonus
            // views.
            if (ItemsController.IsConsumable(itemRecipe.Result.Item) || result.ItemType == ItemType.Tool)
            {
                SetItemBonuses(itemRecipe.Result.Item);
            }
            else
            {
                ClearItemBonuses();
            }

            // Clothes take this branch and return early. Durability shows the floored maximum as
            // both current and maximum, so a MaxDurability of 7.9 displays as 7 of 7.
            if (result.ItemType == ItemType.Clothes)
            {
                warmthIndicator.gameObject.SetActive(true);

                // Warmth is read from the bonus list, so clothing must have a warmth bonus or First
                // throws.
                _itemBonuses.Clear();
                ItemDatabase.GetItemBonusInfoIntoList(_itemBonuses, result);

                // The int cast truncates toward zero, so a warmth of 2.7 is shown as 2.
                var warmthBonus = (int)_itemBonuses.First(itemBonus => itemBonus.bonusType == ItemBonusType.Warmth).numericBonusAmount;
                warmthIndicator.DisplayWarmthIndicator(warmthBonus);

                durabilityPointsView.SetVisible(true);
                durabilityPointsView.SetPoints(Mathf.FloorToInt(resultDefinition.MaxDurability), Mathf.FloorToInt(resultDefinition.MaxDurability));

                return;
            }

            // Any type other than clothes hides both the warmth and durability displays.
            warmthIndicator.gameObject.SetActive(false);
            durabilityPointsView.SetVisible(false);
        }

        /// <summary>
        /// The anchor point is the target's local point shifted right by its width from the pivot,
        /// converted with a null camera. With bounds, the point is clamped so that the tooltip's
        /// width still fits to its right and its height fits below it. The math treats the bounds
        /// pivot as centred, because it uses plus and minus half of the width and height.
        /// </summary>
        public void Show(RectTransform target, RectTransform bounds = null)
        {
            var targetRightSide = target.TransformPoint(new Vector3(target.rect.width, 0, 0));
            var newScreenPoint = RectTransformUtility.WorldToScreenPoint(null, targetRightSide);
            var screenPoint = newScreenPoint;

            if (bounds != null)
            {
                var boundsMin = bounds.TransformPoint(new Vector3(-bounds.rect.width / 2, -bounds.rect.height / 2 + tooltipTransform.rect.height, 0));
                var boundsMax = bounds.TransformPoint(new Vector3(bounds.rect.width / 2 - tooltipTransform.rect.width, bounds.rect.height / 2, 0));

                screenPoint = new Vector2(
                    Mathf.Clamp(screenPoint.x, boundsMin.x, boundsMax.x),
                    Mathf.Clamp(screenPoint.y, boundsMin.y, boundsMax.y));

                // If the clamp pulled x left, the tooltip would overflow on the right. In that
                // case it moves to the target's left side, one tooltip width left of the target's
                // pivot, and this new x is not clamped again.
                if (screenPoint.x < newScreenPoint.x)
                {
                    var circleLeftSide = target.TransformPoint(new Vector3(-tooltipTransform.rect.width, 0, 0));
                    screenPoint.x = RectTransformUtility.WorldToScreenPoint(null, circleLeftSide).x;
                }
            }

            var parentRectTransform = tooltipTransform.parent as RectTransform;

            // The screen point is mapped back to a world point on the parent's rect plane; the
            // tooltip keeps its own z.
            RectTransformUtility.ScreenPointToWorldPointInRectangle(parentRectTransform, screenPoint, null,
                out var worldPoint);
            tooltipTransform.position = new Vector3(worldPoint.x, worldPoint.y, tooltipTransform.position.z);

            mainGameObject.SetActive(true);
            _isVisible = true;
        }

        public void Hide()
        {
            mainGameObject.SetActive(false);
            _isVisible = false;
        }

        /// <summary>
        /// TiersPopup.Update uses this to ignore clicks on the unlock button, so pressing it does
        /// not hide the tooltip.
        /// </summary>
        public bool IsOverButton(Vector2 screenPoint)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(holdToUnlockButton.transform as RectTransform, screenPoint);
        }

        private void UnlockRecipe()
        {
            ItemsController.UnlockRecipe(_itemRecipe);
        }

        /// <summary>
        /// Bonus i goes to view i, and views beyond the bonus count are hidden. Bonuses beyond the
        /// view count are dropped.
        /// </summary>
        private void SetItemBonuses(ItemDefinition itemDef)
        {
            _itemBonuses.Clear();

            ItemDatabase.GetItemBonusInfoIntoList(_itemBonuses, itemDef);

            for (var i = 0; i < itemBonusViews.Count; i++)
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

        private void ClearItemBonuses()
        {
            foreach (var itemBonusView in itemBonusViews)
            {
                itemBonusView.SetVisible(false);
            }
        }
    }
}
