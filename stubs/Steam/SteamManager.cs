// Stand-in for the Steam platform behind ALVETRO.ThirdParty.Steam.SteamManager: always initialized; records each achievement unlocked.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace ALVETRO.ThirdParty.Steam
{
    public static class SteamManager
    {
        private static readonly List<string> s_unlocked = new List<string>();

        static SteamManager() => Engine.Resetting += () =>
        {
            s_unlocked.Clear();
            Initialized = true;
        };

        /// <summary>True: the platform is up. Stand-in only: a test may set it false (Steam down); reset sets it true.</summary>
        public static bool Initialized { get; set; } = true;

        /// <summary>Stand-in only: every id unlocked, in order (cleared on Engine.Resetting).</summary>
        public static IReadOnlyList<string> UnlockedAchievements => s_unlocked;

        /// <summary>Unlocks the achievement; true when the unlock took (always, while initialized).</summary>
        public static bool UnlockAchievement(string id)
        {
            if (!Initialized) return false;
            s_unlocked.Add(id);
            return true;
        }
    }
}
