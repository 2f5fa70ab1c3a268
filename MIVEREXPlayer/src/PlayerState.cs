namespace MIVEREX.Player
{
    /// <summary>
    /// The player's animation states (serialized in PlayerAnimationStateSettingsDefaults).
    /// </summary>
    public enum PlayerState
    {
        Idle,
        Walking,
        Attack,
        Blocking,
        Dash,
        Dead,
        Pickup,
        SpecialAction,
        LayingOnBed,
        WakeUp
    }
}
