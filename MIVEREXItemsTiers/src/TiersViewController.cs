/*
 * Finds the one TiersPopup in the scene, inactive included, routes TiersPopup-region input to its
 * HandleInput, and connects the debug options to the current tier. OpenPopup relies on Init having
 * run first.
 */
using UnityEngine;
using static MIVEREX.Input;

namespace MIVEREX.Items.Tiers
{
    public static class TiersViewController
    {
        private static TiersPopup _popup;

        public static void Init()
        {
            _popup = Object.FindFirstObjectByType<TiersPopup>(FindObjectsInactive.Include);

            RegisterRegionHandler(InputRegion.TiersPopup, new InputRegionHandler
            {
                HandleInput = _popup.HandleInput
            });

            TiersDebugOptions.Init(() => ItemsController.CurrentTier, ItemsController.SetCurrentTier);
        }

        public static void Deinit()
        {
            TiersDebugOptions.Deinit();
        }

        public static void OpenPopup()
        {
            _popup.Open();
        }
    }
}
