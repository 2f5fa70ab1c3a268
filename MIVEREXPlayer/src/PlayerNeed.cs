namespace MIVEREX.Player
{
    /// <summary>
    /// The player's needs. The values run 0..2 because PlayerController keeps one state per value
    /// and indexes them by (int)need; Energy is 0 (PlayerDependencyInjector reads NeedStates[0] as
    /// energy). Serialized in the need settings, so the order must stay.
    /// </summary>
    public enum PlayerNeed
    {
        Energy = 0,
        Hunger = 1,
        Temperature = 2
    }
}
