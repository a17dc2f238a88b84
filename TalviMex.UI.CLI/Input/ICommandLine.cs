using TalviMex.UI.CLI.Input.Syntax;

namespace TalviMex.UI.CLI.Input
{
	/// <summary>
	/// Access to the parsed command line and to option values.
	/// </summary>
	public interface ICommandLine
	{
		ICmdLine Parsed { get; }
		/// <summary>Returns the value of a command-line option (if specified) by the argument.</summary>
		/// <param name="arg">Parent command-line argument.</param>
		/// <param name="option">Command-line argument to get the value of.</param>
		/// <param name="valueIfMissing">Values to return of the <paramref name="option"/> is not specified in the command-line.</param>
		/// <returns>Value of the command-line <paramref name="option"/>, if specified in the command-line; <paramref name="valueIfMissing"/> otherwise.</returns>
		string GetOption(ICmdArg arg, ICmdArgOption option, string valueIfMissing = "");
	}
}
