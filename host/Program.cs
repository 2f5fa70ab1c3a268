using System;
using System.IO;
using System.Reflection;
using ALVETRO.DevTools.CommandLine;
using MIVEREX.MainMenu;
using MIVEREX.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace MIVEREXHost
{
    /// <summary>
    /// Does Unity's part for the game: data/ and a save folder, the boot object, the scenes, frames
    /// at 60 a second, and the player's input: the start popup's play button, then each line of
    /// standard input typed into the debug console, whose answers go to standard output.
    /// Usage: Host [save folder]   (default: Application.persistentDataPath's usual folder)
    /// </summary>
    public static class Program
    {
        private const float FRAME = 1f / 60f;
        /// <summary>The longest the start may take to reach the play button or, for a loaded game, its first frames.</summary>
        private const float START_SECONDS = 1f;
        /// <summary>Frames run at the end of input: the wake-up cutscene, its fades and the wake-up.</summary>
        private const float RUN_OUT_SECONDS = 10f;

        public static int Main(string[] args)
        {
            Engine.DataPath = Path.Combine(AppContext.BaseDirectory, "data");
            if (args.Length > 0)
                Engine.PersistentDataPath = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(Engine.PersistentDataPath);
            // A development build, as the game is run here: its debug console keys work.
            UnityEngine.Debug.isDebugBuild = true;
            CommandController.OnLineWritten.AddListener(Console.WriteLine);

            Scenes.Register();
            Scenes.CreateBootObject();
            SceneManager.LoadScene(Scenes.Main, LoadSceneMode.Single);

            for (float t = 0f; t < START_SECONDS; t += FRAME)
            {
                Engine.Frame(FRAME);
                if (ClickPlayWhenShown())
                    break;
            }

            var console = UnityEngine.Object.FindAnyObjectByType<CommandLineView>();
            string line;
            while ((line = Console.ReadLine()) != null)
                console.Submit(line);

            Engine.Run(RUN_OUT_SECONDS, FRAME);
            EndScene();
            Engine.UnloadAll();
            return 0;
        }

        /// <summary>The main scene ends as on a scene change: its modules are torn down before its objects go.</summary>
        public static void EndScene() => LevelController.SceneLoadRequested.Invoke();

        /// <summary>The player's first click: the start popup's play button, once the popup shows.</summary>
        public static bool ClickPlayWhenShown()
        {
            var popup = UnityEngine.Object.FindAnyObjectByType<StartGamePopup>();
            if (popup == null)
                return false;
            var playButton = (Button)typeof(StartGamePopup).GetField("playButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(popup);
            playButton.onClick.Invoke();
            return true;
        }
    }
}
