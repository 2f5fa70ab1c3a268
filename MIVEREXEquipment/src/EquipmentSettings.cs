/*
 * Holds the serialized equipment options: whether opening the view pauses game time (on by
 * default), and the sprites the popup gives to pressed and unpressed tabs.
 */
using UnityEngine;

namespace MIVEREX.Equipment
{
    [System.Serializable]
    public class EquipmentSettings
    {
        [SerializeField] private bool pauseTimeOnOpenView = true;
        [SerializeField] private Sprite tabButtonPressedSprite;
        [SerializeField] private Sprite tabButtonDefaultSprite;

        public bool PauseTimeOnOpenView => pauseTimeOnOpenView;
        public Sprite TabButtonPressedSprite => tabButtonPressedSprite;
        public Sprite TabButtonDefaultSprite => tabButtonDefaultSprite;
    }
}
