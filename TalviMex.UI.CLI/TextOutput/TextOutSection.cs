/*
 * Holds the per-section layout state that TextOut uses to split text and build line prefixes.
 * TextOutSection carries fixed flags, nesting level, accumulated indent, hanging indent and
 * prefix. It also owns one mutable TextOutLine, which records whether the current output line is
 * the section's first and whether it has content yet. PrepareToWrite, PrepareToWriteLine and
 * PrepareToRewrite update that line state and return what to emit, so each must run exactly once
 * per write, before the text reaches destinations.
 */
using System;
using System.Text;

namespace TalviMex.UI.CLI.TextOutput
{
    internal sealed class TextOutLine : ITextOutLine
    {
        /// <summary>
        /// Stays true until the section's first line break, and only that first line carries the
        /// section prefix.
        /// </summary>
        public bool IsFirst { get; internal set; }

        public bool IsEmpty { get; internal set; }

        public int Indent { get; internal set; }

        internal TextOutLine(int indent)
        {
            this.Indent = indent;
            this.IsFirst = true;
            this.IsEmpty = true;
        }

        internal string GetPrefix(ITextOutSection ownerSection)
        {
            return this.IsFirst ? ownerSection.Prefix : string.Empty;
        }

        internal void MoveToNext(ITextOutSection ownerSection)
        {
            if(this.IsFirst)
            {
                this.IsFirst = false;
                // Runs only once, on the first line break. Example: Indent 2, HangingIndent 3 and
                // Prefix "- " give "  - " on the first line and five spaces on every later line.
                this.Indent = ownerSection.Indent + ownerSection.HangingIndent;
            }
        }
    }

    internal sealed class TextOutSection : ITextOutSectionWrite, ITextOutSection
    {
        private readonly TextOutLine currentLine;

        public TextOutFlags Flags { get; }

        public bool HasFlags(TextOutFlags flags)
        {
            // All requested bits must be set, so passing TextOutFlags.None always returns true.
            return (this.Flags & flags) == flags;
        }

        public int Level { get; }

        public int Indent { get; }

        public int HangingIndent { get; }

        public string Prefix { get; }

        public ITextOutLine CurrentLine => this.currentLine;

        /// <summary>
        /// Approximatly simulates behavior of <see cref="Console.Write"/>.
        /// Splits text in lines. Prepares prefixes
        /// in the following ways:
        ///  - all prefixes are equal to the current indent for new lines,
        ///  - the first prefix is equal to the embedded section prefix for the first line.
        /// </summary>
        /// <param name="text">Text to split into lines.</param>
        /// <param name="firstLinePrefix">Prefix created for the first line.</param>
        /// <param name="furtherPrefix">Prefix created for further lines (at least one exists).</param>
        public string[] PrepareToWrite(string text, out string firstLinePrefix, out string furtherPrefix)
        {
            text = text ?? string.Empty;
            // CRLF, CR and LF each count as one break, and empty pieces are kept. So "a\n" yields
            // ["a", ""], and "" yields [""], never an empty array.
            var lines = text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

            // Indent and prefix are added only at the start of an empty line; text that continues
            // a partly written line gets no prefix.
            if(this.currentLine.IsEmpty)
                firstLinePrefix = new string(' ', this.currentLine.Indent) + this.currentLine.GetPrefix(this);
            else // continues current line
                firstLinePrefix = string.Empty;

            if(lines.Length > 1)
            {
                // The line advances before furtherPrefix is built, so continuation lines use
                // Indent plus HangingIndent.
                this.currentLine.MoveToNext(this);
                furtherPrefix = new string(' ', this.currentLine.Indent);
            }
            else
            {
                furtherPrefix = string.Empty;
            }

            // A non-empty last piece leaves the line open, so the next write continues it without
            // a prefix.
            this.currentLine.IsEmpty = lines[lines.Length - 1].Length == 0;
            return lines;
        }

        public void PrepareToWriteLine()
        {
            // Ends the current line so the next write starts a fresh, indented line; it is used by
            // WriteLine and when TextOut completes a pending line.
            this.currentLine.MoveToNext(this);
            this.currentLine.IsEmpty = true;
        }

        public string PrepareToRewrite(string text, out string prefix, out bool isLineEmpty)
        {
            // remove inner line breaks
            text = text ?? string.Empty;
            var sb = new StringBuilder(text.Length);
            foreach(var ch in text)
            {
                switch(ch)
                {
                    case '\n':
                    case '\r':
                        continue;
                    default:
        			    sb.Append(ch);
                        break;
                }
            }

            // Reports the state before the rewrite, telling destinations whether a partial line is
            // being replaced.
            isLineEmpty = this.currentLine.IsEmpty;

            // An empty result clears the line. Otherwise the full indent and, on the first line,
            // the prefix are returned, because the whole line is redrawn.
            if(sb.Length == 0)
            {
                prefix = string.Empty;
                this.currentLine.IsEmpty = true;
            }
            else
            {
                prefix = new string(' ', this.currentLine.Indent) + this.currentLine.GetPrefix(this);
                this.currentLine.IsEmpty = false;
            }

            return sb.ToString();
        }

        internal TextOutSection()
        {
            // The root section has Level 0, Indent 0, HangingIndent 0 and an empty prefix.
            this.Flags = TextOutFlags.Normal;
            this.Prefix = string.Empty;
            this.currentLine = new TextOutLine(0);
        }

        internal TextOutSection(ITextOutSection parent, TextOutFlags addFlags, TextOutFlags removeFlags, int indent, int hangingIndent, string prefix)
        {
            // Removal is applied before addition, so a flag named in both removeFlags and addFlags
            // ends up set.
            this.Flags = (parent.Flags & ~removeFlags) | addFlags;
            this.Level = parent.Level + 1;
            // Indent adds up through nested sections, while HangingIndent is not inherited and
            // applies only to this section.
            this.Indent = parent.Indent + indent;
            this.HangingIndent = hangingIndent;

            this.currentLine = new TextOutLine(this.Indent);

            this.Prefix = prefix ?? String.Empty;
        }
    }
}
