/*
 * Achievement that completes when the survived-days streak reaches streakLength; with the default
 * of 5, a streak of 5 or more passes and 4 fails.
 */
using MIVEREX.SurvivedStreak;
using UnityEngine;

namespace MIVEREX.Achievements
{
	[CreateAssetMenu(menuName = "Modules/Achievements/SurviveDayStreakAchievement", fileName = "SurviveDayStreakAchievement")]
	public class SurviveDayStreakAchievement : AchievementBase
	{
		[SerializeField]
		private int streakLength = 5;

		public override void Init() { }
		public override void Deinit() { }

		public override bool CheckState()
		{
			return SurvivedStreakController.DaysSurvivedInARow >= streakLength;
		}
	}
}
