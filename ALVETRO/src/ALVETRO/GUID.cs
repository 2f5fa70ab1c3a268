/*
 * Generate fills the id from a fresh System.Guid. Equality and hashing compare both halves, and
 * ToString prints them as hex.
 */
using System;
using UnityEngine;

namespace ALVETRO
{
    /// <summary>
    /// 128-bit id kept as two longs so that it serializes as plain fields; all zero (default) is
    /// the invalid id.
    /// </summary>
    [Serializable]
    public struct GUID : IEquatable<GUID>
    {
        [SerializeField] private long a;
        [SerializeField] private long b;

        public GUID(long a, long b)
        {
            this.a = a;
            this.b = b;
        }

        public static GUID Zero => default;

        public bool IsValid => a != 0 || b != 0;

        public static GUID Generate()
        {
            GUID id;
            // Repeats only when both halves come out zero, so a generated id is always valid.
            do
            {
                byte[] bytes = Guid.NewGuid().ToByteArray();
                // Bytes 0 to 7 give a and bytes 8 to 15 give b, read in the machine's byte order.
                id = new GUID(BitConverter.ToInt64(bytes, 0), BitConverter.ToInt64(bytes, 8));
            } while (!id.IsValid);

            return id;
        }

        public bool Equals(GUID other) => a == other.a && b == other.b;
        public override bool Equals(object obj) => obj is GUID other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(a, b);
        public static bool operator ==(GUID left, GUID right) => left.Equals(right);
        public static bool operator !=(GUID left, GUID right) => !left.Equals(right);

        /// <summary>
        /// Each half is 16 zero-padded lowercase hex digits, so the text is always 32 characters
        /// long; a = -1 prints as sixteen f's.
        /// </summary>
        public override string ToString() => $"{a:x16}{b:x16}";
    }
}
