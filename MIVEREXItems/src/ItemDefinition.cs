using System;
using UnityEngine;

namespace MIVEREX.Items
{
    /// <summary>
    /// Identity of one item kind: its type, the subtype index within that type's catalogue and its
    /// id. Settings build a fresh value on every read, so equality is by value over all three;
    /// default is the type None.
    /// </summary>
    [Serializable]
    public struct ItemDefinition : IEquatable<ItemDefinition>
    {
        [SerializeField] private ItemType itemType;
        [SerializeField] private int itemSubtype;
        [SerializeField] private int id;

        public ItemDefinition(ItemType itemType, int itemSubtype, int id)
        {
            this.itemType = itemType;
            this.itemSubtype = itemSubtype;
            this.id = id;
        }

        public ItemType ItemType => itemType;
        public int ItemSubtype => itemSubtype;

        public bool IsItemType(ItemType type, int subtype) => itemType == type && itemSubtype == subtype;

        public bool Equals(ItemDefinition other) => itemType == other.itemType && itemSubtype == other.itemSubtype && id == other.id;
        public override bool Equals(object obj) => obj is ItemDefinition other && Equals(other);
        public override int GetHashCode() => HashCode.Combine((int)itemType, itemSubtype, id);

        public static bool operator ==(ItemDefinition a, ItemDefinition b) => a.Equals(b);
        public static bool operator !=(ItemDefinition a, ItemDefinition b) => !a.Equals(b);

        public override string ToString() => $"{(int)itemType}:{itemSubtype}:{id}";
    }
}
