using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace MIVEREX.SceneManagement
{
    /// <summary>
    /// Every scene change of the game goes through here, so the running scene can tear its modules
    /// down on SceneLoadRequested before it unloads.
    /// </summary>
    public static class LevelController
    {
        public static readonly ALVETRO.Event SceneLoadRequested = new ALVETRO.Event();

        static LevelConfig _levelConfig;

        /// <summary>
        /// Loaded on first use from the asset "LevelConfig" and kept for the run.
        /// </summary>
        public static LevelConfig GetCurrentLevelConfig()
        {
            if (_levelConfig == null)
                _levelConfig = Addressables.LoadAssetAsync<LevelConfig>(nameof(LevelConfig)).WaitForCompletion();
            return _levelConfig;
        }

        public static LevelConfig.LevelData GetLevelDataByIndex(int id)
        {
            return GetCurrentLevelConfig().Levels[id];
        }

        public static void LoadLevel(LevelConfig.LevelData level)
        {
            LoadScene(level.SceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            SceneLoadRequested.Invoke();
            SceneManager.LoadScene(sceneName, mode);
        }
    }
}
