/*
 * Keeps a static registry of crafting tables keyed by transform and connects them to the
 * interaction system. Init finds every CraftingTableView, inactive ones included, registers one
 * handler for the CraftingTable type and makes the initially active tables interactable. The other
 * tables become interactable when a delivery point at their transform completes. A performed
 * interaction raises CraftingTableInteractedWith, and Deinit empties the registry and that event.
 */
using MIVEREX.DeliveryPoints;
using MIVEREX.Interactables;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Crafting
{
    public static class CraftingTableViewController
    {
        private static readonly Dictionary<Transform, CraftingTableView>
            _craftingTableViews = new(capacity: 4);

        /// <summary>
        /// The handler lambdas read this later, so Init must run before any interaction.
        /// </summary>
        private static CraftingSettings _settings;

        public static void Init(CraftingSettings settings)
        {
            _settings = settings;

            CraftingTableView[] craftingTableViewList = Object.FindObjectsByType<CraftingTableView>(FindObjectsInactive.Include, FindObjectsSortMode.None);

            var handler = new InteractionHandlerInitData
            {
                getInteractionName = _ => _settings.CraftingTableInteractionName,
                isOverTimeInteraction = _ => false,
                interactionStartHandler = StartInteraction,
                interactionPerformHandler = PerformInteraction,
                interactionEndHandler = EndInteraction,
                interactionDistanceHandler = GetInteractionDistance,
                getInteractionContext = _ => string.Empty,
            };

            InteractablesController.RegisterInteractionHandler(InteractableType.CraftingTable, handler);

            foreach (CraftingTableView craftingTableView in craftingTableViewList)
            {
                // Add throws ArgumentException if a transform is already registered, so each table
                // needs its own transform, and Init must not run twice without Deinit.
                _craftingTableViews.Add(craftingTableView.transform, craftingTableView);
                if (craftingTableView.IsInitiallyActive)
                {
                    InteractablesController.AddInteractable(craftingTableView.transform, InteractableType.CraftingTable, InteractionType.Instant);
                }
            }

            // The delivery state is ignored; transforms that are not registered tables are skipped
            // in ActivateCraftingTable.
            DeliveryPointsController.OnDeliveryPointCompleted.AddListener((transform, state) =>
                                                                          {
                                                                              ActivateCraftingTable(transform);
                                                                          });
        }
        
        public static void Deinit()
        {
            _craftingTableViews.Clear();
            
            CraftingTableInteractedWith.Clear();
        }

        private static float GetInteractionDistance(Transform _)
        {
            return _settings.CraftingTableDefaultInteractionDistance;
        }

        private static void ActivateCraftingTable(Transform transform)
        {
            if (_craftingTableViews.TryGetValue(transform, out CraftingTableView craftingTableView))
            {
                InteractablesController.AddInteractable(transform, InteractableType.CraftingTable, InteractionType.Instant);
            }
        }
        
        /// <summary>
        /// Start always succeeds and does no work; the event is raised in PerformInteraction.
        /// </summary>
        private static InteractionResult StartInteraction(InteractionContext context)
        {
            return new InteractionResult
            {
                succeded = true,
                interactableType = InteractableType.CraftingTable,
            };
        }

        private static InteractionResult PerformInteraction(InteractionContext context)
        {
            var result = new InteractionResult
            {
                succeded = true,
                interactableType = InteractableType.CraftingTable,
            };
            
            // The result is success whatever the listeners do.
            CraftingTableInteractedWith.Invoke();
            
            return result;
        }

        private static void EndInteraction(Transform target)
        {
            
        }
        
        /// <summary>
        /// Static and shared by all tables; it does not say which table was used.
        /// </summary>
        public static ALVETRO.Event CraftingTableInteractedWith = new ALVETRO.Event();
    }
}
