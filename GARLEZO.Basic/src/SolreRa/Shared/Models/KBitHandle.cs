/*
 * Extension methods read or set single bits of unsigned integers by zero-based offset. Each public
 * overload widens its value to ulong, passes its bit width to one shared helper, and casts the
 * result back.
 */
namespace SolreRa.Shared.Models
{
    public static class KBitHandle
    {
        public static bool BitGet(this ulong a, int bitOffset) => bitGet(a, bitOffset, 8 * 8);

        public static bool BitGet(this uint a, int bitOffset) => bitGet(a, bitOffset, 8 * 4);

        public static bool BitGet(this ushort a, int bitOffset) => bitGet(a, bitOffset, 8 * 2);

        public static bool BitGet(this byte a, int bitOffset) => bitGet(a, bitOffset, 8 * 1);

        /// <summary>
        /// An offset below zero or above max reads as false. For example, a = 5 (binary 101) with
        /// offset 2 gives true, and offset 1 gives false.
        /// </summary>
        private static bool bitGet(ulong a, int bitOffset, int max)
        {
            if (bitOffset > max || bitOffset < 0)
                return false;
            ulong bit = 1;
            bit <<= bitOffset;
            return (a & bit) != 0;
        }

        /// <summary>
        /// The setters take the value by ref, so they change the caller's variable or array element
        /// in place and cannot be called on a constant.
        /// </summary>
        public static void BitSet(this ref byte a, int bitOffset, bool b)
        {
            a = (byte)bitSet(a, bitOffset, b, 8 * 1);
        }
        public static void BitSet(this ref ushort a, int bitOffset, bool b)
        {
            a = (ushort)bitSet(a, bitOffset, b, 8 * 2);

        }
        public static void BitSet(this ref uint a, int bitOffset, bool b)
        {
            a = (uint)bitSet(a, bitOffset, b, 8 * 4);
        }
        public static void BitSet(this ref ulong a, int bitOffset, bool b)
        {
            a = bitSet(a, bitOffset, b, 8 * 8);
        }

        /// <summary>
        /// An offset out of range returns a unchanged. For example, a = 5 with offset 0 set to
        /// false gives 4, and offset 1 set to true gives 7.
        /// </summary>
        private static ulong bitSet(ulong a, int bitOffset, bool b, int max)
        {
            if (bitOffset > max || bitOffset < 0)
                return a;
            var bit = 1UL;
            bit <<= bitOffset;
            if (b)
            {
                a |= bit;
            }
            else
            {
                a &= ~bit;
            }
            return a;
        }
    }
}
