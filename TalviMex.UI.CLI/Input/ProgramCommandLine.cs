using System;
using TalviMex.UI.CLI.Input.Models;
using TalviMex.UI.CLI.Input.Syntax;
using TalviMex.UI.CLI.TextOutput;
using TalviMex.Controls;
using TalviMex.Manager;

namespace TalviMex.UI.CLI.Input
{
    /// <summary>
    /// CLI mode command line arguments.
    /// </summary>
    public class ProgramCommandLine : CommandLine, IProgramCommandLine
    {
        /// <summary>
        /// Returns parsed value of the specified command line option or, in the case it
        /// is not exists, the <paramref name="valueIfMissing"/> value.
        /// </summary>
        public virtual string GetOption(ICmdArgOption option, string valueIfMissing = "")
        {
            return GetOption(ProgramArgs.Options, option, valueIfMissing);
        }

        /// <summary>
        /// Returns specified plug-in load behavior which is parsed
        /// from <see cref="ProgramArgs.LaunchOptions"/> values.
        /// </summary>
        public virtual PluginLoadBehavior GetPluginLoadBehavior()
        {
            // The launch argument must be present for its options to count. Without it the default
            // behavior is returned even if a PluginLoad value was parsed.
            if (Parsed.Exists(ProgramArgs.Launch))
            {
                string pluginLoad = GetOption(ProgramArgs.Launch, ProgramArgs.LaunchOptions.PluginLoad, "");
                if (!string.IsNullOrEmpty(pluginLoad))
                {
                    try
                    {
                        // Enum.Parse matches names case-sensitively. It also accepts a numeric
                        // string even if it is not a defined member. An unknown name throws, is
                        // swallowed, and falls through to the default below.
                        return (PluginLoadBehavior)Enum.Parse(typeof(PluginLoadBehavior), pluginLoad);
                    }
                    catch (Exception) { }
                }
            }
            return default(PluginLoadBehavior);
        }

        /// <summary>
        /// Returns plug-in instance which GUID is stored as a value
        /// of the given command line option, or <c>null</c> if such
        /// plug-in is not found.
        /// </summary>
        public virtual TPlugin GetRequestedPlugin<TPlugin>(ICmdArgOption option, System.Collections.Generic.IEnumerable<PluginInfo> plugins)
            where TPlugin : IPlugin
        {
            string pluginGuid = GetOption(option, "");
            Guid guid;
            // An empty or malformed GUID becomes Guid.Empty, which the loop below treats as "any
            // plug-in".
            if (string.IsNullOrEmpty(pluginGuid))
            {
                guid = Guid.Empty;
            }
            else
            {
                try
                {
                    guid = new Guid(pluginGuid);
                }
                catch
                {
                    guid = Guid.Empty;
                }
            }

            // find a proper plug-in instance
            foreach (PluginInfo info in plugins)
            {
                // With Guid.Empty the first enabled plug-in implementing TPlugin, in enumeration
                // order, is returned. Disabled plug-ins never match, even with an exact GUID.
                if (guid == Guid.Empty || info.Info.PublicGuid == guid)
                {
                    if (info.Enabled)
                    {
                        IPlugin instance = info.Plugin;
                        if (instance is TPlugin)
                        {
                            return (TPlugin)instance;
                        }
                    }
                }
            }
            // Returns null for reference types when nothing matches, so callers must check.
            return default(TPlugin);
        }

        /// <summary>
        /// Checks whether account settings must be processed, and read them from the command line if possible.
        /// </summary>
        public virtual bool IsAccountOperation(out AccountSettings settings)
        {
            return this.TryGetSettings(ProgramArgs.Account, () => new AccountSettings(this), out settings);
        }

        /// <summary>
        /// Checks whether there are some arguments from <see cref="Parsed"/> which were not
        /// recognized during parsing, and outputs the text of them.
        /// Returns a value which shows that the
        /// app must stop if there are some unrecognized arguments or, for instance,
        /// not enough arguments have been provided.
        /// </summary>
        public virtual bool CheckNotResolvedArgs(ITextOutFlow outflow, out CmdExitCode exitCode)
        {
            // ShowHelp is considered only when this instance also implements ICLICommandLine;
            // otherwise it counts as false.
            bool showHelp = (this as ICLICommandLine)?.ShowHelp == true;
            return ProgramCommandLineUtility.CheckNotResolvedArgs(Parsed, showHelp, outflow, out exitCode);
        }

        public ProgramCommandLine(ICmdLine parsed) : base(parsed)
        {
        }
    }
}
