/*
 * Condition asset whose Check returns true when DeliveryPointsController reports the selected
 * delivery point id as completed.
 */
namespace MIVEREX.DialogueSystemWrapper
{
    using System.Collections.Generic;
    using System.Linq;
    using DeliveryPoints;
    using NaughtyAttributes;
    using UnityEngine;

    [CreateAssetMenuAttribute(menuName = "Modules/DialogueSystemWrapper/DeliveryPointCondition", fileName = "DeliveryPointCondition")]
    public class DeliveryPointFinishedCustomCondition : CustomCondition
    {
        [SerializeField, Dropdown(nameof(GetAllIds))] private string deliveryPointId;

        public override bool Check()
        {
            return DeliveryPointsController.IsCompleted(deliveryPointId);
        }

        /// <summary>
        /// Builds the inspector dropdown choices from all DeliveryPointID values in
        /// DeliveryPointDatabase, keeping their order.
        /// </summary>
        private IReadOnlyList<string> GetAllIds()
        {
            return DeliveryPointDatabase.DeliveryPointsData
                .Select(x => x.DeliveryPointID)
                .ToList();
        }
    }
}
