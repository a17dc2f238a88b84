/*
 * Extension methods on Enum: a bitwise test that every bit of a flag is set in a value, and an int
 * equality check.
 */
using System;

namespace TalviMex.Controls
{
    public static class FlagsHelper {
        /// <summary>
        /// Both values are widened to ulong. With Saving 0x49, OperationInProgress 0x9 gives 0x49
        /// &amp; 0x9 = 0x9, so true, but Calculation 0x19 gives 0x09, so false. A flag of zero is
        /// always contained.
        /// </summary>
        public static bool Contains(this Enum keys, Enum flag) {
            ulong num = Convert.ToUInt64(keys);
            ulong num2 = Convert.ToUInt64(flag);
            return (num & num2) == num2;
        }

        public static bool IsIdenticalTo<T>(this Enum type, T enumFlag) {
            // Unboxing to int works only for values whose underlying type is int; a byte-based
            // enum such as SelectionType throws InvalidCastException here.
            return (int)(object)type == (int)(object)enumFlag;
        }
    }
}
