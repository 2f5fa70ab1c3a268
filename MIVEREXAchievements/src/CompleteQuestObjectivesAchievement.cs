/*
 * Achievement that completes when every quest ID listed in the asset is reported completed by the
 * quest controller.
 */
using MIVEREX.Quests;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Achievements
{
	[CreateAssetMenu(menuName = "Modules/Achievements/CompleteQuestObjectivesAchievement", fileName = "CompleteQuestObjectivesAchievement")]
	public class CompleteQuestObjectivesAchievement : AchievementBase
	{
		[System.Serializable]
		private class QuestEntry
		{
			public string questID;
		}

		[SerializeField]
		private List<QuestEntry> questsToComplete = new List<QuestEntry>();

		public override void Init() { }
		public override void Deinit() { }

		public override bool CheckState()
		{
			// With no quests configured, this achievement can never unlock.
			if (questsToComplete.Count == 0)
				return false;

			// The check stops at the first quest that is not completed.
			foreach (QuestEntry entry in questsToComplete)
			{
				if (!QuestController.IsQuestCompleted(entry.questID))
					return false;
			}

			return true;
		}
	}
}
