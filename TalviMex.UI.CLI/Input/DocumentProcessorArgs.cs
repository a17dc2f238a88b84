/*
 * Holds the placeholder title shown for the document processor's path arguments.
 */
namespace TalviMex.UI.CLI.Input
{
	public static class DocumentProcessorArgs
	{
		public const string PathsTitle = "<paths to worksheets or directories>";
	}
}
