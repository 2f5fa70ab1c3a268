/*
 * Base asset for achievements: a serialized ID, Init/Deinit lifecycle hooks and a CheckState
 * completion test.
 */
using UnityEngine;

namespace MIVEREX.Achievements
{
	public abstract class AchievementBase : ScriptableObject
	{
		[field: SerializeField]
		public string ID { get; private set; }

		public abstract void Init();
		public abstract void Deinit();

		public abstract bool CheckState();
	}
}
