/*
 * Achievement that completes once every note in the journal database has been collected; it
 * returns false at the first uncollected note and true when the database is empty.
 */
using MIVEREX.Journal;
using UnityEngine;

namespace MIVEREX.Achievements
{
	[CreateAssetMenu(fileName = "CollectAllNotesAchievement", menuName = "Modules/Achievements/CollectAllNotesAchievement")]
	public class CollectAllNotesAchievement : AchievementBase
	{
		public override void Init() { }
		public override void Deinit() { }

		public override bool CheckState()
		{
			foreach (var note in JournalDatabase.NotesDatabase)
			{
				if (!JournalController.IsNoteCollected(note.Id))
					return false;
			}

			return true;
		}
	}
}
