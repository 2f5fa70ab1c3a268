using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ALVETRO.DevTools.CommandLine;
using MIVEREXHost;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace MIVEREX.Tests
{
    /// <summary>
    /// Starts the game as host/ does, a development build on the shipped data/ and a save folder:
    /// the boot object with GlobalDispatcher, the main scene of host/Scenes.cs with
    /// MainSceneDispatcher, frames at 60 a second, and the start popup's play button.
    /// </summary>
    public static class GameFixture
    {
        public const float FRAME = 1f / 60f;

        public static string NewSaveFolder() => Path.Combine(Path.GetTempPath(), "MIVEREX.Tests", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Boots to the first playable frame: GlobalDispatcher.Start, the main scene's Awake and
        /// Start and, for a new game when clickPlay is set, the play button and the frame that
        /// writes the first save. World objects a test acts on (a container, a spawn zone ...) are
        /// placed by placeInScene while the main scene loads, as the level holds them.
        /// </summary>
        public static void Start(string saveFolder, Action placeInScene = null, bool clickPlay = true)
        {
            // The game's async void methods (fades, notices) run over the frames and stop at the reset:
            // under the test method's context the runner would wait for them after the test.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Engine.Reset();
            Engine.PersistentDataPath = saveFolder;
            Directory.CreateDirectory(saveFolder);
            UnityEngine.Debug.isDebugBuild = true;
            Scenes.Register(placeInScene);
            Scenes.CreateBootObject();
            SceneManager.LoadScene(Scenes.Main, LoadSceneMode.Single);
            Engine.Frame(FRAME);
            Engine.Frame(FRAME);
            if (clickPlay && ClickPlay())
                Engine.Frame(FRAME);
        }

        /// <summary>The start popup's play button, when the popup shows (a new game).</summary>
        public static bool ClickPlay() => Program.ClickPlayWhenShown();

        /// <summary>Leaves the main scene as a scene change does (MainSceneDispatcher.Deinit), then destroys everything.</summary>
        public static void Stop()
        {
            Program.EndScene();
            Engine.Reset();
        }

        /// <summary>A line typed into the debug console; returns the console's answer.</summary>
        public static string Type(string line)
        {
            int before = CommandController.Scrollback.Count;
            UnityEngine.Object.FindAnyObjectByType<CommandLineView>().Submit(line);
            return string.Join("\n", CommandController.Scrollback.Skip(before + 1));
        }
            /// <summary>A serialized or private field of an object or its base classes, as a scene or prefab sets it.</summary>
        public static T Field<T>(object target, string name) => (T)FieldOf(target, name).GetValue(target);

        public static void SetField(object target, string name, object value) => FieldOf(target, name).SetValue(target, value);

        private static FieldInfo FieldOf(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field;
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }
    }
}
