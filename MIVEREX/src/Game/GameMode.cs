namespace MIVEREX.Game
{
    /// <summary>
    /// How the running level is played; views that have no part in a mode skip their Init in it.
    /// </summary>
    public enum GameMode
    {
        Normal,
        Creative,
        Editor,
        UnitTests
    }
}
