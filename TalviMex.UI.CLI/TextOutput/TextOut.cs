/*
 * Routes formatted text to several destinations through a stack of nested sections. Callers open a
 * section with BeginSection, which derives flags, indent and prefix from the current top section.
 * They write into it with the Write, WriteLine and Rewrite methods and close it with EndSection or
 * End. Each write checks the brief/long filter on the current section, lets that section split the
 * text and compute prefixes, then sends the pieces to every destination that accepts the section.
 * A partly written line is tracked through latestSection and is ended with a line break when
 * output moves to another section or that section ends.
 */
using System;
using System.Collections.Generic;

namespace TalviMex.UI.CLI.TextOutput
{
    public sealed class TextOut : ITextOut, ITextOutFlow
    {
        /// <summary>
        /// Sections are stored here (by "end" they are removed).
        /// </summary>
        private readonly Stack<ITextOutSectionWrite> sections;

        private readonly ITextOutDestination[] destinations;

        /// <summary>
        /// Section which wrote the latest line.
        /// Used to detect section changes.
        /// </summary>
        private ITextOutSectionWrite latestSection;

        /// <summary>
        /// Sections flagged as brief are written, other are skipped.
        /// </summary>
        public bool IsBrief { get; set; }

        public ITextOutSection CurrentSection => this.sections.Peek();

        public ITextOutSection LatestSection => this.latestSection;

        public ITextOutFlow Flow => this;

        /// <returns>True, if writing should be continued.</returns>
        private bool BeginWrite(out ITextOutSectionWrite currentSection)
        {
            currentSection = this.sections.Peek();
            // In brief mode only sections carrying the Brief flag are written; otherwise the
            // section must carry Long. Skipped writes leave all line state untouched.
            return this.IsBrief ? currentSection.HasFlags(TextOutFlags.Brief) : currentSection.HasFlags(TextOutFlags.Long);
        }

        private void CompleteLatestSection()
        {
            // An empty current line means nothing is pending, so no extra line break is produced;
            // otherwise the section's line state advances and every destination ends the line.
            if(!this.latestSection.CurrentLine.IsEmpty)
            {
                this.latestSection.PrepareToWriteLine();

                foreach(var dest in this.destinations)
                {
                    dest.CompleteLine(this.latestSection);
                }
            }
        }

        private bool CompleteSection(ITextOutSectionWrite section)
        {
            // Only the section that wrote last can hold a pending partial line, so completing any
            // other section does nothing and returns false.
            if(ReferenceEquals(this.latestSection, section))
            {
                this.CompleteLatestSection();
                return true;
            }

            return false;
        }

        private void SetLatestSection(ITextOutSectionWrite section)
        {
            // Example: Write("a") in section A, then WriteLine("b") in nested section B. A's
            // pending "a" gets a line break before "b" is written, and latestSection becomes B.
            if(!ReferenceEquals(this.latestSection, section))
            {
                this.CompleteLatestSection();
                this.latestSection = section;
            }
        }

        private void WritePreparedText(ITextOutDestination dest, ITextOutSection section, string[] textLines, string firstLinePrefix, string furtherPrefix)
        {
            if(dest.IsTextAcceptedFrom(section))
            {
                string lastLinePrefix;
                // Every line but the last is written with a line break: the first gets
                // firstLinePrefix and the middle ones furtherPrefix. For example, "x\ny\nz" gives
                // AppendLine("x"), AppendLine("y") and then Append("z") with furtherPrefix.
                if(textLines.Length > 1)
                {
                    dest.AppendLine(section, firstLinePrefix, textLines[0]); // first
                    for(var ix = 1; ix < textLines.Length - 1; ix++)
                        dest.AppendLine(section, furtherPrefix, textLines[ix]); // further, except last
                    lastLinePrefix = furtherPrefix;
                }
                else
                {
                    lastLinePrefix = firstLinePrefix;
                }

                // The last piece is appended without a break so a later write can continue the
                // same line. When it is empty, as after a trailing newline, no prefix is written,
                // so no dangling indent is left.
                var lastLine = textLines[textLines.Length - 1];
                dest.Append(section,
                    lastLine.Length == 0 ? string.Empty : lastLinePrefix, // do not write prefix for empty text
                    lastLine); // last
            }
        }

        private void DoWrite(ITextOutSectionWrite currentSection, string text)
        {
            this.SetLatestSection(currentSection);

            string[] textLines;
            string firstLinePrefix, furtherPrefix;
            // Line state is updated once, before the destination loop, so every destination
            // receives the same lines and prefixes.
            textLines = currentSection.PrepareToWrite(text, out firstLinePrefix, out furtherPrefix);

            foreach(var dest in this.destinations)
                this.WritePreparedText(dest, currentSection, textLines, firstLinePrefix, furtherPrefix);
        }

        private void DoWriteLine(ITextOutSectionWrite currentSection, string text)
        {
            this.SetLatestSection(currentSection);

            string[] textLines;
            string firstLinePrefix, furtherPrefix;
            textLines = currentSection.PrepareToWrite(text, out firstLinePrefix, out furtherPrefix);

            // The line is marked finished before writing, so the section's current line is empty
            // afterwards and SetLatestSection finds nothing pending. Each destination is then told
            // to complete the line, including one that did not accept the text.
            currentSection.PrepareToWriteLine();

            foreach(var dest in this.destinations)
            {
                this.WritePreparedText(dest, currentSection, textLines, firstLinePrefix, furtherPrefix);
                dest.CompleteLine(currentSection);
            }
        }

        private void DoRewrite(ITextOutSectionWrite currentSection, string text)
        {
            this.SetLatestSection(currentSection);

            string linePrefix;
            bool isNewLine;
            // Line breaks are stripped, and isNewLine tells destinations whether the line was
            // empty before this rewrite.
            text = currentSection.PrepareToRewrite(text, out linePrefix, out isNewLine);

            foreach(var dest in this.destinations)
                if(dest.IsTextAcceptedFrom(currentSection))
                    dest.Rewrite(currentSection, isNewLine, linePrefix, text);
        }

        ITextOutFlow ITextOutFlow.BeginSection(TextOutFlags addFlags, TextOutFlags removeFlags, int indent, int hangingIndent, string prefix)
        {
            // The new section takes its flags, level and indent from the current top of the stack,
            // so nesting accumulates indentation.
            this.sections.Push(new TextOutSection(this.sections.Peek(), addFlags, removeFlags, indent, hangingIndent, prefix));
            return this;
        }

        ITextOutFlow ITextOutFlow.EndSection()
        {
            // A count of 1 means only the root is left, and the root cannot be ended.
            if(this.sections.Count > 1)
            {
                // If the popped section wrote last, its partial line is completed and the parent
                // becomes the latest section, so the next write in the parent does not start
                // another line break.
                if(this.CompleteSection(this.sections.Pop()))
                {
                    this.latestSection = this.sections.Peek();
                }
                return this;
            }

            throw new InvalidOperationException("Cannot end the root section");
        }

        ITextOutFlow ITextOutFlow.End()
        {
            // Pops every nested section, completing any pending line, then completes the root's
            // pending line, leaving only the root on the stack.
            while(this.sections.Count > 1)
            {
                if(this.CompleteSection(this.sections.Pop()))
                {
                    this.latestSection = this.sections.Peek();
                }
            }

            this.CompleteSection(this.sections.Peek());
            return this;
        }

        ITextOutFlow ITextOutFlow.AppendSection(TextOutFlags addFlags, TextOutFlags removeFlags, int addIndent, int hangingIndent, string prefix, string text)
        {
            // Writes the text as one complete line in a temporary section, then closes that
            // section.
            return this.Flow.BeginSection(addFlags, removeFlags, addIndent, hangingIndent, prefix).WriteLine(text).EndSection();
        }

        ITextOutFlow ITextOutFlow.AppendErrorSection(string text)
        {
            // An error section adds only the Error flag, with no indent, hanging indent or prefix.
            return this.Flow.BeginSection(TextOutFlags.Error, TextOutFlags.None, 0, 0, "")
                .WriteLine(text).EndSection();
        }

        ITextOutFlow ITextOutFlow.AppendErrorSectionFormat(string format, params object[] args)
        {
            return this.Flow.AppendErrorSection(string.Format(format, args));
        }

        ITextOutFlow ITextOutFlow.Write(string text)
        {
            ITextOutSectionWrite currentSection;
            if(this.BeginWrite(out currentSection))
            {
                this.DoWrite(currentSection, text);
            }
            return this;
        }

        ITextOutFlow ITextOutFlow.WriteFormat(string format, params object[] args)
        {
            ITextOutSectionWrite currentSection;
            if(this.BeginWrite(out currentSection))
            {
                this.DoWrite(currentSection, string.Format(format, args));
            }
            return this;
        }

        ITextOutFlow ITextOutFlow.WriteLine(string text)
        {
            ITextOutSectionWrite currentSection;
            if(this.BeginWrite(out currentSection))
            {
                this.DoWriteLine(currentSection, text);
            }
            return this;
        }

        ITextOutFlow ITextOutFlow.WriteLineFormat(string format, params object[] args)
        {
            ITextOutSectionWrite currentSection;
            if(this.BeginWrite(out currentSection))
            {
                this.DoWriteLine(currentSection, string.Format(format, args));
            }
            return this;
        }

        ITextOutFlow ITextOutFlow.Rewrite(string text)
        {
            ITextOutSectionWrite currentSection;
            if(this.BeginWrite(out currentSection))
            {
                this.DoRewrite(currentSection, text);
            }
            return this;
        }

        ITextOutFlow ITextOutFlow.RewriteFormat(string format, params object[] args)
        {
            ITextOutSectionWrite currentSection;
            if(this.BeginWrite(out currentSection))
            {
                this.DoRewrite(currentSection, string.Format(format, args));
            }
            return this;
        }

        /// <summary>
        /// Destinations are kept in the order given, and every write visits them in that order.
        /// </summary>
        public TextOut(params ITextOutDestination[] destinations)
        {
            this.destinations = destinations;

            this.sections = new Stack<ITextOutSectionWrite>();
            // The root section is both the base of the stack and the first latest section, so
            // latestSection is never null.
            this.sections.Push(this.latestSection = new TextOutSection());
        }
    }
}
