/*
 * Ties the one scene DeathScreen to input and settings. Init must run first; Show then pushes the
 * death-screen input region and displays a random localized hint, and Hide fades out before
 * removing that region.
 */
using MIVEREX.Localization;
using UnityEngine;

namespace MIVEREX.DeathScreen
{
    public static class DeathScreenViewController
    {
        private static DeathScreen deathScreen;
        private static DeathScreenSettings settings;
        
        private static System.Action onHide = null;
        
        public static void Init(DeathScreenSettings deathScreenSettings)
        {
            settings = deathScreenSettings;
            deathScreen = Object.FindFirstObjectByType<DeathScreen>();
            deathScreen.HideInstant();
            Input.RegisterRegionHandler(Input.InputRegion.DeathScreen,
                new InputRegionHandler {HandleInput = HandleInput});
            
            deathScreen.Init(() =>
            {
                // onHide is read when the button fires, so the latest SetOnHide value is used.
                Hide(onHide);
            });
        }

        public static void Show(System.Action onAnimationFinished = null)
        {
            Input.PushRegion(Input.InputRegion.DeathScreen);
            // Integer Random.Range excludes the upper bound, so with three keys the index is 0 to
            // 2; at least one key is needed.
            deathScreen.Show(LocalizationController.GetLocalizedString(settings.HintKeys[Random.Range(0, settings.HintKeys.Count)]), onAnimationFinished);
        }

        public static async void Hide(System.Action onAnimationFinished = null)
        {
            await deathScreen.HideAnimated(onAnimationFinished);
            // The region is removed only after the fade, so input still routes here while hiding,
            // where the disabled button ignores it.
            Input.RemoveRegion(Input.InputRegion.DeathScreen);
        }

        public static void SetOnHide(System.Action onHide) => DeathScreenViewController.onHide = onHide;
        
        private static void HandleInput(ControlSchemeMain.DefaultActions actions) => 
            deathScreen.HandleInput(actions);
    }
}
