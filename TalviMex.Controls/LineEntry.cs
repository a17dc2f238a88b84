/*
 * Collects the words placed on one laid-out line and tracks its width, baseline and height as they
 * arrive. AddWordEntry runs once per word, adding to the width and passing the word's height to
 * UpdateSize. FinishLine then runs once: it sizes an empty line, computes the stretched space
 * width for justified text, moves embedded child regions into place and adds the space after the
 * line. The two iterators read the stored entries afterwards, and the XML one also gets the count
 * of non-trailing spaces.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using TalviMex.Controls;

namespace TalviMex.Controls {
    internal partial class LineEntry {
        /// <summary>
        /// The spacesCount and spacesWidth fields total every separator on the line, while the
        /// trailing pair is cleared at each non-separator and so ends up holding only the run at
        /// the line's end.
        /// </summary>
        private int spacesCount;
        private float spacesWidth;
        private int trailingSpaces;
        private float trailingSpacesWidth;
        private readonly float defHeight;
        private readonly float regionWidth;
        private readonly List<WordEntry> entries;
        /// <summary>
        /// spaceWidth is set only for justified lines in FinishLine and is read by
        /// WordEntry.GetBounds; width sums word widths plus left padding and indent.
        /// </summary>
        internal float spaceWidth, width;

        public int Index { get; }
        public int CursorPosition { get; }
        public int FieldsCorrection { get; }
        public int Length { get; private set; }
        public float Y { get; }
        public bool IsContinuous { get; set; }
        public bool IsParagraphEnd { get; set; }
        public bool IsListItem { get; private set; }
        public float BaseLine { get; private set; }
        public float Height { get; private set; }

        public FontMeta FontMeta { get; private set; }
        public string ListItemChar { get; private set; }
        public string ListType { get; private set; }

        public LineEntry(ChildrenRegionsList children, int cursorPosition,
            int fieldsCorrection, int index, float y, float height, int width, 
            string listType, string listItemChar, FontMeta fontMeta) {
            this.children = children;
            CursorPosition = cursorPosition;
            FieldsCorrection = fieldsCorrection;
            FontMeta = fontMeta;
            defHeight = height;
            Index = index;
            Y = y;
            IsContinuous = false;
            ListType = listType;
            ListItemChar = listItemChar;
            IsListItem = listType != null;
            this.width = 0.0f;
            spacesCount = 0;
            spacesWidth = 0.0f;
            trailingSpaces = 0;
            trailingSpacesWidth = 0.0f;
            entries = new List<WordEntry>();
            // The usable width is the given width less 12, so a width of 200 gives 188.
            regionWidth = width - 4 - 8;
        }

        /// <summary>
        /// Both edges are inclusive, so a y exactly on the border between two lines matches both of
        /// them.
        /// </summary>
        public bool IntersectsWith(float y) {
            return (y >= Y && y <= Y + Height);
        }

        /// <summary>
        /// Non-region words scale their whole height by the line-height factor, while regions only
        /// gain their font's extra leading. Half the added height goes above the baseline, which
        /// keeps the word centred. The line keeps the largest ascent as BaseLine and the largest
        /// descent below it. For example, height 10, baseline 8 and factor 1.5 give newHeight 15,
        /// baseline 10.5 and descent 4.5.
        /// </summary>
        public void UpdateSize(WordType type, float height, float fontHeight, float middleLine, float baseLine, float lineHeight) {
            float newHeight = height;
            if (type != WordType.Region) {
                newHeight *= lineHeight;
            }
            else {
                newHeight += fontHeight * (lineHeight - 1);
            }
            float shiftLine = (newHeight - height) / 2;
            baseLine += shiftLine;

            // height_ starts as the current descent below the baseline.
            float line = BaseLine, height_ = Height - line;
            if (baseLine > line) {
                line = baseLine;
            }
            if (newHeight - baseLine > height_) {
                height_ = newHeight - baseLine;
            }
            BaseLine = line;
            Height = line + height_;
        }

        public void AddWordEntry(PreparedWord word, int fieldsCorrection, float x, bool IsParagraphStart) {
            // A separator adds to both the overall totals and the trailing run. Any other word
            // clears the trailing run.
            if (word.Kind == WordKind.WordsSeparator) {
                spacesCount++;
                spacesWidth += word.Size.Width;

                trailingSpaces++;
                trailingSpacesWidth += word.Size.Width;
            }
            else {
                trailingSpaces = 0;
                trailingSpacesWidth = 0.0f;
            }

            WordEntry entry = new WordEntry(this, word, fieldsCorrection, x);
            entries.Add(entry);
            Length += entry.Length;

            UpdateSize(entry.Type, entry.Size.Height, entry.FontMeta.Font.Height, entry.MiddleLine, entry.BaseLine, entry.FontMeta.LineHeight);

            // Line-end and wrap markers take up no horizontal room.
            if (word.Kind != WordKind.LineEnd && word.Kind != WordKind.WordWrap) {
                width += word.Size.Width;
            }

            // first word of the line
            if (entries.Count == 1) {
                // As a result, left padding is counted once per line.
                width += word.FontMeta.PaddingLeft;
            }

            // The indent is added only when the caller marks this word as the start of a
            // paragraph.
            if (IsParagraphStart) {
                width += word.FontMeta.TextIndent;
            }
        }

        public void FinishLine(bool lineHasRegions, bool isContinuous, bool isParagraphEnd, float spaceAfter) {
            // for empty lines
            if (entries.Count == 0) {
                // An empty line still gets a height: the default height is used, with the line's
                // own font setting the baseline and leading.
                float entryHeight = defHeight;
                UpdateSize(WordType.Basic, entryHeight, FontMeta.Font.Height,
                    entryHeight / 2, FontMeta.Metrics.CellAscent, FontMeta.LineHeight);
            }

            IsContinuous = isContinuous;
            IsParagraphEnd = isParagraphEnd;

            // space width for justified lines
            if (FontMeta.TextAlignment == LineAlignment.Justify) {
                // This drops the trailing spaces' width and adds the right padding to width.
                width -= trailingSpacesWidth - FontMeta.PaddingRight;
                int normalSpaces = spacesCount - trailingSpaces;
                float normalSpacesWidth = spacesWidth - trailingSpacesWidth;

                // The spare room is shared among the inner spaces. With regionWidth 188, width 170
                // and 3 inner spaces totalling 12, each space becomes (188-170+12)/3 = 10. A line
                // with no inner spaces gets 0.
                spaceWidth = normalSpaces > 0 ?
                    (regionWidth - width + normalSpacesWidth) / normalSpaces : 0.0f;
            }

            // att regions position a size
            if (lineHasRegions) {
                // These locals hide the fields and count only the separators before each region,
                // which GetBounds needs for justified placement.
                int spaces = 0;
                float spacesWidth = 0.0f;
                foreach (WordEntry entry in entries) {
                    if (entry.Kind == WordKind.WordsSeparator) {
                        spaces++;
                        spacesWidth += entry.Size.Width;
                    }
                    if (entry.Type == WordType.Region) {
                        PointF location = entry.GetBounds(spaces, spacesWidth, regionWidth, out float width);
                        location.X += 2.0f;
                        // Size, colour and background are passed only where the font meta marks
                        // them as defined, and null otherwise. A defined background with no brush
                        // is sent as Color.Empty.
                        children.ReviseByRef(entry.EncodedText, location,
                            entry.FontMeta.IsSizeDefined ? (float?)entry.FontMeta.Font.Size : null,
                            entry.FontMeta.IsColorDefined ? (Color?)entry.FontMeta.Brush.Color : null,
                            entry.FontMeta.IsBackgroundColorDefined ? (Color?)(entry.FontMeta.BackgroundBrush?.Color ?? Color.Empty) : null);
                    }
                }
            }

            // The margin gap from LinesManager is added last, so it enlarges this line's height
            // and pushes down where the next line starts.
            Height += spaceAfter;
        }

        public TextEntriesIterator GetTextEnumerator() {
            return new TextEntriesIterator(entries);
        }

        public XmlEntriesIterator GetXmlEnumerator() {
            // Trailing spaces are left out, so the iterator can flag any separator beyond this
            // count as trailing.
            int normalSpaces = spacesCount - trailingSpaces;
            return new XmlEntriesIterator(entries, CursorPosition, FieldsCorrection, regionWidth, normalSpaces);
        }
    }
}
