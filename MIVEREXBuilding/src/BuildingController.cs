/*
 * Runs placement sessions for buildings that are tied to inventory items. Providers register the
 * items they supply, and StartBuildingPlacement asks the matching provider for a preview object.
 * Update then snaps that object each frame to the ground ahead of the builder.
 * PlaceCurrentBuilding or CancelCurrentBuilding passes the object to the provider's callback and
 * fires the matching event. EndBuildingPlacement then resets the shared static state and raises
 * OnBuildingModeExited. Init must run before any session, because the settings and the blocker
 * list come from it.
 */
using System.Collections.Generic;
using MIVEREX.Items;
using UnityEngine;

namespace MIVEREX.Building
{
    public static class BuildingController
    {
        public static readonly ALVETRO.Event<GameObject> OnBuildingModeEntered = new ALVETRO.Event<GameObject>(false);
        public static readonly ALVETRO.Event OnBuildingModeExited = new ALVETRO.Event(false);
        public static readonly ALVETRO.Event OnBuildingModeCancelled = new ALVETRO.Event(false);
        public static readonly ALVETRO.Event<GameObject> OnBuildingPlaced = new ALVETRO.Event<GameObject>(false);

        private const float RAY_LENGTH = 300.0f;
        private const float RAY_ORIGIN_HEIGHT = 100.0f;

        /// <summary>
        /// Maps each building item to its provider, so an item maps to one provider only.
        /// </summary>
        private static readonly Dictionary<ItemDefinition, BuildingProvider> buildingProviders = new Dictionary<ItemDefinition, BuildingProvider>(8);

        private static ItemDefinition currentlyPlacedItem;
        private static GameObject currentlyPlacedBuilding;
        private static BuildingSettings settings;

        private static Transform latestBuilderTransform;
        private static Collider[] overlapColliders = new Collider[32];

        /// <summary>
        /// Filled once in Init, so blockers created afterwards are not checked.
        /// </summary>
        private static BuildingBlockerEffect[] buildingBlockers;

        #region Properties
        public static GameObject CurrentlyPlacedBuilding => currentlyPlacedBuilding;
        public static BuildingSettings Settings => settings;
        /// <summary>
        /// A session counts as active exactly while a preview object is held.
        /// </summary>
        public static bool IsInPlacementMode => currentlyPlacedBuilding != null;
        #endregion

        public static void Init(BuildingSettings buildingSettings)
        {
            settings = buildingSettings;
            buildingBlockers = GameObject.FindObjectsOfType<BuildingBlockerEffect>();
        }

        public static void Deinit()
        {
            buildingProviders.Clear();
            OnBuildingModeEntered.Clear();
            OnBuildingModeExited.Clear();
            OnBuildingModeCancelled.Clear();
            OnBuildingPlaced.Clear();
        }

        public static void Update()
        {
            if (currentlyPlacedBuilding != null)
            {
                // Example: a builder at (0,0,0) facing +Z with distance 3 gives origin (0,100,3),
                // and the ray reaches down to y = -200.
                Vector3 rayOrigin = latestBuilderTransform.position + latestBuilderTransform.transform.forward * settings.DistanceFromBuilder;
                rayOrigin.y = RAY_ORIGIN_HEIGHT;

                RaycastHit hit;
                // Without a ground hit the preview stays where it last was.
                if (Physics.Raycast(rayOrigin, Vector3.down, out hit, RAY_LENGTH, settings.GroundLayerMask))
                {
                    currentlyPlacedBuilding.transform.position = hit.point;
                    // Keeps the preview's current facing and tilts its up axis to the ground
                    // normal.
                    currentlyPlacedBuilding.transform.rotation = Quaternion.LookRotation(currentlyPlacedBuilding.transform.forward, hit.normal.normalized);
                }
            }

        }

        public static void RegisterBuildingProvider(BuildingProvider buildingProvider)
        {
            foreach (ItemDefinition buildingItem in buildingProvider.buildingItems)
            {
                // Dictionary.Add throws if the item is already registered, by this or another
                // provider.
                buildingProviders.Add(buildingItem, buildingProvider);
            }
        }

        public static bool IsItemABuilding(ItemDefinition itemDef) => buildingProviders.ContainsKey(itemDef);

        public static bool IsPlacementPossible(GameObject gameObject)
        {
            MeshRenderer renderer = gameObject.GetComponentInChildren<MeshRenderer>();
            // The box comes from the first child MeshRenderer's bounds and is turned to the
            // object's rotation, and any collider on the non-ground mask inside it blocks
            // placement.
            if (Physics.CheckBox(renderer.bounds.center, renderer.bounds.extents, gameObject.transform.rotation, settings.NonGroundLayerMask))
            {
                return false;
            }

            // Blockers measure against the object's pivot position, not its bounds.
            foreach (BuildingBlockerEffect buildingBlocker in buildingBlockers)
            {
                if (buildingBlocker.IsInRange(gameObject.transform.position))
                {
                    return false;
                }
            }

            return true;
        }

        public static GameObject StartBuildingPlacement(ItemDefinition itemDef, Transform builderTransform)
        {
            latestBuilderTransform = builderTransform;
            currentlyPlacedItem = itemDef;
            // Throws if the item was never registered; the provider creates the preview object.
            currentlyPlacedBuilding = buildingProviders[itemDef].getBuildingGameObject(itemDef);

            OnBuildingModeEntered.Invoke(currentlyPlacedBuilding);
            return currentlyPlacedBuilding;
        }

        public static void PlaceCurrentBuilding()
        {
            // An invalid spot leaves the session running, so the player can move and retry.
            if (!IsPlacementPossible(currentlyPlacedBuilding))
            {
                return;
            }

            buildingProviders[currentlyPlacedItem].onBuildingPlaced?.Invoke(currentlyPlacedItem, currentlyPlacedBuilding);

            OnBuildingPlaced.Invoke(currentlyPlacedBuilding);

            EndBuildingPlacement();
        }

        public static void CancelCurrentBuilding()
        {
            // A set builder transform marks an active session; otherwise cancelling does nothing.
            if (latestBuilderTransform != null)
            {
                buildingProviders[currentlyPlacedItem].onBuildingCancelled?.Invoke(currentlyPlacedItem, currentlyPlacedBuilding);

                OnBuildingModeCancelled.Invoke();

                EndBuildingPlacement();
            }
        }

        private static void EndBuildingPlacement()
        {
            // Clearing the builder transform is what turns a later cancel into a no-op.
            latestBuilderTransform = null;
            currentlyPlacedBuilding = null;
            currentlyPlacedItem = default;
            // Fired after the state is cleared, so listeners already see IsInPlacementMode as
            // false.
            OnBuildingModeExited.Invoke();
        }
    }
}
