using System;
using TalviMex.Manager;

namespace TalviMex.Controls
{
    /// <summary>
    /// What regions need to know while they are read from or written to a document: the format
    /// version, the language being handled and the document's number settings.
    /// </summary>
    public class FileParsingContext : ActionContext
    {
        /// <summary>
        /// The format version of the document; older versions get their names converted.
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// The language whose translation is read or written.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// True when numbers are to be kept in the exact form they are stored in.
        /// </summary>
        public bool ExactNumbersFormat { get; private set; }

        public FractionsType FractionType { get; set; }
        public int DecimalPlaces { get; set; }
        public int ExponentialThreshold { get; set; }
        public bool TrailingZeros { get; set; }
        public bool SignificantDigitsMode { get; set; }
        public MidpointRounding Rounding { get; set; }
        public int ApproximateEqualAccuracy { get; set; }

        public FileParsingContext(SessionProfile sessionProfile)
            : this(sessionProfile, false)
        {
        }

        /// <summary>
        /// Starts at the current format version, the session's language and the session's number
        /// settings; a document's own settings replace them as they are read.
        /// </summary>
        public FileParsingContext(SessionProfile sessionProfile, bool exactNumbersFormat)
            : base(sessionProfile)
        {
            ExactNumbersFormat = exactNumbersFormat;
            Version = GlobalProfile.Info.Version;
            Language = sessionProfile.CurrentLanguage.Abbr;
            FractionType = GlobalProfile.FractionsTypeNumeric;
            DecimalPlaces = sessionProfile.DecimalPlaces;
            ExponentialThreshold = sessionProfile.ExponentialThreshold;
            TrailingZeros = sessionProfile.TrailingZeros;
            SignificantDigitsMode = sessionProfile.SignificantDigits;
            Rounding = sessionProfile.RoundingMode;
            ApproximateEqualAccuracy = sessionProfile.ApproximateEqualAccuracy;
        }
    }
}
