/*
 * Wrappers over Time.timeScale and Time.deltaTime. Pausing sets the scale to 0, which also zeroes
 * DeltaTime, and resuming sets it to 1 rather than to any earlier value.
 */
using UnityEngine;

namespace ALVETRO
{
    public static class GameTimeUtility
    {
        public static float TimeScale
        {
            get => Time.timeScale;
            set => Time.timeScale = value;
        }

        public static float DeltaTime => Time.deltaTime;

        public static void PauseGame()
        {
            TimeScale = 0;
        }

        public static void ResumeGame()
        {
            TimeScale = 1;
        }
    }
}
