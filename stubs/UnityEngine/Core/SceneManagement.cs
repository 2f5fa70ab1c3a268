// Stand-in for Unity's UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode) over the scenes registered with StandIn.Engine.
using System;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        public string name;
        public int handle;
        public bool isLoaded;
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_data;

        internal Scene(SceneData data) { m_data = data; }

        public string name => m_data?.name;
        public int handle => m_data?.handle ?? 0;
        public bool IsValid() => m_data != null;

        public static bool operator ==(Scene a, Scene b) => a.m_data == b.m_data;
        public static bool operator !=(Scene a, Scene b) => a.m_data != b.m_data;
        public bool Equals(Scene other) => m_data == other.m_data;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    /// <summary>Loads take effect at the next StandIn.Engine.Frame, as in Unity.</summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(Engine.s_activeScene);

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.m_data == null || !scene.m_data.isLoaded || scene.m_data == Engine.s_ddolScene) return false;
            Engine.s_activeScene = scene.m_data;
            return true;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.QueueLoad(sceneName, mode);
    }
}
