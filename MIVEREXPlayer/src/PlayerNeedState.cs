/*
 * Holds the current amount and recent change data for one player need.
 */
namespace MIVEREX.Player
{
    public class PlayerNeedState
    {
        public PlayerNeed NeedType;
        public float CurrentAmount;
        public float LastDelta;
        public float LastDeltaPerSecond;
        public float AdditionalChangeRate;
    }
}
