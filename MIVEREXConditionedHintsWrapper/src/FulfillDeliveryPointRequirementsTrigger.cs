/*
 * Shows a hint once the items already delivered to one active delivery point, plus what the player
 * holds in the inventory, cover all of that point's requirements. The check reruns on every
 * inventory addition, and the trigger unsubscribes after the first success.
 */
using MIVEREX.DeliveryPoints;
using MIVEREX.Hints;
using MIVEREX.Interior;
using MIVEREX.Inventory;
using MIVEREX.Items;
using UnityEngine;

namespace MIVEREX.ConditionedHintsWrapper
{
    [CreateAssetMenu(
        menuName = "Modules/Hints/FulfillDeliveryPointRequirementsTrigger",
        fileName = "FulfillDeliveryPointRequirementsTrigger",
        order = 0
    )]
    public class FulfillDeliveryPointRequirementsTrigger : ConditionedHintTrigger
    {
        #region Public Methods

        public override void Init() => InventoryController.OnAnyItemAddedToInv.AddListener(Trigger);

        public override void Deinit()
        {
            base.Deinit();
            InventoryController.OnAnyItemAddedToInv.RemoveListener(Trigger);
        }

        #endregion

        #region Private Fields

        [SerializeField]
        private string deliveryPointID;

        #endregion

        #region Private Methods

        private void Trigger(Item item, int amount)
        {
            if (Check())
            {
                HintsViewController.ShowHint(hintText: GetCurrentHint());
                Deinit();
            }
        }

        private bool Check()
        {
            // Starts as a default pair whose Value is null. A deliveryPointID not found among the
            // active points leaves it that way.
            var requiredDeliveryPoint = new System.Collections.Generic.KeyValuePair<UnityEngine.Transform, DeliveryPointState>();
            foreach (var deliveryPoint in DeliveryPointsController.ActiveDeliveryPoints)
            {
                if (deliveryPoint.Value.DeliveryPointID == deliveryPointID)
                {
                    requiredDeliveryPoint = deliveryPoint;
                    break;
                }
            }

            // If no active point has the configured ID, the hint cannot fire yet.
            if (requiredDeliveryPoint.Value == null)
            {
                return false;
            }

            // RequiredItems and DeliveredItemCounts are read at the same index, so entry i of each
            // describes the same item. Needing 5 with 2 delivered and 3 in the inventory passes,
            // because 5 is not above 2 + 3. With 2 in the inventory it fails.
            for (int i = 0; i < requiredDeliveryPoint.Value.RequiredItems.Count; ++i)
            {
                var reqItem = requiredDeliveryPoint.Value.RequiredItems[i];
                int deliveredItemCount = requiredDeliveryPoint.Value.DeliveredItemCounts[i];
                int itemCountFromOtherStorages = InventoryController.GetTotalItemCount(reqItem.item);
                if (reqItem.count > (deliveredItemCount + itemCountFromOtherStorages))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
