/*
 * Serializable lootable save data: persistent storage states and respawn records, each list
 * pre-sized for eight entries.
 */
using System.Collections.Generic;
using MIVEREX.SaveLoading;

namespace MIVEREX.Lootables
{
    [System.Serializable]
    public class LootableSaveData : ISaveData
    {
        public List<PersistentStorageState> StorageStates = new(8);

        public List<StorageRespawnInfo> RespawnStates = new(8);
    }
}
