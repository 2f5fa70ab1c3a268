/*
 * Serializable wrapper holding a single integer index for meal types.
 */
using System;

namespace MIVEREX.Items.Meals {
    [Serializable] public struct MealTypeIndex { public int index; }
}
