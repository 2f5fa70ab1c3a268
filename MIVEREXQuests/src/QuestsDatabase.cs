using System;
using System.Collections.Generic;
using ALVETRO;
using Unity.Mathematics;
using UnityEngine;

namespace MIVEREX.Quests
{
    /// <summary>
    /// One objective: its trigger counts progress towards the goal.
    /// </summary>
    [Serializable]
    public class QuestObjective
    {
        public string Description;
        public QuestTrigger Trigger;
        public int Goal = 1;
    }

    /// <summary>
    /// The objectives shown together; the next set follows when all of them are met.
    /// </summary>
    [Serializable]
    public class QuestObjectiveSet
    {
        public List<QuestObjective> Objectives = new List<QuestObjective>();
    }

    [Serializable]
    public class QuestData
    {
        public string QuestID;
        public string QuestTitle;
        public string QuestDescriptionShort;
        public string QuestDescription;
        public int2 PositionOnTheBoard;
        public QuestType Type;
        public int CompletedExp;
        public bool IsOnTheBoard = true;
        /// <summary>
        /// The quest is accepted when this fires; without one it starts with the game.
        /// </summary>
        public QuestTrigger StartTrigger;
        public List<QuestObjectiveSet> ObjectiveSets = new List<QuestObjectiveSet>();
    }

    [CreateAssetMenu(menuName = "Modules/Quests/Database")]
    public class QuestsDatabase : ScriptableSingleton<QuestsDatabase>
    {
        [SerializeField] private List<QuestData> quests = new List<QuestData>();

        public static IReadOnlyList<QuestData> Quests => Instance.quests;

        public static QuestData GetQuestByID(string questID) => Instance.quests.Find(q => q.QuestID == questID);

        public static List<string> GetAllQuestIDs() => Instance.quests.ConvertAll(q => q.QuestID);
    }
}
