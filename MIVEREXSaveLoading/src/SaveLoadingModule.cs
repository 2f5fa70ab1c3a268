using System;

namespace MIVEREX.SaveLoading
{
    /// <summary>
    /// What a controller registers in its Preinit: the type its stored text is read back into, and
    /// the call that gathers its current state when the game is saved.
    /// </summary>
    public class SaveLoadingModule
    {
        public Type SaveDataType;
        public Func<ISaveData> PerformSave;
    }
}
