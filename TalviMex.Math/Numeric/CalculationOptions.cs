using System;
using System.Collections.Generic;

namespace TalviMex.Math.Numeric
{
    public class CalculationOptions
    {
        public bool IgnoreZeroPowerZeroException { get; set; }
        public int ApproximateEqualAccuracy { get; set; }
        public List<string> Substitutions { get; set; }
        /// <summary>
        /// Shared default; its settings can be changed by any caller.
        /// </summary>
        public static readonly CalculationOptions Empty = new CalculationOptions();

        /// <summary>
        /// The defaults leave the zero-power-zero flag off and set the accuracy to 5.
        /// </summary>
        public CalculationOptions()
        {
            IgnoreZeroPowerZeroException = false;
            ApproximateEqualAccuracy = 5;
            // Each new instance gets its own empty list, never null, so callers can add to it
            // without a null check; the list inside Empty is shared by every caller that uses
            // Empty.
            Substitutions = new List<string>();
        }
    }
}
