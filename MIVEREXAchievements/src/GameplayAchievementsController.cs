/*
 * Unlocks gameplay achievements through Steam. Init clones each database asset, so per-instance
 * state lives on the copy, and unlocks any achievement already met. LateUpdate then checks one
 * remaining achievement per call, walking down the list and wrapping. An achievement leaves the
 * list only after the Steam unlock succeeds, so failed unlocks are retried.
 */
using ALVETRO.ThirdParty.Steam;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Achievements
{
	public static class GameplayAchievementsController
	{
		private static readonly List<AchievementBase> _achievements = new List<AchievementBase>();
		private static bool _initialized;
		/// <summary>
		/// Round-robin position, moved down one step per LateUpdate.
		/// </summary>
		private static int _achievementToCheckIndex;

		public static void Init()
		{
			foreach (AchievementBase achievement in AchievementDatabase.Achievements)
			{
				AchievementBase instAchievement = Object.Instantiate(achievement);
				instAchievement.Init();

				_achievements.Add(instAchievement);
			}

			_achievementToCheckIndex = _achievements.Count - 1;

			// Going backwards lets RemoveAt drop entries without shifting those still unchecked.
			for (int i = _achievements.Count - 1; i >= 0; i--)
			{
				AchievementBase achievement = _achievements[i];
				if (achievement.CheckState() && UnlockAchievement(achievement.ID))
				{
					achievement.Deinit();
					Object.Destroy(achievement);
					_achievements.RemoveAt(i);
				}
			}

			_initialized = true;
		}

		public static bool UnlockAchievement(string id)
		{
			return SteamManager.Initialized && SteamManager.UnlockAchievement(id);
		}

		public static void LateUpdate()
		{
			if (!_initialized)
				return;

			CheckNextAchievement();
		}

		private static void CheckNextAchievement()
		{
			if (_achievements.Count == 0)
				return;

			// Removals in Init can leave the index past the end; for example, with 4 achievements
			// the index starts at 3, and if 2 unlock it clamps to 1.
			_achievementToCheckIndex = Mathf.Clamp(_achievementToCheckIndex, 0, _achievements.Count - 1);

			AchievementBase achievement = _achievements[_achievementToCheckIndex];
			if (achievement.CheckState() && UnlockAchievement(achievement.ID))
			{
				achievement.Deinit();
				Object.Destroy(achievement);
				_achievements.RemoveAt(_achievementToCheckIndex);
			}

			_achievementToCheckIndex--;

			// Wraps to the new last element so the scan restarts from the end.
			if (_achievementToCheckIndex < 0)
				_achievementToCheckIndex = _achievements.Count - 1;
		}

		public static void Deinit()
		{
			foreach (AchievementBase achievement in _achievements)
			{
				achievement.Deinit();
                Object.Destroy(achievement);
			}

			_achievements.Clear();
			_initialized = false;
        }
	}
}
