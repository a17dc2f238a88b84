/*
 * State of an output line: whether it is the first line or empty, and its indentation.
 */
namespace TalviMex.UI.CLI.TextOutput
{
	public interface ITextOutLine
	{
		bool IsFirst { get; }
		bool IsEmpty { get; }

		int Indent { get; }
	}
}
