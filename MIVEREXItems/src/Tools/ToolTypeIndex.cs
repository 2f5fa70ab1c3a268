/*
 * Serializable wrapper holding a single integer index for tool types.
 */
using System;

namespace MIVEREX.Items.Tools {
    [Serializable] public struct ToolTypeIndex { public int index; }
}
