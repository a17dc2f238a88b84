/*
 * Delegate types for console handlers; the preliminary one also returns an exit code through an
 * out parameter.
 */
using TalviMex.Manager.Logging;
using TalviMex.UI.CLI.Input;
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI
{
	public delegate bool PreliminaryConsoleHandler(ISilentModeCommandLine commandLine, ITextOutFlow outflow, ILogger log, out CmdExitCode exitCode);
	public delegate CmdExitCode MainConsoleHandler();
}
