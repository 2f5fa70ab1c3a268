/*
 * Achievement that completes when each listed delivery point is reported completed, looked up by
 * the ID each DeliveryPointID carries.
 */
using MIVEREX.DeliveryPoints;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Achievements
{
	[CreateAssetMenu(menuName = "Modules/Achievements/FinishDeliveryPointAchievement", fileName = "FinishDeliveryPointAchievement")]
	public class FinishDeliveryPointAchievement : AchievementBase
	{
		[SerializeField]
		private List<DeliveryPointID> deliveryPoints = new List<DeliveryPointID>();

		public override void Init() { }
		public override void Deinit() { }

		public override bool CheckState()
		{
			// Unlike the item and quest achievements, an empty list passes at once.
			foreach (DeliveryPointID id in deliveryPoints)
			{
				if (!DeliveryPointsController.IsDeliveryPointCompleted(id.ID))
					return false;
			}

			return true;
		}
	}
}
