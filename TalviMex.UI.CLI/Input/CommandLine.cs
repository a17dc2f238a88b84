using System;
using TalviMex.UI.CLI.Input.Models;
using TalviMex.UI.CLI.Input.Syntax;
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI.Input
{
    /// <summary>
    /// Wraps the parsed command line and reads "name=value;name=value" options from argument
    /// values.
    /// </summary>
    public class CommandLine : ICommandLine
    {
        /// <summary>
        /// Gets a raw command line data.
        /// </summary>
        public ICmdLine Parsed { get; }

        /// <summary>
        /// Gets an option by name from a specified value.
        /// </summary>
        public virtual string GetOption(ICmdArg arg, ICmdArgOption option, string valueIfMissing = "")
        {
            // A missing argument and an argument with no value both give valueIfMissing.
            var value = this.Parsed.ValueOf(arg);
            if(string.IsNullOrEmpty(value))
            {
                return valueIfMissing;
            }

            var namePrefix = option.Name + "=";
            // Example: value "Username=bob;Server=x" gives "x" for Server and "bob" for Username.
            // "Username=;" gives an empty string, not valueIfMissing.
            var ixSta = value.IndexOf(namePrefix);
            while(ixSta > 0 && value[ixSta - 1] != ';')
            {
                ixSta = value.IndexOf(namePrefix, ixSta + 1);
            }
            if(ixSta < 0)
            {
                return valueIfMissing;
            }

            ixSta += namePrefix.Length;
            // The last option has no trailing semicolon, so the value runs to the end of the
            // string.
            var ixEnd = value.IndexOf(';', ixSta);
            return ixEnd < 0
                ? value.Substring(ixSta)
                : value.Substring(ixSta, ixEnd - ixSta);
        }

        public CommandLine(ICmdLine parsed)
        {
            this.Parsed = parsed;
        }

        public override string ToString()
        {
            return this.Parsed.ToString();
        }

        /// <summary>
        /// Tries to build settings.
        /// </summary>
        /// <param name="arg">Command line option assciated with specified<typeparamref name="TSettings"/> type.</param>
        /// <param name="getSettings">Factory method to create a <typeparamref name="TSettings"/> instance.</param>
        /// <param name="settings">Result instance.</param>
        /// <returns>True if settings were created; otherwise, false.</returns>
        protected bool TryGetSettings<TSettings>(ICmdArg arg, GetSettingsFromCommandLine<TSettings> getSettings, out TSettings settings)
        {
            // The factory runs only when the argument is present; otherwise settings is
            // default(TSettings).
            if(this.Parsed.Exists(arg))
            {
                settings = getSettings();
                return true;
            }

            settings = default(TSettings);
            return false;
        }
    }
}
