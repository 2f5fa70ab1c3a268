/*
 * Asset holding the minimum number of seconds between cooldown-checked floating texts.
 */
namespace ALVETRO.FloatingText
{
    using UnityEngine;

    [CreateAssetMenu(menuName = "FloatingText/Settings")]
    public class FloatingTextSettings : ScriptableObject
    {
        public float              cooldown;
    }
}
