using System;
using System.Collections.Generic;

namespace TalviMex.Math.Numeric
{
    public class CalculationOptions
    {
        public bool IgnoreZeroPowerZeroException { get; set; }
        public int ApproximateEqualAccuracy { get; set; }
        public List<string> Substitutions { get; set; }
        private static readonly List<string> EmptySubst = new List<string>();
        /// <summary>
        /// Shared default; its settings can be changed by any caller.
        /// </summary>
        public static readonly CalculationOptions Empty = new CalculationOptions();

        public CalculationOptions()
        {
            IgnoreZeroPowerZeroException = false;
            ApproximateEqualAccuracy = 5;
            // Every instance built here shares one static list, so adding to Substitutions on any
            // instance changes it for all; assign a new list instead.
            Substitutions = EmptySubst;
        }
    }
}
