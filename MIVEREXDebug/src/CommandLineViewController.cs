/*
 * Drives the debug command line window from static state, so Init must run before Update. Init
 * stores the settings, finds the scene's CommandLineView, and registers a handler for the
 * command-line input region. It also passes the font limits to the view. Update polls the keyboard
 * and toggles the view or resizes its font. Toggling pushes or removes the input region, so the
 * Close action is only routed here while the window is shown.
 */
using ALVETRO.DevTools.CommandLine;
using UnityEngine;


namespace MIVEREX.Debug
{
    public static class CommandLineViewController
    {
        static CommandLineView _commandLineView;
        static CommandLineSettings _settings;
        static bool _helpMessageSent;

        public static void Init(CommandLineSettings settings)
        {
            _settings = settings;
            _commandLineView = Object.FindAnyObjectByType<CommandLineView>();
            // The static flag makes the help hint print only once per run, even if Init is called
            // again.
            if (!_helpMessageSent)
            {
                _helpMessageSent = true;
                CommandController.WriteToScrollbackBuffer("Type 'help' to see the list of commands.");
            }
            
            Input.RegisterRegionHandler(
                Input.InputRegion.CommandLineWindow,
                new InputRegionHandler()
                {
                    HandleInput = actions =>
                    {
                        if (_commandLineView.IsVisible && actions.Close.WasPerformedThisFrame())
                        {
                            ToggleCommandLine();
                        }
                    }
                });
            
            _commandLineView.SetFontSettings(_settings.MinFontSize, _settings.MaxFontSize, _settings.FontSizeIncrement);
        }

        public static void Update()
        {
            if (!_settings.Enabled)
                return;
            
            // Returning after a toggle stops the same call from also changing the font size.
            if (UnityEngine.Input.GetKeyDown(_settings.ToggleKeyCode))
            {
                ToggleCommandLine();
                return;
            }

            // Font changes need Left Control held; Right Control does not count.
            if (UnityEngine.Input.GetKeyDown(_settings.FontSizeUpKeyCode) &&
                UnityEngine.Input.GetKey(KeyCode.LeftControl))
            {
                _commandLineView.IncreaseFontSize();
                return;
            }

            if (UnityEngine.Input.GetKeyDown(_settings.FontSizeDownKeyCode) &&
                UnityEngine.Input.GetKey(KeyCode.LeftControl))
            {
                _commandLineView.DecreaseFontSize();
            }
        }

        static void ToggleCommandLine()
        {
            _commandLineView.ToggleVisible();

            // IsVisible is read after ToggleVisible, so it reflects the new state.
            if (_commandLineView.IsVisible)
            {
                Input.PushRegion(Input.InputRegion.CommandLineWindow);
                return;
            }
            
            Input.RemoveRegion(Input.InputRegion.CommandLineWindow);
        }
    }
}
