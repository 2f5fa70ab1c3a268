namespace MIVEREX.Game
{
    /// <summary>
    /// The play mode of the running level, set by the main scene from the level config.
    /// </summary>
    public static class GameContext
    {
        public static GameMode GameMode { get; private set; }

        public static void Init(GameMode mode)
        {
            GameMode = mode;
        }
    }
}
