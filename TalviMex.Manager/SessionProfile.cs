using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using TalviMex.Drawing;
using TalviMex.Manager.Licensing;
using TalviMex.Manager.Network;

namespace TalviMex.Manager
{
    /// <summary>
    /// Created by SessionsManager through options.NewProfile and updated right after with the same
    /// options. Until that first Update, CurrentLanguage, NamingType, the built-in lists and
    /// BuiltInFunctions hold no loaded data.
    /// </summary>
    public class SessionProfile : OptionsCollection, IDisposable
    {
        #region inner data types

        /// <summary>
        /// One named built-in value shown to the user: a localized description and an Entry value.
        /// Value is null for the "continue" and "break" markers, so callers must handle a missing
        /// value.
        /// </summary>
        public  class BuiltInVarInfo
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public Entry Value { get; set; }
        }

        /// <summary>
        /// Factory invoked exactly once, at the end of the constructor, with the profile being
        /// built; by then all defaults are set but no language is loaded yet.
        /// </summary>
        internal delegate IAccountManager CreateAccount(SessionProfile sessionProfile);

        #endregion

        #region properties


        /// <summary>
        /// Supplies file listings and streams for languages, units and presentations, and receives
        /// this profile as its compatibility profile in MakeGlobal.
        /// </summary>
        private SessionsManager Manager { get; set; }

        /// <summary>
        /// License manager
        /// </summary>
        private ILicenseManager LicenseManager
        {
            set { licenseManager = value; }
        }

        private ILicenseManager licenseManager;

        /// <summary>
        /// Account manager
        /// </summary>
        private IAccountManager Account
        {
            set { account = value; }
        }

        private IAccountManager account;

        /// <summary>
        /// Backing field that holds the URL only after UrlUtility.PrepareWorkingServerUrl has
        /// normalized it; all writes go through the WorkingServerUrl setter.
        /// </summary>
        private string workingServerUrl;

        /// <summary>
        /// A manager for URLs for web calls
        /// </summary>
        public IUrlsManager Urls { get; }

        /// <summary>
        /// Argument separator as being set in options
        /// </summary>
        public Char ArgumentsSeparator { get; private set; }

        /// <summary>
        /// Decimal symbol as being set in options
        /// </summary>
        public Char DecimalSymbol { get; private set; }

        /// <summary>
        /// Stored as passed to LoadUnits, or replaced by lowercase "eng" when that language has no
        /// units; Update compares it case-insensitively, so the casing does not matter.
        /// </summary>
        public String CurrentUnitsLanguage { get; private set; }

        /// <summary>
        /// Naming of Functions and their Arguments
        /// </summary>
        public Guid NamingType { get; private set; }

        /// <summary>
        /// Specifies whether trailing zeros are to be shown in numbers
        /// </summary>
        public Boolean TrailingZeros { get; private set; }

        /// <summary>
        /// Expression font name
        /// </summary>
        public String FontName { get; private set; }

        /// <summary>
        /// Has no default in the constructor; Update assigns it only when the options carry a value
        /// that differs.
        /// </summary>
        public OnErrorAction OnError { get; set; }

        #region Special Functions parameters

        /// <summary>
        /// Exponential Function number of the Decimal places
        /// </summary>
        public Int32 DecimalPlaces { get; private set; }

        /// <summary>
        /// Threshold of the exponential numbers presentation and plane representation
        /// </summary>
        public Int32 ExponentialThreshold { get; private set; }

        /// <summary>
        /// Specifies whether significant digits or decimal places should be counted in Exponential Notation
        /// </summary>
        public Boolean SignificantDigits { get; set; }


        /// <summary>
        /// Specify rounding functionality of numbers
        /// </summary>
        public MidpointRounding RoundingMode { get; set; }

        /// <summary>
        /// Defaults to 100 in the constructor; SolveFromPoint and SolveToPoint default to -20 and
        /// 20. ApproximateEqualAccuracy has no default and stays 0 until an option sets it.
        /// </summary>
        public Int32 IntegralAccuracy { get; private set; }
        public Int32 ApproximateEqualAccuracy { get; private set; }
        public Int32 SolveFromPoint { get; private set; }
        public Int32 SolveToPoint { get; private set; }

        #endregion

        #region Web connect parameters

        /// <summary>
        /// Working server URL
        /// </summary>
        public String WorkingServerUrl
        {
            get { return workingServerUrl; }
            set
            {
                // Normalize first, so the getter and GetWorkingServerUrl both return the prepared
                // form.
                workingServerUrl = UrlUtility.PrepareWorkingServerUrl(value);
                // UrlsManager reads the base address through GetWorkingServerUrl, so URLs cached
                // for the previous server must be dropped here or calls would keep targeting it.
                Urls.ClearCachedUrls();
            }
        }

        /// <summary>
        /// Authentification token
        /// </summary>
        public String AuthToken { get; set; }

        /// <summary>
        /// Authentification login. 
        /// </summary>
        public String AuthLogin { get; set; }

        /// <summary>
        /// Authentification name (full name) as recieved from authentification of an account
        /// </summary>
        public String AuthName { get; set; }

        #endregion

        /// <summary>
        /// Built in the constructor with this profile. LoadPresentationSettings fills it from
        /// presentation files, and Update compares against its FontSize and Name to decide whether
        /// to reload.
        /// </summary>
        public DrawingManager Drawing { get; private set; }

        /// <summary>
        /// Language file which this session was loaded from
        /// </summary>
        public LanguageInfo CurrentLanguage { get; private set; }

        /// <summary>
        /// Base built-in units
        /// </summary>
        public UnitsSet CurrentUnits { get; private set; }

        /// <summary>
        /// Page settings are changed in place by Update; the instance itself is created once in the
        /// constructor and never replaced.
        /// </summary>
        public PageModel PageModel { get; private set; }

        // ---- Predefined functions, variables, constants, operators --------

        private List<BuiltInVarInfo> builtInVariables;

        /// <summary>
        /// Built in Constants and Variables
        /// </summary>
        public List<BuiltInVarInfo> BuiltInVariables
        {
            // Null until the first Update; after that it returns the current list object, which a
            // language or naming-type change replaces.
            get { return builtInVariables; }
        }

        /// <summary>
        /// Needs CurrentLanguage to be set, because each description is read from its tooltip
        /// string table.
        /// </summary>
        private void PrepareBuiltInVariables()
        {
            // built in constants
            List<BuiltInVarInfo> lst = new List<BuiltInVarInfo>
            {
                // Euler's number
                new BuiltInVarInfo { Name = "e", Description = CurrentLanguage.StringsToolTip[125], Value = new Entry("2.7182818284590452") },
                // Pi number
                new BuiltInVarInfo { Name = "π", Description = CurrentLanguage.StringsToolTip[42], Value = new Entry("3.1415926535897932") },
                // Imaginary unit
                new BuiltInVarInfo { Name = "i", Description = CurrentLanguage.StringsToolTip[43],
                    Value = Entry.Create(new Term("1", TermType.Number, 0), new Term("-", TermType.BinaryOperator, 1), new Term(Functions.Sqrt, TermType.Function, 1)) },
                // infinity symbol used with limit
                new BuiltInVarInfo { Name = "∞", Description = CurrentLanguage.StringsToolTip[41],
                    Value = Entry.Create(new Term("∞", TermType.Number, 0), new Term("+", TermType.BinaryOperator, 1)) },
                // these constants are used as a return value for specific commands
                new BuiltInVarInfo { Name = "continue", Description = CurrentLanguage.StringsToolTip[152], Value = null },
                new BuiltInVarInfo { Name = "break", Description = CurrentLanguage.StringsToolTip[151], Value = null },
            };
            // The whole list is swapped rather than edited, so a reference obtained earlier keeps
            // the old items after a reload.
            builtInVariables = lst;
        }

        private List<OperatorInfo> builtInOperators;

        /// <summary>
        /// Built in Operators
        /// </summary>
        public List<OperatorInfo> BuiltInOperators
        {
            get { return builtInOperators; }
        }

        /// <summary>
        /// Also needs CurrentLanguage; it runs together with PrepareBuiltInVariables whenever
        /// Update decides the constants and operators must be rebuilt.
        /// </summary>
        private void PrepareBuiltInOperators()
        {
            #pragma warning disable CS0618
            builtInOperators = new List<OperatorInfo>
                                     {
                                         // even
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[53], "≡", CurrentLanguage.StringsToolTip[129], OperatorType.Binary) {HotKey = "Ctrl+="},
                                         // odd
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[58], "≠", CurrentLanguage.StringsToolTip[130], OperatorType.Binary) { HotKey = "Ctrl+3"},
                                         // element of a set
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[61], "|", CurrentLanguage.StringsToolTip[131], OperatorType.Binary) {HotKey = "|"},
                                         // exclusive or
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[62], "¤", CurrentLanguage.StringsToolTip[132], OperatorType.Binary),
                                         // and
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[60], "&", CurrentLanguage.StringsToolTip[133], OperatorType.Binary) {HotKey = "Ctrl+&"},
                                         // less 
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[54], "<", CurrentLanguage.StringsToolTip[134], OperatorType.Binary) {HotKey = "<"},
                                         // greater
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[55], ">", CurrentLanguage.StringsToolTip[135], OperatorType.Binary) {HotKey = ">"},
                                         // less or equal
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[56], "≤", CurrentLanguage.StringsToolTip[136], OperatorType.Binary) {HotKey = "Ctrl+9"},
                                         // greater or equal
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[57], "≥", CurrentLanguage.StringsToolTip[137], OperatorType.Binary) {HotKey = "Ctrl+0"},
                                         // not
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[59], "¬", CurrentLanguage.StringsToolTip[138], OperatorType.Unary),
                                         // equality
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[37], "=", CurrentLanguage.StringsToolTip[139], OperatorType.Binary) {HotKey = "="},
                                         // assignment
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[36], ":", CurrentLanguage.StringsToolTip[141], OperatorType.Binary) {HotKey = ":"},
                                         // addition
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[31], "+", CurrentLanguage.StringsToolTip[142], OperatorType.Both) {HotKey = "+"},
                                         // subtraction
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[32], "-", CurrentLanguage.StringsToolTip[143], OperatorType.Both) { HotKey = "-"},
                                         // multiplaction
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[33], "*", CurrentLanguage.StringsToolTip[144], OperatorType.Binary) {HotKey = "*"},
                                         // division
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[35], "/", CurrentLanguage.StringsToolTip[145], OperatorType.Binary) {HotKey = "/"},
                                         // exponential
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[44], "^", CurrentLanguage.StringsToolTip[146], OperatorType.Binary) {HotKey = "^"},
                                         // minus-plus
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[30], "∓", CurrentLanguage.StringsToolTip[147], OperatorType.Both),
                                         // plus-minus
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[29], "±", CurrentLanguage.StringsToolTip[148], OperatorType.Both),
                                         // dot product
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[34], "†", CurrentLanguage.StringsToolTip[149], OperatorType.Binary) { HotKey = "Ctrl+8"},
                                         // factorial
                                         new OperatorInfo(CurrentLanguage.StringsToolTip[52], "!", CurrentLanguage.StringsToolTip[150], OperatorType.Unary) {HotKey = "!"},
                                         // approximately equal
                                         new OperatorInfo(CurrentLanguage.Abbr == "RUS" ? "Булево 'примерно равно'" : "Boolean 'approximately equal'",
                                             "≈", CurrentLanguage.Abbr == "RUS" ? "Используется при обозначении двух величин, разницей между которыми в данной задаче можно пренебречь." :
                                             "Two quantities are approximately equal when they are close enough in value so the difference is inconsequential in practical terms.", OperatorType.Binary),
                                         // approximately not equal
                                         new OperatorInfo(CurrentLanguage.Abbr == "RUS" ? "Булево 'примерно неравно'" : "Boolean 'approximately not equal'",
                                             "≉", CurrentLanguage.Abbr == "RUS" ? "Используется при обозначении двух величин, разницей между которыми в данной задаче нельзя пренебречь." :
                                             "Two quantities are approximately not equal when they are not close enough in value so the difference is inconsequential in practical terms.", OperatorType.Binary),
                                     };
                #pragma warning restore
        }

        private List<BuiltInVarInfo> builtInSpecialVariables;

        /// <summary>
        /// Built in special variables
        /// </summary>
        public List<BuiltInVarInfo> BuiltInSpecialVariables
        {
            // Null until the first Update; rebuilt only when the language changes.
            get { return builtInSpecialVariables; }
        }

        /// <summary>
        /// Reads its description from the functions-description table rather than the tooltip
        /// table; CurrentLanguage must be loaded.
        /// </summary>
        private void PrepareBuiltInSpecialVariables()
        {
            builtInSpecialVariables = new List<BuiltInVarInfo>
                {
                    new BuiltInVarInfo { Name = "lastError", 
                        Description = CurrentLanguage.StringsFunctionsDescription[124], 
                        Value = new Entry("\"" + string.Empty + "\"") },
                };
        }

        /// <summary>
        /// Built-in functions
        /// </summary>
        public TermInfo[] BuiltInFunctions { get; internal set; }

        /// <summary>
        /// Functions built in
        /// </summary>
        public PrimitivesCollection PrimitivesBuiltIn { get; private set; }

        /// <summary>
        /// Functions accessible from external plug-ins
        /// </summary>
        public PrimitivesCollection PrimitivesExternal { get; private set; }

        #endregion

        #region constructor

        /// <summary>
        /// Used by SessionsManager as a constructor.
        /// </summary>
        /// <param name="manager">A SessionsManager instance.</param>
        internal SessionProfile(SessionsManager manager, CreateAccount createAccount)
        {
            // One root address serves both as the fixed root for UrlsManager and as the starting
            // working server URL.
            string urlRootServer = GlobalProfile.TrustedSettings.RootServerUrl;
            Manager = manager;
            LicenseManager = new LicenseManager(this);
            // Passing method groups rather than values lets UrlsManager read the language and
            // server URL at the time each URL is built. GetLangAbbr dereferences CurrentLanguage,
            // so language-dependent URLs can only be requested after Update has loaded a language.
            Urls = new UrlsManager(urlRootServer, ApiClient.Get,
                                   GetLangAbbr, GetWorkingServerUrl);
            // Must follow the Urls assignment, because the setter calls Urls.ClearCachedUrls and
            // would otherwise dereference a null manager.
            WorkingServerUrl = urlRootServer;

            // Start from the system separators; Update replaces them only when the options carry a
            // different character.
            ArgumentsSeparator = GlobalProfile.ArgumentsSeparatorSystem;
            DecimalSymbol = GlobalProfile.DecimalSymbolSystem;
            TrailingZeros = false;

            // initialize other settings by predefined values
            SignificantDigits = false;
            // Banker's rounding: a midpoint goes to the even neighbour, so 2.5 becomes 2 and 3.5
            // becomes 4.
            RoundingMode = MidpointRounding.ToEven;

            DecimalPlaces = 4;
            ExponentialThreshold = 5;
            IntegralAccuracy = 100;
            SolveFromPoint = -20;
            SolveToPoint = 20;
            AuthToken = String.Empty;
            AuthLogin = String.Empty;
            AuthName = String.Empty;
            // Font default until an option supplies a non-empty, different name.
            FontName = TalviMex.Drawing.Graphics.Specifics.GenericSansSerif.Name;
            CurrentUnits = new UnitsSet();
            Drawing = new DrawingManager(this);
            PageModel = new PageModel();
            
            // Runs last among the setup steps, so the factory sees a profile with every default in
            // place but no language, units or built-in tables.
            Account = createAccount(this);

            // A newly constructed profile always replaces the manager's previous compatibility
            // profile.
            MakeGlobal();
        }
        
        #endregion

        /// <summary>
        /// Set this instance as the global SessionProfile objects.
        /// </summary>
        public void MakeGlobal()
        {
            // Only a setter is shown on the manager side; each call overwrites the earlier
            // registration.
            Manager.CompatibilityProfile = this;
        }

        #region load functions

        /// <summary>
        /// Load a language and update for GlobalProfile.
        /// </summary>
        /// <param name="lang3Letter">The abbreviation in three letters.</param>
        /// <returns>Language naming type.</returns>
        private Guid LoadLanguage(string lang3Letter)
        {
            // With no languages at all there is nothing to fall back to, so this is a hard failure
            // rather than a silent default.
            if (GlobalProfile.AvailableLanguages.Length == 0)
                throw new Exception("No language files loaded to select current one from.");

            // Requesting the language already current (e.g. "eng" while "ENG" is loaded) returns
            // the existing NamingType without searching again.
            if (CurrentLanguage != null && CurrentLanguage.Abbr.Equals(lang3Letter, StringComparison.InvariantCultureIgnoreCase))
            {
                return NamingType;
            }

            // Example with available [DEU, ENG, FRA] and no current language. Requesting "fra"
            // sets ENG at j=1, then FRA at j=2 and stops. Requesting "xyz" leaves ENG as the
            // fallback.
            for (int j = 0; j < GlobalProfile.AvailableLanguages.Length; j++)
            {
                LanguageInfo current = GlobalProfile.AvailableLanguages[j];

                // assume English when everything else fails
                if (CurrentLanguage == null && current.Abbr.Equals("ENG", StringComparison.InvariantCultureIgnoreCase))
                {
                    CurrentLanguage = current;
                }                

                if (current.Abbr.Equals(lang3Letter, StringComparison.InvariantCultureIgnoreCase))
                {
                    CurrentLanguage = current;
                    break;
                }
            }

            // Reached only when nothing matched and no English file exists on the first load; the
            // first available language is used so CurrentLanguage is never left null.
            if (CurrentLanguage == null)
            {
                // The language specified in the options was not found.
                // Fall back to the first language found or just set the first available.
                CurrentLanguage = GlobalProfile.AvailableLanguages[0];
            }

            // LanguageInfo objects come from the shared GlobalProfile.AvailableLanguages array, so
            // a language activated by one profile is not activated again for another.
            if(CurrentLanguage.IsLoaded)
            {
                return CurrentLanguage.NamingType;
            }

            // Activation goes through the manager, which supplies the file access this language
            // needs.
            CurrentLanguage.ActivateLanguage(Manager);            
            return CurrentLanguage.NamingType;
        }

        /// <summary>
        /// Loads base units according to the set language for the session.
        /// </summary>
        /// <param name="unitsLang3Letter"></param>
        private void LoadUnits(string unitsLang3Letter)
        {
            // update object's properties and fill in with files' content
            CurrentUnitsLanguage = unitsLang3Letter;

            // A fresh set replaces the old one before loading, so units from the previous language
            // do not carry over.
            CurrentUnits = new UnitsSet();
            // Reads both built-in and custom entries files, which GetFiles maps to the "entries"
            // type with the ".xml" extension.
            UnitsManager.Load(Manager, this, Manager.GetFiles(FileTypes.Entries, FileOrigins.BuiltIn | FileOrigins.Custom));

            // if the units file passed was not correct
            if (!UnitsManager.AvailableUnitsLanguages.Contains(CurrentUnitsLanguage.ToUpperInvariant()))
            {
                // use English files
                CurrentUnitsLanguage = "ENG".ToLowerInvariant();
            }
        }

        /// <summary>
        /// Loads presentation settings like colors and images from a presentation package.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="size"></param>
        private void LoadPresentationSettings(string name, int? size)
        {
            // Only built-in presentation files are read, never custom ones.
            IEnumerable<string> fileList = Manager.GetFiles(FileTypes.Presentations, FileOrigins.BuiltIn);
            foreach (string item in fileList)
            {
                try
                {
                    // The stream is disposed by the using block, as GetFileByName expects the
                    // caller to close it.
                    using (System.IO.Stream file = Manager.GetFileByName(item))
                    {
                        // Each listed file is handed to Drawing with the same requested style name
                        // and font size.
                        Drawing.Load(file, name, size);
                    }
                }
                catch (Exception e)
                {
                    // Any failure in any file aborts the whole load with the formatted fatal
                    // message; only the original message text is carried over, not the exception
                    // object.
                    throw new Exception(String.Format(GlobalProfile.FatalErrors[1],
                        e.Message));
                }
            }
        }

        #endregion

        /// <summary>
        /// Update the global profile based on given options.
        /// </summary>
        /// <param name="options">The options to set.</param>
        public void Update(SessionOptions options)
        {
            // Set by a language, separator, decimal-symbol, presentation or function reload;
            // numeric-format, web and page options alone leave it false.
            Boolean redrawRequired = false;

            // The raw key/value pairs are stored in the base OptionsCollection first, before any
            // typed option is interpreted.
            foreach (var item in options)
                this[item.Key] = item.Value;

            // Starts as the current naming type. A language load may replace it, and an explicit
            // options.NamingType below replaces it again, so the explicit option wins.
            Guid lastNamingType = NamingType;

            #region Culture Specifics

            // True only for a non-empty code that differs case-insensitively from the current
            // language, or when none is loaded yet; "eng" against a loaded "ENG" gives false.
            Boolean languageUpdate =
                !String.IsNullOrEmpty(options.Lang3Letter) &&
                (CurrentLanguage == null || !options.Lang3Letter.Equals(CurrentLanguage.Abbr, StringComparison.InvariantCultureIgnoreCase));
            // CurrentUnitsLanguage is null before the first units load, so any non-empty units
            // code triggers a load on the first call.
            Boolean unitsLanguageUpdate =
                !String.IsNullOrEmpty(options.UnitsLang3Letter) &&
                (CurrentUnits == null || !options.UnitsLang3Letter.Equals(CurrentUnitsLanguage, StringComparison.InvariantCultureIgnoreCase));

            if (languageUpdate)
            {
                // Reloading the language also forces the units reload and the rebuild of every
                // built-in table further down.
                lastNamingType = LoadLanguage(options.Lang3Letter);
                redrawRequired = true;
            }

            // Nullable comparison: an absent separator never counts as a change.
            if (options.ArgumentsSeparator != null && options.ArgumentsSeparator != ArgumentsSeparator)
            {
                ArgumentsSeparator = (Char)options.ArgumentsSeparator;
                redrawRequired = true;
            }
            if (options.DecimalSymbol != null && options.DecimalSymbol != DecimalSymbol)
            {
                DecimalSymbol = (Char)options.DecimalSymbol;
                redrawRequired = true;
            }

            // HINT: we have chosen to unity the font and representation to simplify the settings

            // presentations and locales related options
            if (
                (options.FontHeight != null && options.FontHeight != Drawing.FontSize) ||
                ((options.RepresentationStyle != null || GlobalProfile.Representations.Count == 0)
                    && options.RepresentationStyle != Drawing.Name)
                )
            {
                LoadPresentationSettings(options.RepresentationStyle, options.FontHeight);
                redrawRequired = true;
            }

            // A new font name is stored without requesting a redraw.
            if (!String.IsNullOrEmpty(options.FontName) && options.FontName != FontName)
                FontName = options.FontName;
            #endregion

            #region Web Connect Parameters

            // Every option in this region follows the same rule: it is applied only when supplied
            // and different from the current value, and none of them requests a redraw.
            if (options.OnError != null && options.OnError != OnError)
            {
                OnError = options.OnError ?? OnError;
            }

            if (options.NamingType != null)
            {
                // The naming type is only noted here; the profile's NamingType changes further
                // down, and only if a function reload happens.
                lastNamingType = options.NamingType ?? lastNamingType;
            }

            if (options.DecimalPlaces != null && options.DecimalPlaces != DecimalPlaces)
            {
                DecimalPlaces = options.DecimalPlaces ?? DecimalPlaces;
            }

            if (options.TrailingZeros != null && options.TrailingZeros != TrailingZeros)
            {
                TrailingZeros = options.TrailingZeros ?? TrailingZeros;
            }

            if (options.SignificantDigits != null && options.SignificantDigits != SignificantDigits)
            {
                SignificantDigits = options.SignificantDigits ?? SignificantDigits;
            }

            if (options.RoundingMode != null && options.RoundingMode != RoundingMode)
            {
                RoundingMode = options.RoundingMode ?? RoundingMode;
            }

            // DecimalPlacesText or ExponentialThresholdText
            if (options.ExponentialThreshold != null && options.ExponentialThreshold != ExponentialThreshold)
            {
                ExponentialThreshold = options.ExponentialThreshold ?? ExponentialThreshold;
            }

            if (options.IntegralAccuracy != null && options.IntegralAccuracy != IntegralAccuracy)
            {
                IntegralAccuracy = options.IntegralAccuracy ?? IntegralAccuracy;
            }

            if (options.ApproximateEqualAccuracy != null && options.ApproximateEqualAccuracy != ApproximateEqualAccuracy)
            {
                ApproximateEqualAccuracy = options.ApproximateEqualAccuracy ?? ApproximateEqualAccuracy;
            }

            if (options.SolveFromPoint != null && options.SolveFromPoint != SolveFromPoint)
            {
                SolveFromPoint = options.SolveFromPoint ?? SolveFromPoint;
            }

            if (options.SolveToPoint != null && options.SolveToPoint != SolveToPoint)
            {
                SolveToPoint = options.SolveToPoint ?? SolveToPoint;
            }

            // Compared with the normalized stored URL, so raw text that differs only before
            // normalization still runs the setter and clears the cached URLs.
            if (options.WorkingServerUrl != null && options.WorkingServerUrl != WorkingServerUrl)
            {
                WorkingServerUrl = options.WorkingServerUrl;
            }

            if (options.AuthToken != null && options.AuthToken != AuthToken)
            {
                AuthToken = options.AuthToken;
            }

            if (options.AuthLogin != null && options.AuthLogin != AuthLogin)
            {
                AuthLogin = options.AuthLogin;
            }

            if (options.AuthName != null && options.AuthName != AuthName)
            {
                AuthName = options.AuthName;
            }

            #endregion

            #region Page Properties and Area Restriction

            // A nullable view mode is cast to the enum only after the null check.
            if (options.ViewMode != null && options.ViewMode != PageModel.Mode)
            {
                PageModel.Mode = (PageModelViewMode)options.ViewMode;
            }
            if (options.PageMargins != null)
            {
                // Margins are compared side by side, so a margins object with equal values leaves
                // the page untouched.
                if (options.PageMargins.Left != PageModel.Margins.Left || options.PageMargins.Top != PageModel.Margins.Top ||
                    options.PageMargins.Right != PageModel.Margins.Right || options.PageMargins.Bottom != PageModel.Margins.Bottom)
                {
                    PageModel.Margins = options.PageMargins;
                }
            }
            if (options.PrintAreas != null && options.PrintAreas != PageModel.PrintAreas)
            {
                PageModel.PrintAreas = (bool)options.PrintAreas;
            }

            if (options.PrintGrid != null && options.PrintGrid != PageModel.PrintGrid)
                PageModel.PrintGrid = (bool)options.PrintGrid;

            if (options.PrintSimpleEqualsOnly != null && options.PrintSimpleEqualsOnly != PageModel.SimpleEqualsOnly)
                PageModel.SimpleEqualsOnly = (bool)options.PrintSimpleEqualsOnly;

            if (options.HeaderText != null && options.HeaderText != PageModel.Header.Text)
                PageModel.Header.Text = options.HeaderText;

            if (options.FooterText != null && options.FooterText != PageModel.Footer.Text)
                PageModel.Footer.Text = options.FooterText;

            // A paper change needs both the id and the size; an id without a size is ignored.
            if (options.PaperId != null && options.PaperSize != null && options.PaperId != PageModel.PaperId)
            {
                PageModel.PaperId = (int)options.PaperId;
                PageModel.Size = (Size)options.PaperSize;
            }

            // Runs after the paper size step. Changing orientation swaps the current dimensions,
            // so 210×297 becomes 297×210, and that includes a size just set from the options.
            if (options.PaperOrientation != null && options.PaperOrientation != PageModel.Orientation)
            {
                PageModel.Orientation = (PageOrientation)options.PaperOrientation;
                // The swap assumes the stored size matches the previous orientation, so
                // orientation must only be changed through this path.
                PageModel.Size = new Size(PageModel.Size.Height, PageModel.Size.Width);
            }
            #endregion

            if (languageUpdate || unitsLanguageUpdate)
            {
                // When no separate units language is given, units follow the interface language:
                // Lang3Letter "deu" with no units code calls LoadUnits("deu"). The argument is
                // never empty here, because each flag requires its own code to be non-empty.
                LoadUnits(String.IsNullOrEmpty(options.UnitsLang3Letter) ? options.Lang3Letter : options.UnitsLang3Letter);
            }
            
            // If namingType has changed, or any builtin functions are missing when no type has been specified.
            bool reloadFunctions = ((options.NamingType != null && options.NamingType != NamingType)
                                    || languageUpdate || BuiltInFunctions == null);
            if (reloadFunctions)
            {
                if (lastNamingType != NamingType)
                {
                    // Assigned before the functions are built, so the
                    // Functions.PrepareBuiltInFunctions call below receives the profile with its
                    // new naming type.
                    NamingType = lastNamingType;
                }

                // The primitives are reset before both collections are loaded again further down.
                PrimitivesManager.Reset();
                redrawRequired = true;

                // built in functions, constants etc.
                BuiltInFunctions = Functions.PrepareBuiltInFunctions(this).ToArray();
                // Published to the shared GlobalProfile, so the profile that reloaded most
                // recently supplies the global function list.
                GlobalProfile.BuiltInFunctions = BuiltInFunctions;
                #region External Primitives

                // builtin primitives
                PrimitivesBuiltIn = PrimitivesManager.LoadBuiltIn();

                // load external primitives
                PrimitivesExternal = PrimitivesManager.Load<IPluginHandleEvaluation>();

                #endregion
            }

            // If namingType has changed, or any builtin functions are missing when no type has been specified.
            bool reloadConstsAndOperators = ((options.NamingType != null && options.NamingType != NamingType)
                                             || languageUpdate || BuiltInVariables == null);
            if (reloadConstsAndOperators)
            {
                PrepareBuiltInVariables();
                PrepareBuiltInOperators();
            }

            // Special variables depend only on the language and are built once on the first call.
            if (languageUpdate || builtInSpecialVariables == null)
            {
                PrepareBuiltInSpecialVariables();
            }

            // The result goes back to the caller through the options object, not a return value.
            options.RedrawRequired = redrawRequired;
        }

        #region IFactoryDestroyable Members

        /// <summary>
        /// Drops the account and the function array, then lets PrimitivesManager release what it
        /// holds for this profile. The session entry in the manager and
        /// GlobalProfile.BuiltInFunctions are not touched here.
        /// </summary>
        public void Dispose()
        {
            Account = null;
            BuiltInFunctions = null;

            PrimitivesManager.Dispose(this);
        }

        #endregion
        /// <summary>
        /// Callback for UrlsManager; it returns the normalized URL held by the property.
        /// </summary>
        private string GetWorkingServerUrl()
        {
            return WorkingServerUrl;
        }

        /// <summary>
        /// Get the langage abbreviation. Used to initiliase the Urls manager.
        /// </summary>
        /// <returns></returns>
        private string GetLangAbbr()
        {
            // Callback for UrlsManager. It dereferences CurrentLanguage, which is null until the
            // first Update has loaded a language.
            return CurrentLanguage.Abbr;
        }

    }
}
