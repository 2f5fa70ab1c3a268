/*
 * Serializable wrapper holding a single integer index for material types.
 */
using System;

namespace MIVEREX.Items.Materials {
    [Serializable] public struct MaterialTypeIndex { public int index; }
}
