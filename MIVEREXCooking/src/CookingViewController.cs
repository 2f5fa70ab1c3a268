/*
 * Connects cooking events to the scene. Init gathers the spot views keyed by transform, finds the
 * VFX view and the popup, and subscribes handlers to the controller's events. The handlers enable
 * or disable spot views, register newly built spots, open the popup on interaction, play the VFX
 * where a meal was cooked and close the popup when its spot burns out. Update forwards the
 * durability check to the popup while it is open.
 */
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.Sound;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Cooking
{
    public static class CookingViewController
    {
        /// <summary>
        /// Keyed by each spot's transform, which the controller events also pass; a spot must be
        /// registered here first, because indexer lookups throw for unknown keys.
        /// </summary>
        private static readonly Dictionary<Transform, CookingSpotView> _cookingSpotViews = new Dictionary<Transform, CookingSpotView>(8);
        private static CookingVFXView _cookingVFXView;
        private static CookingPopup _cookingPopup;

        public static void Init()
        {
            _cookingSpotViews.Clear();
            // Only active spot views are collected, and Add throws if a transform repeats.
            CookingSpotView[] cookingSpotViews = Object.FindObjectsByType<CookingSpotView>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            foreach (CookingSpotView cookingSpotView in cookingSpotViews)
            {
                _cookingSpotViews.Add(cookingSpotView.transform, cookingSpotView);
            }
            // The VFX view is found even when inactive; the single instance is moved to each cook
            // position.
            _cookingVFXView = Object.FindFirstObjectByType<CookingVFXView>(FindObjectsInactive.Include);

            CookingController.OnCookingSpotActivated.AddListener(OnCookingSpotActivated);
            CookingController.OnCookingSpotDeactivated.AddListener(OnCookingSpotDeactivated);
            CookingController.OnNewCookingSpotBuilt.AddListener(OnNewCookingSpotBuilt);
            CookingController.OnCookingSpotInteractedWith.AddListener(OnCookingSpotInteractedWith);
            CookingController.OnItemCooked.AddListener(OnItemCooked);

            _cookingPopup = Object.FindFirstObjectByType<CookingPopup>();
        }

        public static void Update()
        {
            if (_cookingPopup.IsOpen)
            {
                _cookingPopup.UpdateDurability();
            }
        }

        private static void OnCookingSpotActivated(Transform transform, CookingSpotState state)
        {
            _cookingSpotViews[transform].SetEnabled(true);
        }

        private static void OnCookingSpotDeactivated(Transform transform, CookingSpotState state)
        {
            _cookingSpotViews[transform].SetEnabled(false);
            // Built spots are dropped from the lookup after they turn off; other spots stay
            // registered.
            if (state.Built)
            {
                _cookingSpotViews.Remove(transform);
            }

            // Close the cooking popup once the cooking spot it belongs to burns out.
            if (_cookingPopup.IsOpen && _cookingPopup.CurrentCookingSpotUsed == state)
            {
                _cookingPopup.Close();
            }
        }

        private static void OnCookingSpotInteractedWith(Transform transform, CookingSpotState state)
        {
            _cookingPopup.Open(state, OnAddFuelToCookingSpotClicked);
        }

        private static void OnAddFuelToCookingSpotClicked(CookingSpotState state)
        {
            // Fuel is added only when the controller allows it; otherwise the click does nothing
            // here.
            if (!CookingController.CanAddFuelToCookingSpot(state))
            {
                return;
            }
            CookingController.AddFuelToCookingSpot(state);
        }

        private static void OnNewCookingSpotBuilt(CookingSpotView view)
        {
            // Registered before enabling, since SetEnabled leads to SetActive, which notifies the
            // controller with this transform.
            _cookingSpotViews.Add(view.transform, view);
            view.SetEnabled(true);
            view.SetMaterialOnAllMeshRenderers(CookingController.Settings.ActiveCookingSpotMaterial);

            SoundController.PlayOneTimeSound(SoundDatabase.CampfirePlaceSettings, view.transform.position, 1f);
        }

        private static void OnItemCooked(Transform transform, CookingSpotState state, ItemRecipe recipe)
        {
            _cookingVFXView.transform.position = transform.position;
            _cookingVFXView.Play();
        }

        /// <summary>
        /// The second argument is forwarded as the activity value from 0 to 1; transforms that are
        /// not registered are ignored.
        /// </summary>
        public static void UpdateCookingSpotView(Transform spotRecordKey, float settingsDefaultCookingSpotActivityTime)
        {
            CookingSpotView cookingSpotView;
            if (_cookingSpotViews.TryGetValue(spotRecordKey, out cookingSpotView))
            {
                cookingSpotView.UpdateColorizationAndTintRadius(settingsDefaultCookingSpotActivityTime);
            }
        }
    }
}
