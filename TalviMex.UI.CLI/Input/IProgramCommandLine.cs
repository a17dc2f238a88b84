using TalviMex.Manager;
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI.Input
{
	/// <summary>
	/// Options shared by all program modes: plugins, accounts and checks on unresolved arguments.
	/// </summary>
	public interface IProgramCommandLine : ICommandLine
	{
		/// <summary>Returns the value of a command-line option (if specified) by the option.</summary>
		/// <param name="option">Single command-line argument.</param>
		/// <param name="valueIfMissing">Values to return of the <paramref name="option"/> is not specified in the command-line.</param>
		/// <returns>Value of the command-line <paramref name="option"/>, if specified in the command-line; <paramref name="valueIfMissing"/> otherwise.</returns>
		string GetOption(Syntax.ICmdArgOption option, string valueIfMissing = "");
		/// <summary>Gets the resulting plugin load mode, which is previously specified in command-line as e.g. <c>--plugins {mode-name}</c>.</summary>
		/// <returns>The result of the analysis of the command-line toward specifying plugin operation mode.</returns>
		PluginLoadBehavior GetPluginLoadBehavior();
		/// <summary>Finds a plugin as requested in the command-line.</summary>
		/// <typeparam name="TPlugin">Base type of the plugin to find.</typeparam>
		/// <param name="option">Command-line argument to specify the requested plugin's ID.</param>
		/// <param name="plugins">Collection of plugins to analyze.</param>
		/// <returns>Found plugin acceptable for the command-line.</returns>
		TPlugin GetRequestedPlugin<TPlugin>(Syntax.ICmdArgOption option, System.Collections.Generic.IEnumerable<PluginInfo> plugins) where TPlugin : IPlugin;
		/// <summary>Determines whether an account-related operation has been demanded in the command-line or not.</summary>
		/// <param name="settings">Settings for the account, if determined in the command-line.</param>
		/// <returns><c>true</c> if account settings are provided.</returns>
		bool IsAccountOperation(out Models.AccountSettings settings);
		/// <summary>Checks whether the command-line contains any command-line argument, which has not been mapped to an understandable option.</summary>
		/// <param name="outflow">Will be used to write errors, if the check fails.</param>
		/// <param name="exitCode">Reason of the check failure, if it fails.</param>
		/// <returns><c>false</c> if some encountered are not resolved; <c>true</c> otherwise.</returns>
		bool CheckNotResolvedArgs(ITextOutFlow outflow, out CmdExitCode exitCode);
	}
}
