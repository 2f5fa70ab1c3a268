/*
 * Builds one tier column. Init instantiates a TierItemView for each of the tier's recipes that is
 * not hidden from the recipe list, passes the callbacks to each view, refreshes them and returns
 * them so the caller can track every cell. Refresh re-derives each cell's state.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Items.Tiers
{
    /// <summary>
    /// One tier column: a view for every listed recipe of the tier.
    /// </summary>
    public class TierPanelView : MonoBehaviour
    {
        [SerializeField] private TMP_Text tierText;
        [SerializeField] private RectTransform itemViewsParent;
        [SerializeField] private TierItemView tierItemViewPrefab;

        private readonly List<TierItemView> _itemViews = new();

        public IEnumerable<TierItemView> Init(int tier, ScrollRect scroll, Action<TierItemView> onShowTooltip, Action<TierItemView> onSelect)
        {
            tierText.SetText(tier.ToString());

            foreach (ItemRecipe recipe in ItemDatabase.RecipesDatabase.GetItemRecipesByTier(tier))
            {
                // Hidden recipes get no cell at all, so they cannot be selected or unlocked from
                // this panel.
                if (recipe.HideInRecipeList)
                {
                    continue;
                }

                TierItemView itemView = Instantiate(tierItemViewPrefab, itemViewsParent);
                itemView.Init(recipe, onShowTooltip, onSelect);
                _itemViews.Add(itemView);
            }

            // Cells are refreshed here, after all have had Init, since Refresh needs each cell's
            // recipe.
            Refresh();
            // The caller receives the panel's own list, typed as IEnumerable, not a snapshot.
            return _itemViews;
        }

        public void Refresh()
        {
            foreach (TierItemView itemView in _itemViews)
            {
                itemView.Refresh();
            }
        }
    }
}
