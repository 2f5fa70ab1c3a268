// Stand-in for Unity's UnityEngine.Application, Screen, QualitySettings, Cursor, Resources and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, GameCoreXboxOne = 38, PS5 = 44
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Application
    {
        private static readonly Dictionary<LogType, StackTraceLogType> s_stackTraceTypes = new Dictionary<LogType, StackTraceLogType>();

        public static bool isEditor => false;
        public static bool isPlaying => true;
        /// <summary>
        /// Fixed at WindowsPlayer in this stub, whatever the host runs on; Unity reports the actual
        /// platform.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static string persistentDataPath => Engine.PersistentDataPath;
        public static int targetFrameRate { get; set; } = -1;

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) => s_stackTraceTypes[logType] = stackTraceType;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width => Engine.ScreenWidth;
        public static int height => Engine.ScreenHeight;
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1920, height = 1080 },
            new Resolution { width = 2560, height = 1440 }
        };

        /// <summary>
        /// Only the size is stored; fullscreenMode is ignored here, while Unity applies it.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Engine.ScreenWidth = width;
            Engine.ScreenHeight = height;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    /// <summary>Resources are files under StandIn.Engine.DataPath/Resources; a TextAsset is read from path.txt (or .json, .bytes).</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            // Only TextAsset loads here; any other type gives null, whereas Unity loads any asset
            // type from Resources.
            if (typeof(T) != typeof(TextAsset)) return null;
            foreach (string ext in new[] { ".txt", ".json", ".bytes", "" })
            {
                string file = Path.Combine(Engine.DataPath, "Resources", path + ext);
                if (File.Exists(file)) return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }
    }
}
