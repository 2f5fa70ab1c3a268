/*
 * Serializable wrapper holding a single integer index for ingredient types.
 */
using System;

namespace MIVEREX.Items.Ingredients {
    [Serializable] public struct IngredientTypeIndex {
        public int index;
    }
}
