using System;
using System.Collections.Generic;
using MIVEREX.Game;
using MIVEREX.Items;
using UnityEngine;

namespace MIVEREX.SceneManagement
{
    /// <summary>
    /// How the game's levels are played and linked; the levels are addressed by their index in the
    /// list.
    /// </summary>
    [CreateAssetMenu(menuName = "Modules/Scene Management/LevelConfig")]
    public class LevelConfig : ScriptableObject
    {
        [Serializable]
        public class LevelData
        {
            [SerializeField] string sceneName;
            [SerializeField] Sprite levelIcon;
            [SerializeField] int nextLevelAId;
            [SerializeField] int nextLevelBId;

            public string SceneName => sceneName;
            public Sprite LevelIcon => levelIcon;
            public int NextLevelAId => nextLevelAId;
            public int NextLevelBId => nextLevelBId;
        }

        [SerializeField] GameMode gameMode;
        /// <summary>
        /// Equipped on start; the item type None gives no starting tool.
        /// </summary>
        [SerializeField] ItemDefinition initialTool;
        [SerializeField] List<LevelData> levels = new List<LevelData>();

        public GameMode GameMode => gameMode;
        public ItemDefinition InitialTool => initialTool;
        public IReadOnlyList<LevelData> Levels => levels;
    }
}
