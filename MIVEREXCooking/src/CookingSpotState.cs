namespace MIVEREX.Cooking
{
    /// <summary>
    /// Runtime state of one cooking spot: its type, the burning time left, the renewable
    /// spot's burn-out countdown, whether the player built it and whether it burns.
    /// </summary>
    public class CookingSpotState
    {
        public CookingSpotType Type { get; set; }
        public float ActiveTimeRemaining { get; set; }
        public float Burnout { get; set; }
        public bool Built { get; set; }
        public bool Active { get; set; }

        public void Reset()
        {
            Type = null;
            ActiveTimeRemaining = 0f;
            Burnout = 0f;
            Built = false;
            Active = false;
        }
    }
}
