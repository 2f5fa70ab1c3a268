/*
 * Declares the equipment slot flags and the item type categories. Each slot is a single bit, so
 * slots combine with bitwise OR. ANY sets every bit, so masking any combination with it leaves
 * that combination unchanged.
 */
using System;
using NaughtyAttributes;
using MIVEREX.Items.Clothes;
using MIVEREX.Items.Ingredients;
using MIVEREX.Items.Materials;
using MIVEREX.Items.Meals;
using MIVEREX.Items.Tools;
using UnityEngine;

namespace MIVEREX.Items {
    [Flags] public enum ItemTargetSlot {
        None = 0b0,
        Tool = 0b1,
        Head = 0b10,
        Body = 0b100,
        Feet = 0b1000,
        Hands = 0b10000,
        Legs = 0b100000,
        Misc = 0b1000000,
        ANY = ~0b0,
    }
    
    public enum ItemType {
        None,
        Tool,
        Material,
        Ingredient,
        Meal,
        Clothes,
        /// <summary>
        /// Older name of Clothes, still used by the player's clothing code.
        /// </summary>
        Cloth = Clothes,
    }
}
