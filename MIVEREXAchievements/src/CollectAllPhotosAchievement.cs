/*
 * Achievement that completes once every photo in the journal database has been collected; it
 * returns false at the first uncollected photo and true when the database is empty.
 */
using MIVEREX.Journal;
using UnityEngine;

namespace MIVEREX.Achievements
{
	[CreateAssetMenu(fileName = "CollectAllPhotosAchievement", menuName = "Modules/Achievements/CollectAllPhotosAchievement")]
	public class CollectAllPhotosAchievement : AchievementBase
	{
		public override void Init() { }
		public override void Deinit() { }

		public override bool CheckState()
		{
			foreach (var photo in JournalDatabase.PhotosDatabase)
			{
				if (!JournalController.IsPhotoCollected(photo.Id))
					return false;
			}

			return true;
		}
	}
}
