/*
 * Achievement that completes once every region in the regions database has been visited, looked up
 * by each region's guid; an empty database counts as complete.
 */
using MIVEREX.Regions;
using UnityEngine;

namespace MIVEREX.Achievements
{
	[CreateAssetMenu(menuName = "Modules/Achievements/DiscoverAllRegionsAchievement", fileName = "DiscoverAllRegionsAchievement")]
	public class DiscoverAllRegionsAchievement : AchievementBase
	{
		public override void Init() { }
		public override void Deinit() { }

		public override bool CheckState()
		{
			foreach (RegionData region in RegionsDatabase.Regions)
			{
				if (!RegionsController.IsRegionVisited(region.guid))
					return false;
			}

			return true;
		}
	}
}
