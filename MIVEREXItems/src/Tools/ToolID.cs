/*
 * A serializable value type that wraps one integer id. Equality, the == and != operators and the
 * hash code all depend only on that id.
 */
using System;
using UnityEngine;

namespace MIVEREX.Items.Tools
{
    [Serializable]
    public struct ToolID
    {
        public int id;

        public override readonly bool Equals(object obj)
        {
            // A boxed ToolID compares by id; null or a boxed value of any other type returns
            // false.
            if (obj is ToolID)
            {
                ToolID otherToolID = (ToolID)obj;

                return id == otherToolID.id;
            }

            return false;
        }

        public override readonly int GetHashCode()
        {
            return HashCode.Combine(id);
        }

        public static bool operator ==(ToolID a, ToolID b)
        {
            return a.id == b.id;
        }

        public static bool operator !=(ToolID a, ToolID b)
        {
            return !(a == b);
        }
    }
}
