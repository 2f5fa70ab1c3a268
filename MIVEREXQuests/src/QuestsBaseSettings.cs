/*
 * Serialized quest settings: a colour for each quest kind plus a fallback colour, the size of the
 * board's button grid, and the board icon. All are read-only and bundled into an asset through
 * BaseSettings.
 */
using System;
using ALVETRO;
using Unity.Mathematics;
using UnityEngine;

namespace MIVEREX.Quests
{
    [Serializable]
    public class QuestColorSettings
    {
        [SerializeField] private Color mainQuestColor = Color.white;
        [SerializeField] private Color sideQuestColor = Color.white;
        [SerializeField] private Color upkeepingQuestColor = Color.white;
        [SerializeField] private Color defaultColor = Color.white;

        public Color MainQuestColor => mainQuestColor;
        public Color SideQuestColor => sideQuestColor;
        public Color UpkeepingQuestColor => upkeepingQuestColor;
        public Color DefaultColor => defaultColor;
    }

    [Serializable]
    public class QuestSettings
    {
        /// <summary>
        /// Starts as a fresh instance with every colour white, so a new settings object has usable
        /// colours.
        /// </summary>
        [SerializeField] private QuestColorSettings questColorSettings = new QuestColorSettings();
        /// <summary>
        /// x columns by y rows of board buttons.
        /// </summary>
        [SerializeField] private int2 questBoardSizeLimit = new int2(4, 3);
        [SerializeField] private Sprite questBoardIcon;

        public QuestColorSettings QuestColorSettings => questColorSettings;
        public int2 QuestBoardSizeLimit => questBoardSizeLimit;
        public Sprite QuestBoardIcon => questBoardIcon;
    }

    /// <summary>
    /// The menu entry creates the asset in the editor, and its data is the QuestSettings above.
    /// </summary>
    [CreateAssetMenu(menuName = "Modules/Quests/Settings")]
    public class QuestsBaseSettings : BaseSettings<QuestsBaseSettings, QuestSettings>
    {
    }
}
