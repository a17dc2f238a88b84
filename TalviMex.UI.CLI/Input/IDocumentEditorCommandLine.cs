using System.Collections.Generic;
using TalviMex.UI.CLI.Input.Syntax;
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI.Input
{
	/// <summary>
	/// Command line for opening a single document.
	/// </summary>
	public interface IDocumentEditorCommandLine : ICommandLine
	{
		/// <summary>Gets the document file specified in the command-line (if any).</summary>
		/// <param name="supportedExtensions">Document file extensions to accept. Other paths will be discarded.</param>
		/// <param name="outflow">Will be used to write errors, if any is encountered while processing the command-line.</param>
		/// <param name="filePath">Document file specified in the command-line, if any.</param>
		/// <returns><c>null</c>, if no path is specified in the command-line; <c>false</c>, if 2 or more paths are specified in the command-line; <c>true</c>, if exactly 1 specified path is found.</returns>
		bool? TryGetDocumentFile(IEnumerable<string> supportedExtensions, ITextOutFlow outflow, out ICmdPath filePath);
	}
}
