/*
 * Adds a help-request flag to the base command-line contract.
 */
namespace TalviMex.UI.CLI.Input
{
	public interface ICLICommandLine : ICommandLine
	{
		bool ShowHelp { get; }
	}
}
