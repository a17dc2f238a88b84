/*
 * Writes each piece straight to the console and completes lines with Console.WriteLine. A rewrite
 * clears the current console line through ConsoleUtility and writes it again. Rewriting is enabled
 * only when allowed and the output is not redirected.
 */
using System;
using System.Text;

namespace TalviMex.UI.CLI.TextOutput
{
    /// <summary>
    /// Write to console output.
    /// </summary>
    public class TextOutToConsole : TextOutDestination
    {
        public override void Append(ITextOutSection section, string prefix, string text)
        {
            Console.Write(prefix + text);
        }

        public override void AppendLine(ITextOutSection section, string prefix, string text)
        {
            Console.WriteLine(prefix + text);
        }

        public override void CompleteLine(ITextOutSection section)
        {
            Console.WriteLine();
        }

        public override bool DoesRewrite { get; }

        protected override void DoRewrite(ITextOutSection section, string prefix, string text)
        {
            ConsoleUtility.ClearCurrentConsoleLine();
            Console.Write(prefix + text);
        }

        public TextOutToConsole(bool allowRewrite = true, Encoding outputEncoding = null)
        {
            // Redirected output goes to a file or pipe where the current line cannot be cleared
            // and drawn again, so rewriting is turned off there.
            this.DoesRewrite = allowRewrite && !ConsoleUtility.IsOutputRedirected;
            if(outputEncoding != null)
            {
                try
                {
                    // Setting Console.OutputEncoding can throw; any failure leaves the existing
                    // encoding in place.
                    Console.OutputEncoding = outputEncoding;
                }
                catch // ignore any .NET exceptions
                {
                }
            }
        }
    }
}
