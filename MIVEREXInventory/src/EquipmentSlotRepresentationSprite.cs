/*
 * Serializable pairing of an equipment target slot with the sprite shown for it.
 */
using System;
using MIVEREX.Items;
using UnityEngine;

namespace MIVEREX.Inventory
{
    [Serializable]
    public struct EquipmentSlotRepresentationSprite
    {
        public ItemTargetSlot targetSlot;
        public Sprite sprite;
    }
}
