using System.Collections.Generic;
using TalviMex.UI.CLI.Input.Syntax;
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI.Input
{
	/// <summary>
	/// Command line for processing many documents at once.
	/// </summary>
	public interface IDocumentProcessorCommandLine : ICommandLine
	{
		/// <summary>Gets the document files specified in the command-line.</summary>
		/// <param name="supportedExtensions">Document file extensions to accept. Other paths will be discarded.</param>
		/// <param name="outflow">Will be used to write errors, if any is encountered while processing the command-line.</param>
		/// <returns>All the paths specified in the command-line, including directories.</returns>
		SortedDictionary<string, ICmdPath> FilterAndSortFiles(IEnumerable<string> supportedExtensions, ITextOutFlow outflow);
	}
}
