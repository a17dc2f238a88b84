/*
 * Validates a parsed command line before the program runs: unresolved paths are reported as an
 * error with exit code UnresolvedArguments, or help text is printed when requested. It returns
 * true with Success only when neither case applies, so callers continue only on a true result.
 */
using TalviMex.UI.CLI.Input.Syntax;
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI.Input
{
    public static class ProgramCommandLineUtility
    {
        public static bool CheckNotResolvedArgs(this ICmdLine parsed, bool showHelp, ITextOutFlow outflow,
            out CmdExitCode exitCode)
        {
            // Unresolved paths are checked first, so when both errors and showHelp are present,
            // only the error list is printed and help is skipped.
            if (parsed.NumUnresolvedPaths > 0)
            {
                outflow.BeginSection(TextOutFlags.Error).WriteLine("The following path(s) cannot be resolved:");
                foreach (var path in parsed.Paths)
                {
                    // Only paths whose IsFile is null are listed.
                    if (path.IsFile == null)
                        outflow.WriteLineFormat("- {0}", path.Value);
                }
                outflow.EndSection();
                exitCode = CmdExitCode.UnresolvedArguments;
                return false;
            }
            else if (showHelp)
            {
                // Help counts as a successful exit, but it still returns false so the caller
                // stops.
                parsed.SupportedArgs.FormatHelpText(outflow);
                exitCode = CmdExitCode.Success;
                return false;
            }
            exitCode = CmdExitCode.Success;
            return true;
        }
    }
}
