/*
 * Serializable wrapper holding a single integer index for clothes types.
 */
using System;

namespace MIVEREX.Items.Clothes {
    [Serializable] public struct ClothesTypeIndex {
        public int index;
    }
}
