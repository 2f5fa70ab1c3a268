/*
 * Serializable snapshot of one storage slot: its item, its slot index and its stacked count.
 */
using System;
using MIVEREX.Items;
using UnityEngine;

namespace MIVEREX.Inventory
{
    [Serializable]
    public struct PersistentSlotState
    {
        public Item ItemState;
        public int Index;
        public int ContainedItemCount;
    }
}
