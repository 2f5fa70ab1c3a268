namespace MIVEREX.Player
{
    /// <summary>
    /// Growth functions of a need's change rate (see PlayerSettings.CHANGE_RATE_FUNCTION_MAP).
    /// </summary>
    public enum ChangeRateFunction
    {
        LOG2,
        LOG10,
        LINEAR,
        SQRT,
        EXP
    }
}
