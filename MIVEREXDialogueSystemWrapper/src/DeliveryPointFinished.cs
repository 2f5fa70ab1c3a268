/*
 * Condition asset that passes once the delivery point chosen in the inspector is reported
 * completed by DeliveryPointsController.
 */
namespace MIVEREX.DialogueSystemWrapper
{
    using System.Collections.Generic;
    using System.Linq;
    using DeliveryPoints;
    using NaughtyAttributes;
    using UnityEngine;

    [CreateAssetMenu(menuName = "Modules/DialogueSystemWrapper/DeliveryPointCondition", fileName = "DeliveryPointCondition")]
    public class DeliveryPointFinished : CustomCondition
    {
        [SerializeField, Dropdown(nameof(GetAllIds))] private string deliveryPointId;

        public override bool Check()
        {
            return DeliveryPointsController.IsCompleted(deliveryPointId);
        }

        /// <summary>
        /// Supplies the inspector dropdown with every delivery point id in DeliveryPointDatabase,
        /// in database order.
        /// </summary>
        private IReadOnlyList<string> GetAllIds()
        {
            return DeliveryPointDatabase.DeliveryPointsData
                .Select(x => x.DeliveryPointID)
                .ToList();
        }
    }
}
