/*
 * Defines the help argument, built from "?" and "help", with help-specific prefixes and a
 * description for the help text.
 */
using TalviMex.UI.CLI.Input.Syntax;

namespace TalviMex.UI.CLI.Input
{
    public static class CLIArgs
    {
        public static readonly ICmdArg Help = new CmdArg("?", new string[] { "help" })
        {
            Prefixes = CmdArg.PrefixesForHelp,
            Description = "Start the application in command line mode and show the help text.",
        };
    }
}
