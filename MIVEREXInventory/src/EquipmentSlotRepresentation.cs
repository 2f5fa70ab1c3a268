/*
 * Serializable pairing of an equipment target slot with the UI Image that displays it.
 */
using System;
using MIVEREX.Items;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Inventory
{
    [Serializable]
    public struct EquipmentSlotRepresentation
    {
        public ItemTargetSlot targetSlot;
        public Image image;
    }
}
