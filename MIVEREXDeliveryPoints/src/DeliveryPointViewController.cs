/*
 * Links the delivery point popup to DeliveryPointsController through static state. Init must run
 * before any other call: it finds the popup in the scene, including inactive objects, subscribes
 * to point interactions and hands the popup its three button callbacks, which Deinit later undoes.
 * An interaction refreshes the popup from that point's state and then opens it. Delivering items
 * acts on the latest delivery point and refreshes again, completing closes the popup, and closing
 * raises OnDeliveryPointPopupClosed and resumes game time.
 */
using ALVETRO;
using MIVEREX.Sound;
using MIVEREX.Time;
using UnityEngine;

namespace MIVEREX.DeliveryPoints
{
    public static class DeliveryPointViewController
    {
        //Visual
        public static ALVETRO.Event OnDeliveryPointPopupClosed = new ALVETRO.Event();
        private static DeliveryPointPopup popup = null;

        public static void Init()
        {
            popup = Object.FindFirstObjectByType<DeliveryPointPopup>(FindObjectsInactive.Include);
            DeliveryPointsController.OnDeliveryPointInteractedWith.AddListener(OnDeliveryPointInteractedWith);
            popup.Init(OnDeliverItemsClicked, OnCompleteClicked, OnPopupClosed);
        }

        public static void Deinit()
        {
            DeliveryPointsController.OnDeliveryPointInteractedWith.RemoveListener(OnDeliveryPointInteractedWith);
            popup.Deinit();
            OnDeliveryPointPopupClosed.Clear();
        }

        public static void RefreshPopup(DeliveryPointState state)
        {
            popup.Refresh(state,
                DeliveryPointsController.AnyItemsCanBeDeliveredToPoint(state),
                state.IsCompleted,
                state.RequiredItems,
                state.DeliveredItemCounts,
                DeliveryPointsController.ItemListGetterFunction.Invoke(),
                state.Title,
                state.InactiveText,
                state.ActiveText,
                state.CompleteButtonText,
                state.PreviewImage,
                DeliveryPointsController.Settings.CompletedCounterTextColorMaterial,
                DeliveryPointsController.Settings.UncompletedCounterTextColorMaterial,
                state.IsActive);
        }

        private static void OnDeliveryPointInteractedWith(Transform transform, DeliveryPointState state)
        {
            RefreshPopup(state);
            popup.Open();
        }

        private static void OnDeliverItemsClicked()
        {
            // The popup is refreshed from the state this call returns, so it shows the new counts
            // at once.
            var state = DeliveryPointsController.DeliverAvailableItemsToLatestDeliveryPoint();

            RefreshPopup(state);
            SoundController.PlayOneTimeSound2D(SoundDatabase.DeliverItemBoatSettings);

            // The extra sound plays on top of the delivery sound only when the point reports
            // completed after this delivery.
            if (state.IsCompleted)
                SoundController.PlayOneTimeSound2D(SoundDatabase.DeliveryPopupDeliverSettings);
        }

        private static void OnCompleteClicked()
        {
            // NeedsFixing is read before the completion call so the sound choice reflects the
            // point as it was when the button was pressed.
            bool needsFixing = DeliveryPointsController.FindLatestDeliveryPointState().NeedsFixing;
            DeliveryPointsController.TryCompleteLatestDeliveryPoint();
            popup.Close();
            SoundController.PlayOneTimeSound2D(needsFixing ? SoundDatabase.FixBoatSettings : SoundDatabase.DeliveryPopupDeliverSettings);
        }

        private static void OnPopupClosed()
        {
            OnDeliveryPointPopupClosed.Invoke();
            GameTimeController.ResumeGame();
        }
    }
}
