using System;
using MIVEREX.SaveLoading;

namespace MIVEREX.Time
{
    [Serializable]
    public class GameTimeSaveData : ISaveData
    {
        /// <summary>
        /// Game seconds since the new game started.
        /// </summary>
        public float gameTime;
    }
}
