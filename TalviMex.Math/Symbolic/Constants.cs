/*
 * Shared items for zero, one and two, getters that build a new zero or one on every read so
 * callers can change them safely, and text symbols.
 */
using System;

namespace TalviMex.Math.Symbolic
{
    public class Constants
    {
        // Copy constants for safe use
        public static MItem ZeroCopy => new MItem(0.0);
        public static MItem OneCopy => new MItem(1.0);

        public static readonly MItem Zero = new MItem(0.0);
        public static readonly MItem One = new MItem(1.0);
        public static readonly MItem Two = new MItem(2.0);

        public const string Pi = "π";
        public const string Infinity = "∞";
    }
}
