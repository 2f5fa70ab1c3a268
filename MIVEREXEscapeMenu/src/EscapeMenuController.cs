using MIVEREX.GameSettings;
using MIVEREX.Time;

namespace MIVEREX.EscapeMenu
{
    /// <summary>
    /// The in-game menu key: during play it pauses the game and opens the settings window, and
    /// closing the window resumes play. Only exists between Init, after the wake-up, and Deinit.
    /// </summary>
    public static class EscapeMenuController
    {
        static InputRegionHandler _inputHandler;

        public static void Init()
        {
            _inputHandler = new InputRegionHandler { HandleInput = HandleInput };
            Input.RegisterRegionHandler(Input.InputRegion.Main, _inputHandler);
        }

        /// <summary>
        /// Also safe when Init never ran.
        /// </summary>
        public static void Deinit()
        {
            Input.RemoveRegionHandler(Input.InputRegion.Main, _inputHandler);
            _inputHandler = null;
        }

        static void HandleInput(ControlSchemeMain.DefaultActions actions)
        {
            if (!actions.Menu.WasPressedThisFrame())
                return;

            if (GameSettingsController.OpenSettingsWindow(GameTimeController.ResumeGame))
                GameTimeController.PauseGame();
        }
    }
}
