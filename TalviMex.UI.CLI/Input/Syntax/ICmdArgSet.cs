/*
 * Set of supported arguments that looks one up by its command-line token and prints help.
 */
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI.Input.Syntax
{
	public interface ICmdArgSet : ICmdLineList<ICmdArg>
	{
		string ExecutableName { get; }
		string PathsTitle { get; }
		bool TryGetByToken(string token, out ICmdArg item);
		void FormatHelpText(ITextOutFlow outflow);
	}
}
