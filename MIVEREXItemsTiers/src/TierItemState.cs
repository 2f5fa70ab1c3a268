/*
 * Unlock states of a tier item; SelectItem in TiersPopup keeps the tooltip open only for
 * AvailableToUnlock.
 */
namespace MIVEREX.Items.Tiers
{
    public enum TierItemState
    {
        Locked,
        UnavailableToUnlock,
        AvailableToUnlock,
        Unlocked,
    }
}
