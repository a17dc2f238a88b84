/*
 * A path token with its original text, full path and kind.
 */
namespace TalviMex.UI.CLI.Input.Syntax
{
	public interface ICmdPath
	{
		string Value { get; }
		string FullPath { get; }
		bool? IsFile { get; }
	}
}
