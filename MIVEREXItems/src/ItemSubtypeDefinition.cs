/*
 * A serializable key made of an item type and a subtype number. It compares both fields, so it can
 * key dictionaries and sets. Two values with the same type and subtype are equal and hash alike.
 */
using System;
using UnityEngine;

namespace MIVEREX.Items
{
    /// <summary>
    /// An item type and subtype without the id: every item of that subtype.
    /// </summary>
    [Serializable]
    public struct ItemSubtypeDefinition : IEquatable<ItemSubtypeDefinition>
    {
        [SerializeField] private ItemType itemType;
        [SerializeField] private int itemSubtype;

        public ItemSubtypeDefinition(ItemType itemType, int itemSubtype)
        {
            this.itemType = itemType;
            this.itemSubtype = itemSubtype;
        }

        public bool Equals(ItemSubtypeDefinition other) => itemType == other.itemType && itemSubtype == other.itemSubtype;
        public override bool Equals(object obj) => obj is ItemSubtypeDefinition other && Equals(other);
        /// <summary>
        /// Hashes exactly the two fields Equals compares, with the enum cast to int, so equal
        /// values always give equal hashes.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine((int)itemType, itemSubtype);
    }
}
