/*
 * Tracks which of a fixed set of screen slots hold a notification view, hands out the lowest-index
 * free slot and moves the view onto that slot's position. Init must run before any other call,
 * since it builds the availability array.
 */
using UnityEngine;

namespace MIVEREX.Notifications
{
    public class NotificationPanel : MonoBehaviour
    {
        [SerializeField]
        private RectTransform[] notificationSlots;

        private bool[] _slotsAvailability;
        private bool          _initialized;
        
        public void Init()
        {
            _slotsAvailability = new bool[notificationSlots.Length];
            for (var i = 0; i < _slotsAvailability.Length; i++) 
                _slotsAvailability[i] = true;
            
            _initialized = true;
        }

        public bool TryPositionNotificationView(NotificationView view, out int slotID)
        {
            for (var i = 0; i < _slotsAvailability.Length; i++)
            {
                if (!_slotsAvailability[i]) continue;
                
                _slotsAvailability[i] = false;
                view.transform.position = notificationSlots[i].transform.position;
                slotID = i;
                
                return true;
            }

            slotID = -1;
            
            return false;
        }

        /// <summary>
        /// slotID must be an index returned by TryPositionNotificationView; once freed, the slot
        /// can be handed out again.
        /// </summary>
        public void FreeSlot(int slotID)
        {
            _slotsAvailability[slotID] = true;
        }
    }
}
