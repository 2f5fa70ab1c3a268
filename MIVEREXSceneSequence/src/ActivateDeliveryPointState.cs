/*
 * Makes a delivery point available and active by passing the serialized ID to the delivery point
 * controller, first adding it and then activating it. The state completes in the same frame it
 * starts.
 */
using MIVEREX.DeliveryPoints;
using System.Collections;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Activate Delivery Point State", fileName = "RemoveDeliveryPointState", order = 6)]
    public class ActivateDeliveryPointState : SequenceState
    {
        [SerializeField]
        private DeliveryPointID deliveryPointID;

        public override bool IsComplete() => isComplete;

        public override IEnumerator Execute()
        {
            // The ID is added before it is activated, and both calls use the same serialized ID.
            DeliveryPointsController.AddDeliveryPoint(deliveryPointID.ID);
            DeliveryPointsController.ActivateDeliveryPoint(deliveryPointID.ID);
            Debug.Log($"[SEQUENCE] Activating delivery point with ID: {deliveryPointID.ID}");
            isComplete = true;
            yield break;
        }
    }
}
