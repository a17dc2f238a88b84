/*
 * Models one command-line argument with a name, aliases, prefixes, an optional parameter and
 * optional sub-options, and writes its help text. ParameterTitle and ContainsOptions are coupled,
 * so whichever is set last decides the help layout. FormatHelpText first writes a usage line built
 * from the first prefix, then the description, each sub-option in an indented section, and any
 * trailing text.
 */
using System;
using System.Linq;
using System.Text;
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI.Input.Syntax
{
    /// <summary>
    /// Command line argument which may contain sub-arguments.
    /// </summary>
    public class CmdArg : CmdOption, ICmdArg
    {
        /// <summary>
        /// Starts as the shared empty array, so both Options views work before any options are
        /// assigned.
        /// </summary>
        private CmdLineArray<ICmdArgOption> options = CmdLineArray<ICmdArgOption>.Empty;

        /// <summary>
        /// Setting ContainsOptions to true fills in the title, which also makes the argument
        /// parameterized.
        /// </summary>
        public bool IsParameterized => !string.IsNullOrEmpty(ParameterTitle);

        /// <summary>
        /// Only element 0 is used by ToString and FormatHelpText, so any assigned list must be
        /// non-empty.
        /// </summary>
        public ICmdLineList<string> Prefixes { get; set; }
        public ICmdLineList<string> Aliases { get; }

        private string parameterTitle;
        public string ParameterTitle
        {
            get { return parameterTitle; }
            set
            {
                parameterTitle = value;
                // Setting a title leaves options mode. For example, ContainsOptions = true
                // followed by ParameterTitle = "<x>" ends with ContainsOptions false.
                containsOptions = false;
            }
        }
        ICmdLineList<ICmdArgOption> ICmdArg.Options => options;

        private bool containsOptions;
        /// <see cref="ICmdArg.ContainsOptions"/>
        public bool ContainsOptions
        {
            get { return containsOptions; }
            set
            {
                // Setting false keeps whatever title is already there.
                containsOptions = value;
                if (containsOptions)
                {
                    parameterTitle = "<option1=value1;...;optionN=valueN>";
                }
            }
        }

        public string DescriptionAfterOptions { get; set; }

        public ICmdArgOption[] Options
        {
            get { return options.Unwrap(); }
            set
            {
                // Null is rejected; an empty array is accepted and prints no option section.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                this.options = CmdLineArray<ICmdArgOption>.Wrap(value);
            }
        }

        /// <summary>
        /// Содержит префиксы параметров (аргументов) командной строки, используемые по умолчанию,
        /// и соответствующие требованиям Microsoft.
        /// </summary>
        /// <remarks>В список параметров командной строки нельзя включать префиксы «/»,
        /// т.к. они распознаются как отдельный путь.</remarks>
        public static readonly ICmdLineList<string> PrefixesDefault = CmdLineArray<string>.Wrap("-", "--"); // https://msdn.microsoft.com/en-us/library/windows/desktop/ms724090.aspx

        /// <summary>
        /// Содержит префиксы параметров (аргументов) командной строки, используемые по умолчанию
        /// в процессе вывода справочной информации для пользователя.
        /// </summary>
        public static readonly ICmdLineList<string> PrefixesForHelp = CmdLineArray<string>.Wrap("-", "--", "/");

        /// <summary>
        /// With no aliases, the params array is empty and help shows only the name.
        /// </summary>
        public CmdArg(string name, params string[] aliases) : base(name)
        {
            Prefixes = PrefixesDefault;
            Aliases = CmdLineArray<string>.Wrap(aliases);
        }

        public override string ToString()
        {
            // For example, Silent with the default prefixes yields "-s".
            return Prefixes[0] + Name;
        }

        public override void FormatHelpText(ITextOutFlow outflow, bool includeDescription)
        {
            var sb = new StringBuilder();
            if (!IsRequired)
            {
                sb.Append("[");
            }
            // Aliases reuse this same first prefix, so "--" never appears in help.
            string prefix1 = Prefixes[0];
            sb.Append(prefix1).Append(Name);
            if (Aliases.Count > 0)
            {
                foreach (string alias in Aliases)
                {
                    sb.Append("|").Append(prefix1).Append(alias);
                }
            }
            if (IsParameterized)
            {
                sb.Append(" ").Append(ParameterTitle);
            }
            if (!IsRequired)
            {
                sb.Append("]");
            }

            outflow.WriteLine(sb.ToString());
            if (includeDescription)
            {
                outflow.WriteLine(Description);
                // Read through the explicit interface, which returns the wrapped list rather than
                // an unwrapped array.
                var args = ((ICmdArg)this).Options;
                if (args.Count > 0)
                {
                    outflow.WriteLine("");
                    if (ContainsOptions)
                    {
                        outflow.WriteLine("Supported options:");
                    }
                    else
                    {
                        outflow.WriteLine("Options are accepted via -o command:");
                    }
                    // Each option gets a blank line and a section indented by 4. The "-o " prefix
                    // is written on the same line just before the option's own usage, such as
                    // "PluginIds=<...>;...".
                    foreach (ICmdArgOption arg in args)
                    {
                        outflow.WriteLine("");
                        outflow.BeginSection(TextOutFlags.None, TextOutFlags.None, 4, 4, "");
                        if (!ContainsOptions)
                        {
                            outflow.Write("-o ");
                        }
                        arg.FormatHelpText(outflow, true);
                        outflow.EndSection();
                    }
                }
                // Printed after all options, separated by a blank line.
                if (!string.IsNullOrEmpty(DescriptionAfterOptions))
                {
                    outflow.WriteLine("");
                    outflow.WriteLine(DescriptionAfterOptions);
                }
            }
        }
    }
}
