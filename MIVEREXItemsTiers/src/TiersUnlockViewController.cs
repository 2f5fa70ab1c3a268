/*
 * A static registry that turns every TiersUnlockView in the scene, inactive ones included, into a
 * TiersUnlock interactable. Init stores the settings and registers handlers whose perform step
 * opens the tiers popup. It keys each view by its transform, activates the views flagged as
 * initially active, and forces an indicator refresh. RefreshUpgradeAvailableIndicator shows or
 * hides a floating icon over each active view depending on whether any recipe can be unlocked now.
 * It skips the work when that answer has not changed. Deinit clears the registry, so Init must run
 * again before further use.
 */
using System.Collections.Generic;
using System.Linq;
using MIVEREX.Interactables;
using UnityEngine;
using static MIVEREX.Interactables.InteractablesController;

namespace MIVEREX.Items.Tiers
{
    public static class TiersUnlockViewController
    {
        private static ItemsSettings _settings;
        /// <summary>
        /// Keyed by transform so ActivateCraftingTierUnlockView can look up a view from an
        /// interactable's transform.
        /// </summary>
        private static readonly Dictionary<Transform, TiersUnlockView> _tiersUnlockViews = new(4);
        /// <summary>
        /// The last computed availability, which is compared against the next result to skip
        /// redundant icon updates.
        /// </summary>
        private static bool _wasAnyRecipeAvailableToUnlock;

        public static void Init(ItemsSettings settings)
        {
            _settings = settings;

            var tiersUnlockViews = Object.FindObjectsByType<TiersUnlockView>(FindObjectsInactive.Include, FindObjectsSortMode.None);

            // The interaction is instant rather than over time, takes its name from the settings
            // and has an empty context string.
            RegisterInteractionHandler(InteractableType.TiersUnlock, new InteractionHandlerInitData
            {
                getInteractionName = _ => _settings.TiersUnlockInteractionName,
                isOverTimeInteraction = _ => false,
                interactionStartHandler = StartInteraction,
                interactionPerformHandler = PerformInteraction,
                interactionEndHandler = EndInteraction,
                interactionDistanceHandler = GetInteractionDistance,
                getInteractionContext = _ => string.Empty,
            });

            foreach (var tiersUnlockView in tiersUnlockViews)
            {
                // The dictionary is static and Init does not clear it, so Deinit must run before a
                // second Init; otherwise Add throws on a transform that is already present.
                _tiersUnlockViews.Add(tiersUnlockView.transform, tiersUnlockView);

                if (tiersUnlockView.IsInitiallyActive)
                {
                    tiersUnlockView.SetActive(true);
                    AddInteractable(
                        tiersUnlockView.transform,
                        InteractableType.TiersUnlock,
                        InteractionType.Regular);
                }
            }

            // Resetting the flag and forcing the refresh draws the icons for the initially active
            // views whatever the cached value was.
            _wasAnyRecipeAvailableToUnlock = false;

            RefreshUpgradeAvailableIndicator(true);
        }

        public static void ActivateCraftingTierUnlockView(Transform transform)
        {
            // A transform that is not registered is ignored.
            if (_tiersUnlockViews.TryGetValue(transform, out var tiersUnlockView))
            {
                tiersUnlockView.SetActive(true);
                AddInteractable(
                    transform,
                    InteractableType.TiersUnlock,
                    InteractionType.Regular);

                // The refresh is forced because the newly active view has no icon yet, even if
                // availability has not changed.
                RefreshUpgradeAvailableIndicator(true);
            }
        }

        public static void Deinit()
        {
            _tiersUnlockViews.Clear();
            _wasAnyRecipeAvailableToUnlock = false;
        }

        public static void RefreshUpgradeAvailableIndicator(bool force = false)
        {
            //scene change error
            if (ItemsController.Settings == null)
            {
                return;
            }

            // Any stops at the first unlockable recipe; with an empty recipe list the result is
            // false.
            var isAnyItemRecipeAvailable = ItemDatabase.RecipesDatabase.ItemRecipes.Any(itemRecipe =>
                !ItemsController.HasUnlockedRecipe(itemRecipe) &&
                ItemsController.HasEnoughTierToUnlock(itemRecipe) &&
                ItemsController.HasEnoughExpToUnlock(itemRecipe));

            //The interactable icons are cached, so we dont need to call isAnyItemRecipeAvailable every frame
            if (!force && isAnyItemRecipeAvailable == _wasAnyRecipeAvailableToUnlock)
            {
                // For example, if availability was false and is still false on an unforced call,
                // the method returns here and the icons stay as they are.
                return;
            }

            foreach (var (transform, tiersUnlockView) in _tiersUnlockViews)
            {
                // Icon entries are identified by the view's GameObject name, so views that share a
                // name share one entry.
                var tiersUnlockViewName = tiersUnlockView.name;
                var offset = transform.position + _settings.TierUnlockAvailableIndicatorOffset;

                // Inactive views are skipped, so their icons are neither added nor hidden.
                if (!tiersUnlockView.IsActive)
                {
                    continue;
                }

                if (isAnyItemRecipeAvailable)
                {
                    InteractableIconIndicator.AddEntry(
                        tiersUnlockViewName,
                        _settings.TierUnlockAvailableIndicatorSprite,
                        offset);

                    continue;
                }

                InteractableIconIndicator.HideEntry(tiersUnlockViewName);
            }

            // The value is stored only after a full pass, and that pass is what the next unforced
            // call compares against.
            _wasAnyRecipeAvailableToUnlock = isAnyItemRecipeAvailable;
        }

        /// <summary>
        /// Every tier-unlock point uses the same distance from the settings, whatever the
        /// transform.
        /// </summary>
        private static float GetInteractionDistance(Transform transform)
        {
            return _settings.TiersUnlockDefaultInteractionDistance;
        }

        /// <summary>
        /// Starting always succeeds. Performing opens the tiers popup and ending does nothing.
        /// </summary>
        private static InteractionResult StartInteraction(InteractionContext context)
        {
            return new InteractionResult
            {
                succeded = true,
                interactableType = InteractableType.TiersUnlock
            };
        }

        private static InteractionResult PerformInteraction(InteractionContext context)
        {
            var interactionResult = new InteractionResult
            {
                succeded = true,
                interactableType = InteractableType.TiersUnlock
            };

            TiersViewController.OpenPopup();

            return interactionResult;
        }

        private static void EndInteraction(Transform target)
        {
        }
    }
}
