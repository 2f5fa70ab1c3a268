/*
 * Two button categories, gameplay and settings, as plain enum values.
 */
namespace ALVETRO
{
    public enum AlvetroButtonType
    {
        GameplayButton,
        SettingsButton
    }
}
