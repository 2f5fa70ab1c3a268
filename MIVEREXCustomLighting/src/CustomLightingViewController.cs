using UnityEngine;

namespace MIVEREX.CustomLighting
{
    /// <summary>
    /// Switches the scene's lights when the player goes in or out; without a CustomLightingView in
    /// the scene the calls do nothing.
    /// </summary>
    public static class CustomLightingViewController
    {
        private static CustomLightingView _view;

        public static void Init()
        {
            _view = Object.FindAnyObjectByType<CustomLightingView>(FindObjectsInactive.Include);
        }

        public static void SetGlobalLightOn(bool on)
        {
            if (_view != null) _view.SetGlobalLightOn(on);
        }

        public static void SetInteriorLightOn(bool on)
        {
            if (_view != null) _view.SetInteriorLightOn(on);
        }

        /// <summary>
        /// On gives the scene's own ambient colour; off replaces it with the given colour.
        /// </summary>
        public static void SetAmbientLightOn(bool on, Color color)
        {
            if (_view != null) _view.SetAmbientLight(on, color);
        }
    }
}
