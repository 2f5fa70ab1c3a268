/*
 * Singleton asset that holds the assigned list of achievement assets, which the static
 * Achievements property exposes as a read-only list through the shared Instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Achievements
{
	[CreateAssetMenu(fileName = "AchievementDatabase", menuName = "Modules/Achievements/AchievementDatabase")]
	public class AchievementDatabase : ALVETRO.ScriptableSingleton<AchievementDatabase>
	{
		[SerializeField]
		private List<AchievementBase> achievements;

		public static IReadOnlyList<AchievementBase> Achievements => Instance.achievements;
	}
}
