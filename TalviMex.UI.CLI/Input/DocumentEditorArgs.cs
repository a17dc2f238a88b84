/*
 * Holds the placeholder text that names the worksheet path argument.
 */
using TalviMex.UI.CLI.Input.Syntax;
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI.Input
{
    public class DocumentEditorArgs
    {
        public const string PathsTitle = "<path to worksheet>";
    }
}
