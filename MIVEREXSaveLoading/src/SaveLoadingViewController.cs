/*
 * Looks up one SaveLoadingView at Init and starts it hidden. It shows the view on every
 * OnGameSaved and hides it INDICATOR_DURATION seconds later. Deinit stops listening and drops the
 * view, so later saves and any pending hide do nothing.
 */
using ALVETRO;
using UnityEngine;

namespace MIVEREX.SaveLoading
{
    /// <summary>
    /// Shows the scene's saving indicator for a moment after each save. Works without a view in the
    /// scene.
    /// </summary>
    public static class SaveLoadingViewController
    {
        private const float INDICATOR_DURATION = 2f;

        private static SaveLoadingView _view;

        public static void Init()
        {
            // Including inactive objects finds the view even if its object starts disabled.
            _view = Object.FindAnyObjectByType<SaveLoadingView>(FindObjectsInactive.Include);
            if (_view != null)
            {
                _view.SetIndicatorVisible(false);
            }

            SaveLoadingController.OnGameSaved.AddVoidListener(OnGameSaved);
        }

        public static void Deinit()
        {
            SaveLoadingController.OnGameSaved.RemoveVoidListener(OnGameSaved);
            _view = null;
        }

        private static void OnGameSaved()
        {
            if (_view == null)
            {
                return;
            }

            _view.SetIndicatorVisible(true);
            CoroutineUtility.InvokeAfterDelay(HideIndicator, INDICATOR_DURATION);
        }

        private static void HideIndicator()
        {
            // Deinit may have cleared the view while the delay ran, so it is checked again here.
            if (_view != null)
            {
                _view.SetIndicatorVisible(false);
            }
        }
    }
}
