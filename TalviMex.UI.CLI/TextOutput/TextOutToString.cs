/*
 * Collects all output in a StringBuilder exposed as Result. Completed lines end with AppendLine's
 * newline, and a rewrite replaces everything after the last line break.
 */
using System.Text;

namespace TalviMex.UI.CLI.TextOutput
{
    /// <summary>
    /// Accumulates all output before flush.
    /// </summary>
    public class TextOutToString : TextOutDestination
    {
        private readonly StringBuilder sb = new StringBuilder();

        public string Result => this.sb.ToString();

        public override void Append(ITextOutSection section, string prefix, string text)
        {
            this.sb.Append(prefix).Append(text);
        }

        public override void AppendLine(ITextOutSection section, string prefix, string text)
        {
            this.sb.Append(prefix).AppendLine(text);
        }

        public override void CompleteLine(ITextOutSection section)
        {
            this.sb.AppendLine();
        }

        public override bool DoesRewrite { get; }

        protected override void DoRewrite(ITextOutSection section, string prefix, string text)
        {
            this.TrimLastLine();
            this.sb.Append(prefix).Append(text);
        }

        private void TrimLastLine()
        {
            // Scans backward for the last CR or LF and cuts the buffer just after it. For example,
            // "a\r\nbc" becomes "a\r\n"; with no break at all, the whole buffer is the current
            // line and is cleared.
            for(var ix = this.sb.Length - 1; ix >= 0; ix--)
            {
                switch(this.sb[ix])
                {
                    case '\r':
                    case '\n':
                        this.sb.Length = ix + 1;
                        return;
                }
            }
            
            this.sb.Length = 0;
        }

        public TextOutToString(bool allowRewrite = true)
        {
            // DoesRewrite depends only on this argument.
            this.DoesRewrite = allowRewrite;
        }
    }
}
