/*
 * A recognized argument: its tokens, whether it consumes the next token as a parameter, and its
 * nested options.
 */
namespace TalviMex.UI.CLI.Input.Syntax
{
	public interface ICmdArg : ICmdOption
	{
		bool IsParameterized { get; }

		ICmdLineList<string> Prefixes { get; }
		ICmdLineList<string> Aliases { get; }
		string ParameterTitle { get; }
		ICmdLineList<ICmdArgOption> Options { get; }
		bool ContainsOptions { get; }
		string DescriptionAfterOptions { get; }
	}
}
