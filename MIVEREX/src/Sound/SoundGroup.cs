/*
 * Three sound groups; their int values follow declaration order, 0 to 2.
 */
namespace MIVEREX.Sound
{
    public enum SoundGroup
    {
        Master,
        Music,
        SFX
    }
}
