/*
 * Marks a scene object as a delivery point that can answer to one or more delivery point IDs, and
 * tracks which of them is current and whether the point is fixed. OnAllItemsDelivered stores the
 * new index, sets the fixed flag and swaps the standard view for the delivered view, but that swap
 * only happens on objects flagged as a fixing mechanic. Each DeliveryPointID entry picks its ID in
 * the inspector from the IDs listed in DeliveryPointDatabase.
 */
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace MIVEREX.DeliveryPoints
{
    public class DeliveryPointView : MonoBehaviour
    {
        public bool IsFixed => isFixed;
        /// <summary>
        /// Indexes the list directly, so currentIndex must lie between 0 and MaxIndex, and an empty
        /// list throws here.
        /// </summary>
        public DeliveryPointID CurrentDeliveryPointID => deliveryPointIDs[currentIndex];
        public int CurrentIndex { get => currentIndex; set => currentIndex = value; }

        /// <summary>
        /// Is -1 when the list is empty.
        /// </summary>
        public int MaxIndex => deliveryPointIDs.Count - 1;
        public bool IsFixingMechanic => isFixingMechanic;

        [FormerlySerializedAs("deliveryPointID")]
        [SerializeField]
        private List<DeliveryPointID> deliveryPointIDs;

        [SerializeField]
        private GameObject standardView;

        [SerializeField]
        private GameObject deliveredView;

        [SerializeField]
        private bool isFixingMechanic;

        [SerializeField]
        private bool isInitiallyInteractable = true;

        private int currentIndex;
        private bool isFixed;

        public bool IsInitiallyInteractable => isInitiallyInteractable;

        public void OnAllItemsDelivered(int newIndex)
        {
            currentIndex = newIndex;
            isFixed = true;
            SetViewState(true);
        }

        public void SetViewState(bool isDelivered)
        {
            if (!isFixingMechanic)
                return;

            if (standardView != null)
                standardView.SetActive(!isDelivered);
            if (deliveredView != null)
                deliveredView.SetActive(isDelivered);
        }

        public bool CheckIfContainsId(string deliveryPointId, out int index)
        {
            index = -1;

            // Only the first entry whose ID matches exactly is found, so duplicate IDs report the
            // earlier position; on no match index stays -1 and the result is false.
            DeliveryPointID firstOrDefault = deliveryPointIDs.Find(x => x.ID == deliveryPointId);
            if (firstOrDefault != null)
            {
                index = deliveryPointIDs.IndexOf(firstOrDefault);
                return true;
            }
            return false;
        }
    }

    [System.Serializable]
    public class DeliveryPointID
    {
        [Dropdown("GetAllIds")]
        public string ID;

        private IReadOnlyList<string> GetAllIds()
        {
            return DeliveryPointDatabase.DeliveryPointsData.Select(x => x.DeliveryPointID).ToList();
        }
    }
}
