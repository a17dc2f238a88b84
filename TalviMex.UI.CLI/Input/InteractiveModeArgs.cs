/*
 * Builds the argument set for interactive mode: one worksheet path plus the Options, Account and
 * Launch arguments, joined with any related argument sets passed in.
 */
using TalviMex.UI.CLI.Input.Syntax;

namespace TalviMex.UI.CLI.Input
{
    public class InteractiveModeArgs
    {
        public static ICmdArgSet All(string executableName = null, params ICmdArgSet[] relatedArgSets)
        {
            return new CmdArgSet(executableName, "<path to worksheet>", relatedArgSets)
            {
                ProgramArgs.Options,
                ProgramArgs.Account,
                ProgramArgs.Launch
            };
        }
    }
}
