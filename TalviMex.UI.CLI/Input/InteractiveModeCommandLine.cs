/*
 * Interactive-mode command line that adds a document-file lookup to the program command line by
 * passing its parsed arguments to a shared utility.
 */
using System;
using System.Collections.Generic;

using TalviMex.UI.CLI.Input.Syntax;
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI.Input
{
    public class InteractiveModeCommandLine : ProgramCommandLine, IInteractiveModeCommandLine
    {
        /// <summary>
        /// The nullable result and filePath come straight from DocumentCommandLineUtility,
        /// unchanged.
        /// </summary>
        public bool? TryGetDocumentFile(IEnumerable<String> supportedExtensions, ITextOutFlow outflow, out ICmdPath filePath)
        {
            return DocumentCommandLineUtility.TryGetDocumentFile(this.Parsed, supportedExtensions, outflow, out filePath);
        }

        public InteractiveModeCommandLine(ICmdLine parsed) : base(parsed) { }
    }
}
