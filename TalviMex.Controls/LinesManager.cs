/*
 * Builds the LineEntry list for a text region as words stream in, and records where each line
 * starts vertically. AddLine closes the previous line through FinishLine, which works out the
 * margin gap. It then opens a new line that begins at the character after the previous one.
 * AddWordEntry opens a line lazily whenever a paragraph start is pending. Finish must be called at
 * the end to close the last line and set FullHeight.
 */
using System;
using System.Collections.Generic;

using TalviMex.Drawing;
using TalviMex.Manager;

namespace TalviMex.Controls {
    internal partial class LinesManager {
        private bool firstRootTag = true;
        private int lineIndex;
        private int maxFieldsCorrection;
        private bool lineHasRegions;
        private readonly float defLineHeight;
        /// <summary>
        /// True means a paragraph has ended and a new line is owed; that line is created only when
        /// the next word arrives.
        /// </summary>
        public bool IsParagraphStart = true;
        public readonly ParallelList<int> linesVerticalLocation;
        /// <summary>
        /// Holds the last paragraph's bottom margin, so that a following top margin adds only its
        /// excess over it.
        /// </summary>
        private float marginBottom = float.MaxValue;

        public List<LineEntry> Lines { get; }
        public float FullHeight { get; private set; }

        /// <summary>
        /// This is the last line's cursor position plus its length minus one. It throws while Lines
        /// is empty.
        /// </summary>
        public int Count {
            get {
                LineEntry lastLine = Lines[Lines.Count - 1];
                return lastLine.CursorPosition + lastLine.Length - 1;
            }
        }

        public LinesManager(TextRegion textRegion, float defLineHeight) {
            this.textRegion = textRegion;
            lineIndex = -1;
            lineHasRegions = false;
            this.defLineHeight = defLineHeight;
            // line 0 - always from cursor position 0 and offset from top is 1
            linesVerticalLocation = new ParallelList<int>();
            linesVerticalLocation.Add(1);

            Lines = new List<LineEntry>();
        }

        /// <summary>
        /// Returns the closed line's bottom (Y + Height, margin included), or 0 when there are no
        /// lines yet. For example, a bottom margin of 6 followed by a top margin of 10 gives a gap
        /// of 6 + 4 = 10.
        /// </summary>
        private float FinishLine(bool isContinuous, bool isParagraphEnd, bool isListItem, float nextMarginTop) {
            float offset = 0.0f;
            if (Lines.Count > 0) {
                LineEntry entry = Lines[lineIndex];
                float marginSpace = 0.0f;
                if (isParagraphEnd) {
                    // The bottom margin is skipped only when both the closing line and the next
                    // one are list items.
                    if (!isListItem || !entry.IsListItem) {
                        marginSpace = entry.FontMeta.MarginBottom;
                    }

                    marginBottom = marginSpace;
                }
                if (isParagraphEnd && marginBottom < nextMarginTop) {
                    marginSpace += nextMarginTop - marginBottom;
                }

                entry.FinishLine(lineHasRegions, isContinuous, isParagraphEnd, marginSpace);
                offset += entry.Y + entry.Height;
            }
            // The flag is cleared so that it describes only the next line.
            lineHasRegions = false;

            return offset;
        }

        public void AddLine(IteratorContext ctx, bool isContinuous, bool isParagraphEnd) {
            // A true isParagraphEnd is only recorded here. The next AddWordEntry then calls back
            // with false, and the pending start marks the previous line as a paragraph end.
            bool wasParagraphStart = IsParagraphStart;
            IsParagraphStart = isParagraphEnd;
            if (IsParagraphStart) {
                return;
            }

            string listItem, listType;
            ctx.IsListItem(out listType, out listItem);
            float newLocation = FinishLine(isContinuous, wasParagraphStart, 
                !String.IsNullOrEmpty(listItem), ctx.FontMeta.MarginTop);
            lineIndex++;
            int start = 0;
            if (lineIndex > 0) {
                linesVerticalLocation.Add((int)newLocation + 1);
                LineEntry prevLine = Lines[Lines.Count - 1];
                start = prevLine.CursorPosition + prevLine.Length;
            }

            // Only the first line of a paragraph gets the list item marker; later lines keep the
            // list type but get a null marker.
            LineEntry entry = new LineEntry(textRegion.Children, start, maxFieldsCorrection, lineIndex,
                newLocation, defLineHeight, textRegion.Size.Width, listType, wasParagraphStart ? listItem : null, ctx.FontMeta);

            Lines.Add(entry);
        }

        public void AddWordEntry(IteratorContext ctx, PreparedWord word, int fieldsCorrection, float xcur) {
            bool wasParagraphStart = IsParagraphStart;
            // add entry - start of paragraph
            if (wasParagraphStart) {
                AddLine(ctx, false, false);
            }

            // line entry
            Lines[lineIndex].AddWordEntry(word, fieldsCorrection, xcur, wasParagraphStart);

            // The largest fields correction seen so far seeds the next line.
            if (maxFieldsCorrection < fieldsCorrection) {
                maxFieldsCorrection = fieldsCorrection;
            }
            if (word.Type == WordType.Region) {
                lineHasRegions = true;
            }
        }

        public void PushFormatting(IteratorContext ctx, string tagName) {
            // Only "p" tags matter here. The first one, if the region has no children and the
            // parent is in Presentation mode, sets the global background from the current font
            // meta. Any later "p" clears it.
            if (tagName == "p") {
                if (firstRootTag && textRegion.Children.IsEmpty) {
                    if (textRegion.Parent != null && textRegion.Parent.Mode == PresentationMode.Presentation) {
                        GlobalBackgroundBrush = ctx.FontMeta.BackgroundBrush;
                    }
                    firstRootTag = false;
                }
                else {
                    GlobalBackgroundBrush = null;
                }
            }
        }

        public void Finish() {
            // add last line
            float newLocation = FinishLine(false, false, false, 0.0f);

            // FullHeight adds 8 below the bottom of the last line.
            FullHeight = newLocation + 8.0f;
        }
    }
}
