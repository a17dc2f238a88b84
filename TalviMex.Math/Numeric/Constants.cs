/*
 * Lazily creates one shared complex constant on first read and holds a Random instance that is
 * shared across the program.
 */
using System;

namespace TalviMex.Math.Numeric
{
    public class Constants
    {
        public static TComplex EI
        {
            get
            {
                if (ei == null)
                {
                    ei = new TComplex(0.540302305868139, 0.841470984807896);
                }
                return ei;
            }
        }
        public static Random random = new Random();
        static TComplex ei = null;
    }
}
