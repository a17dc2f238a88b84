/*
 * Fluent writing interface: every member returns an ITextOutFlow, so calls can be chained.
 * BeginSection and AppendSection take flags to add and remove, extra and hanging indentation, and
 * a prefix, and AppendSection also takes the text to write. EndSection and End are the closing
 * counterparts. The Format variants take a composite format string with its arguments.
 */
namespace TalviMex.UI.CLI.TextOutput
{
	public interface ITextOutFlow
	{
		ITextOutFlow BeginSection(TextOutFlags addFlags = TextOutFlags.None, TextOutFlags removeFlags = TextOutFlags.None, int addIndent = 0, int hangingIndent = 0, string prefix = "");
		ITextOutFlow EndSection();
		ITextOutFlow End();

		ITextOutFlow AppendSection(TextOutFlags addFlags = TextOutFlags.None, TextOutFlags removeFlags = TextOutFlags.None, int addIndent = 0, int hangingIndent = 0, string prefix = "", string text = "");
		ITextOutFlow AppendErrorSection(string text);
		ITextOutFlow AppendErrorSectionFormat(string format, params object[] args);

		ITextOutFlow Write(string text);
		ITextOutFlow WriteFormat(string format, params object[] args);
		ITextOutFlow WriteLine(string text = "");
		ITextOutFlow WriteLineFormat(string format, params object[] args);
		ITextOutFlow Rewrite(string text = "");
		ITextOutFlow RewriteFormat(string format, params object[] args);
	}
}
