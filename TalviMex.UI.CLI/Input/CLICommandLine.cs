/*
 * Wraps a parsed command line and reports whether the help argument is present.
 */
using TalviMex.UI.CLI.Input.Syntax;

namespace TalviMex.UI.CLI.Input
{
    public class CLICommandLine : CommandLine, ICLICommandLine
    {
        public virtual bool ShowHelp { get { return Parsed.Exists(CLIArgs.Help);} }

        public CLICommandLine(ICmdLine parsed) : base(parsed) { }
    }
}
