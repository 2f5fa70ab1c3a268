/*
 * Serializable inventory save payload: occupied storage and equipment slots as PersistentSlotState
 * entries, plus lifetime collection counts, filled on save and read back by Init.
 */
using System.Collections.Generic;
using MIVEREX.Items;
using MIVEREX.SaveLoading;


namespace MIVEREX.Inventory
{
    [System.Serializable]
    public class ItemCollectionStats
    {
        public ItemDefinition Item;
        public int Count;
    }


    [System.Serializable]
    public class InventorySaveData : ISaveData
    {
        public List<PersistentSlotState> StorageSlotStates = new(32);
        public List<PersistentSlotState> EquipmentSlotStates = new(8);
        public List<ItemCollectionStats> CollectedItems = new(32);
    }
}
