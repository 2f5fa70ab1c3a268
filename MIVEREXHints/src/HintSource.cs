namespace MIVEREX.Hints
{
    /// <summary>
    /// Who asked for a hint.
    /// </summary>
    public enum HintSource
    {
        System,
        Game,
        GameEvent,
        DayNightCycle,
    }
}
