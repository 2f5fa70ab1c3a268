/*
 * Serializable containers for saved delivery point progress: delivered item counts keyed by point
 * ID, finished point IDs, the tracked point and points added at runtime.
 */
using MIVEREX.SaveLoading;
using System;
using System.Collections.Generic;

namespace MIVEREX.DeliveryPoints
{
    [Serializable]
    public class DeliveryPointSaveData : ISaveData
    {
        public List<DeliveryPointStateData> DeliveryPointStates = new List<DeliveryPointStateData>();
        public string[] FinishedDeliveryPointIds;
        public bool IsTrackingDeliveryPoint;
        public string TrackedDeliveryPointID;
        public string[] RuntimeAddedDeliveryPoints;
    }

    [Serializable]
    public class DeliveryPointStateData
    {
        public string DeliveryPointID;
        public int[] DeliveredItemCounts;
    }
}
