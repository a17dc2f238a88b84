namespace TalviMex.UI.CLI.Input
{
	/// <summary>
	/// Command line of the interactive start: program options and one document to open.
	/// </summary>
	public interface IInteractiveModeCommandLine : IProgramCommandLine, IDocumentEditorCommandLine
	{
	}
}
