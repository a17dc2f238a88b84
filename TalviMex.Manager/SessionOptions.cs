using System;
using System.Drawing;
using System.Globalization;

namespace TalviMex.Manager
{
    /// <summary>
    ///     Add-in options.
    /// </summary>
    public class SessionOptions : OptionsCollection
    {
        #region extensibility
        /// <summary>
        /// Every option below is nullable, and neither constructor assigns them, so they stay null
        /// until set elsewhere. Null means no value was chosen, and callers must handle it before
        /// reading the option.
        /// </summary>
        private Guid? naming_type;
        private bool? trailing_zeros;
        private int? font_height;
        private string font_name;
        private int? decimal_places;
        private int? approx_equal_accur;
        private int? exponential_thresh;
        private int? integral_accur;
        private int? solve_from_pt;
        private int? solve_to_pt;
        private string server_url;
        private string auth_token;
        private string auth_login;
        private string auth_name;
        private bool? signification_digits;
        private MidpointRounding? rounding_mode;
        private PageModelViewMode? view_mode;
        private OnErrorAction? on_error;
        private string hdr_text;
        private string ftr_text;
        private int? paper_id;
        private Size? paper_size;
        private PageOrientation? paper_orientation;
        private bool? print_grid;
        private bool? print_areas;
        private bool? print_simple_eq;
        /// <summary>
        /// This is a reference type rather than a nullable struct, so an unset value is a plain
        /// null.
        /// </summary>
        private PageMargins page_margins;

        /// <summary>
        ///     Whether a redraw is required.
        /// </summary>
        private bool redraw_required;

        /// <summary>
        ///     Argument delimiter separator character.
        /// </summary>
        public char? ArgumentsSeparator { get; set; }

        /// <summary>
        ///     Decimal symbol.
        /// </summary>
        public char? DecimalSymbol { get; set; }

        /// <summary>
        ///     3 letter language.
        /// </summary>
        public string Lang3Letter { get; set; }

        /// <summary>
        ///     3 letter units system.
        /// </summary>
        public string UnitsLang3Letter { get; set; }

        /// <summary>
        ///     Representation style.
        /// </summary>
        public string RepresentationStyle { get; set; }

        /// <summary>
        ///     Naming convention.
        /// </summary>
        public Guid? NamingType => naming_type;

        /// <summary>
        ///     If true, append trailing zeros to decimal value.
        /// </summary>
        public bool? TrailingZeros => trailing_zeros;

        /// <summary>
        ///     Font height.
        /// </summary>
        public int? FontHeight => font_height;

        /// <summary>
        ///     Font name.
        /// </summary>
        public string FontName => font_name;

        /// <summary>
        ///     Number of decimal places.
        /// </summary>
        public int? DecimalPlaces => decimal_places;

        /// <summary>
        ///     Approximation accuracy.
        /// </summary>
        public int? ApproximateEqualAccuracy => approx_equal_accur;

        /// <summary>
        ///     Exponential threshold.
        /// </summary>
        public int? ExponentialThreshold => exponential_thresh;

        /// <summary>
        ///     Accuracy used in Integrate function.
        /// </summary>
        public int? IntegralAccuracy => integral_accur;

        /// <summary>
        ///     Beginning of the search interval of root-finding functions.
        /// </summary>
        public int? SolveFromPoint => solve_from_pt;

        /// <summary>
        ///     End of the search interval of root-finding functions.
        /// </summary>
        public int? SolveToPoint => solve_to_pt;

        /// <summary>
        ///     Url of the computing server.
        /// </summary>
        public string WorkingServerUrl => server_url;

        /// <summary>
        ///     Authorization token.
        /// </summary>
        public string AuthToken => auth_token;

        /// <summary>
        ///     Login of the account the <see cref="AuthToken" /> belongs to.
        /// </summary>
        public string AuthLogin => auth_login;

        /// <summary>
        ///     Authorized user name.
        /// </summary>
        public string AuthName => auth_name;

        /// <summary>
        ///     Print/output an exact number of significant digits if <value>true</value>,
        ///     otherwise - significant/insignificant digits.
        /// </summary>
        public bool? SignificantDigits => signification_digits;

        /// <summary>
        ///     Rounding mode when required.
        /// </summary>
        public MidpointRounding? RoundingMode => rounding_mode;

        /// <summary>
        ///     Current view mode.
        /// </summary>
        public PageModelViewMode? ViewMode => view_mode;

        /// <summary>
        ///     On error behaviour action.
        /// </summary>
        public OnErrorAction? OnError => on_error;

        /// <summary>
        ///     Header text.
        /// </summary>
        public string HeaderText => hdr_text;

        /// <summary>
        ///     Footer text.
        /// </summary>
        public string FooterText => ftr_text;

        /// <summary>
        ///     Paper id.
        /// </summary>
        public int? PaperId => paper_id;

        /// <summary>
        ///     Paper size.
        /// </summary>
        public Size? PaperSize => paper_size;

        /// <summary>
        ///     Paper orientation.
        /// </summary>
        public PageOrientation? PaperOrientation => paper_orientation;

        /// <summary>
        ///     If true, print grid.
        /// </summary>
        public bool? PrintGrid => print_grid;

        /// <summary>
        ///     If true, print areas.
        /// </summary>
        public bool? PrintAreas => print_areas;

        /// <summary>
        ///     If true, print simple equals only.
        /// </summary>
        public bool? PrintSimpleEqualsOnly => print_simple_eq;

        /// <summary>
        ///     Paper margins.
        /// </summary>
        public PageMargins PageMargins => page_margins;

        /// <summary>
        ///     Whether a redraw is required.
        /// </summary>
        internal bool RedrawRequired {
            // This is write-only from outside the class. Only code inside the class reads the
            // flag.
            set { redraw_required = value; }
        }
        #endregion

        /// <summary>
        ///     Default values.
        /// </summary>
        public SessionOptions() { }

        /// <summary>
        ///     Populates <see cref="SessionOptions" /> with some default value which are bound to <see cref="CultureInfo" />.
        /// </summary>
        /// <param name="cultureInfo">Culture.</param>
        public SessionOptions(CultureInfo cultureInfo) : this() {
            // The flag already defaults to false. Setting it here makes the culture-based options
            // start with no pending redraw.
            RedrawRequired = false;
            // This uses the three-letter ISO code, for example "eng" for en-US and "deu" for
            // de-DE.
            Lang3Letter = cultureInfo.ThreeLetterISOLanguageName;
            // Units follow the language by default. Set this separately to pair one language with
            // another unit system.
            UnitsLang3Letter = cultureInfo.ThreeLetterISOLanguageName;
            RepresentationStyle = "Default";
            // Only the first character of the culture's separator is kept, because the option
            // holds a single char. For example, en-US gives '.' and de-DE gives ','. A null
            // culture throws here.
            DecimalSymbol = cultureInfo.NumberFormat.NumberDecimalSeparator[0];
            // The argument separator comes from the culture's list separator, not a fixed comma.
            // For example, en-US gives ',' and de-DE gives ';', so a decimal comma does not become
            // the argument separator in that culture.
            ArgumentsSeparator = cultureInfo.TextInfo.ListSeparator[0];
        }

        /// <summary>
        ///     Makes the profile of a new session; options of a program make its own kind.
        /// </summary>
        internal virtual SessionProfile NewProfile(SessionsManager manager, SessionProfile.CreateAccount createAccount)
        {
            return new SessionProfile(manager, createAccount);
        }
    }
}
