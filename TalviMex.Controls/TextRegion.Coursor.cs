/*
 * Converts between cursor positions (offsets into the laid-out text) and coordinates inside the
 * region. SetCursor walks the lines in this.data, finds the entry that holds a position and
 * measures the decoded text before it to place the CursorInfo. SetNextLineCursor moves the cursor
 * to the start of the following line after a line or paragraph end. MousePlaceByPoint and
 * MousePlaceByLine go the other way, from a point or from a line index plus x, and both hand each
 * line to MousePlace. GetCorrectedCursorPosition turns a layout position into a plain-text
 * position by removing an entry's field correction.
 */
using TalviMex.Drawing;
using TalviMex.Manager;
using System;
using System.Drawing;
using Graphics = TalviMex.Drawing.Graphics;

namespace TalviMex.Controls
{
    partial class TextRegion
    {
        /// <summary>
        /// Puts the cursor on the first entry of the line after line and returns true. It returns
        /// false, leaving the cursor untouched, when line is the last line or the next line has no
        /// entries. The left padding of entry is added only when paragraph is true and entry is not
        /// itself a paragraph end. The paragraph-start flag given to Set is true only when entry is
        /// a paragraph end.
        /// </summary>
        private bool SetNextLineCursor(LineEntry line, WordEntry entry, bool paragraph)
        {
            // Lines are looked up by line.Index, so Index + 1 at or past Count means there is no
            // next line.
            if (this.data.Lines.Count <= line.Index + 1)
                return false;

            LineEntry nextLine = this.data.Lines[line.Index + 1];
            XmlEntriesIterator nextLineEnumerator = nextLine.GetXmlEnumerator();

            if (nextLineEnumerator.MoveNext())
            {
                float x = nextLineEnumerator.Location.X;

                if (paragraph && entry.Kind != WordKind.ParagraphEnd)
                    x += entry.FontMeta.PaddingLeft;

                this.cursor.Set(x, nextLineEnumerator.Current, nextLine, entry.Kind == WordKind.ParagraphEnd);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a new CursorInfo from a 1x1 scratch graphics, so a position that matches no
        /// entry leaves the cursor with the initial font's measured height and Basic type. Entries
        /// are checked in layout order and the first match wins, after which the outer loop stops
        /// as well. Inside a matching entry, the per-character loop stops at the offset equal to
        /// the CursorPosition property.
        /// </summary>
        private void SetCursor(int pos)
        {
            var helper_g = Graphics.Specifics.GraphicsFromBitmap(Graphics.Specifics.CreateBitmap(1, 1));
            this.cursor = new CursorInfo(this, helper_g);

            foreach (LineEntry line in GetLines())
            {
                var found = false;

                var enumerator = line.GetXmlEnumerator();
                while (enumerator.MoveNext())
                {
                    WordEntry entry = enumerator.Current;

                    if (entry.Kind == WordKind.LineEnd || entry.Kind == WordKind.ParagraphEnd)
                    {
                        // A line or paragraph end takes one position, so asking for the position
                        // just after it means the start of the next line. For example, with a
                        // paragraph end at position 10, pos 11 goes to the next line. This check
                        // runs before the range test below, which would otherwise also match pos
                        // 11.
                        if (pos == enumerator.CursorPosition + 1) //next
                        {
                            SetNextLineCursor(line, entry, entry.Kind == WordKind.ParagraphEnd);
                            found = true;
                            break;
                        }
                    }

                    // Both ends of the range are inclusive, so a pos equal to an entry's end
                    // matches this entry before the next one is reached.
                    if (pos >= enumerator.CursorPosition && pos <= enumerator.CursorPosition + entry.Length)
                    {
                        // The entry's encoded text is split into pieces by the manager, and
                        // decoded grows by one decoded piece per step, so measuring it gives the x
                        // offset of offset i.
                        var manager = TermsConverter.GetManager(SessionProfile, false);
                        int trailingPadding;
                        var texts = manager.GetList(entry.EncodedText, out trailingPadding);
                        var decoded = string.Empty;
                        for (int i = 0; ; i++)
                        {
                            // For i = 0 the offset is 0 and nothing is measured. For example, for
                            // an entry at X = 40 holding "ab", step 1 measures "a", and step 2
                            // measures "ab".
                            var x = i > 0 ? helper_g.MeasureString(decoded, entry.FontMeta.Font, int.MaxValue, StringOptions.GenericTypographic).Width : 0;
                            if (enumerator.CursorPosition + i == this.CursorPosition)
                            {
                                // A negative x is clamped to 0. The paragraph-start flag is set
                                // only for the first offset of the first entry of the first line.
                                this.cursor.Set(enumerator.Location.X + x >= 0 ? enumerator.Location.X + x : 0, entry, line, line.Index == 0 && enumerator.Index == 0 && i == 0);
                                break;
                            }
                            else if ((entry.Type == WordType.Region || entry.Kind == WordKind.WordsSeparator) && (enumerator.CursorPosition + i + 1 == this.CursorPosition))
                            {
                                // Region and word-separator entries are not split into characters,
                                // so the position right after one puts the cursor at its right
                                // edge. When it is the last entry on its line and a next line
                                // exists, the cursor goes to the start of that line instead.
                                if (enumerator.Index == enumerator.Count - 1)
                                {
                                    if (SetNextLineCursor(line, entry, false))
                                        break;
                                }
                                this.cursor.Set(enumerator.Location.X + enumerator.Width, entry, line, false);
                                break;
                            }
                            else if (i >= texts.Count)
                            {
                                // All pieces were used without reaching the target. An entry with
                                // no pieces puts the cursor at its right edge; otherwise the
                                // cursor keeps the defaults set above.
                                if (texts.Count == 0)
                                    this.cursor.Set(enumerator.Location.X + enumerator.Width, entry, line, false);
                                break;
                            }

                            bool isMath = false;
                            decoded += TermsConverter.DecodeText(texts[i], this.CurrentMetaContext, ref isMath);
                        }

                        // Once an entry matched, the search ends even if no cursor was set, so
                        // later lines are never examined.
                        found = true;
                        break;
                    }
                }
                if (found)
                    break;
            }
        }

        /// <summary>
        /// Maps a point to a cursor position. A negative y gives 0, and x is shifted left by the
        /// same 2 px margin that painting adds. Lines are tried under lockObj, the lock also held
        /// while the layout is rebuilt and painted, and the first line MousePlace accepts decides
        /// the result. When no line accepts the point, the end of the text (data.Count) is
        /// returned.
        /// </summary>
        private int MousePlaceByPoint(float x, float y)
        {
            //no text
            if (y < 0)
                return 0;

            x -= 2; //margin left 
            var manager = TermsConverter.GetManager(SessionProfile, false);
            var helper_g = Graphics.Specifics.GraphicsFromBitmap(Graphics.Specifics.CreateBitmap(1, 1));

            lock (this.lockObj)
            {
                foreach (LineEntry line in GetLines())
                {
                    int result;
                    WordEntry entry;
                    var enumerator = line.GetXmlEnumerator();
                    if (MousePlace(line, enumerator, manager, helper_g, x, y, out result, out entry))
                        return result;
                }
            }

            return this.data.Count;
        }

        /// <summary>
        /// Used for the UP and DOWN commands. A line index outside the layout returns the current
        /// cursorPosition, so UP on the first line and DOWN on the last line leave the cursor where
        /// it is. The line's own Y is passed as y, so the vertical test always falls on the target
        /// line.
        /// </summary>
        private int MousePlaceByLine(float x, int lineIdx)
        {
            if (lineIdx < 0 || lineIdx >= this.data.Lines.Count) //no text
                return this.cursorPosition;

            x -= 2; //margin left 
            var manager = TermsConverter.GetManager(SessionProfile, false);
            var helper_g = Graphics.Specifics.GraphicsFromBitmap(Graphics.Specifics.CreateBitmap(1, 1));
            foreach (LineEntry line in this.data.Lines)
            {
                var enumerator = line.GetXmlEnumerator();
                if (line.Index == lineIdx)
                {
                    int result;
                    WordEntry entry;
                    if (MousePlace(line, enumerator, manager, helper_g, x, line.Y, out result, out entry))
                        return result;
                    // If MousePlace does not accept the target line, the loop ends and the end of
                    // the text is returned.
                    break;
                }
            }
            return this.data.Count;
        }

        /// <summary>
        /// Consumes the enumerator for one line and returns true with a position once x and y fall
        /// on it. A point left of the first entry gives the line start. Line and paragraph ends are
        /// tested with unbounded width, so a click right of the last word gives the end's position.
        /// Region, field and separator entries give the position after them when x is past their
        /// midpoint. Text entries choose a character boundary by measuring prefixes.
        /// </summary>
        private
        bool MousePlace(LineEntry line, XmlEntriesIterator enumerator, TermsConverter.TextEntryManager manager, global::TalviMex.Drawing.IGraphics g, float x, float y, out int result, out WordEntry entry)
        {
            while (enumerator.MoveNext())
            {
                entry = enumerator.Current;

                // Only the first entry is tested for a point to the left of the line, and
                // line.IntersectsWith checks the vertical range.
                if (enumerator.Index == 0 && x < enumerator.Location.X && line.IntersectsWith(y))
                {
                    result = enumerator.CursorPosition;
                    return true;
                }
                if (entry.Kind == WordKind.LineEnd || entry.Kind == WordKind.ParagraphEnd)
                {
                    if (IntersectsWith(x, y, new PointF(enumerator.Location.X, line.Y), new SizeF(int.MaxValue, line.Height)))
                    {
                        result = enumerator.CursorPosition;
                        return true;
                    }
                }
                else if (IntersectsWith(x, y, new PointF(enumerator.Location.X, line.Y), new SizeF(enumerator.Width, line.Height)))
                {
                    // Region, field and separator entries count as one step: the right half gives
                    // the next position, and the left half falls through to the entry start below.
                    if (entry.Type == WordType.Region || entry.Type == WordType.Field || entry.Kind == WordKind.WordsSeparator)
                    {
                        if (x > enumerator.Location.X + enumerator.Width / 2)
                        {
                            result = enumerator.CursorPosition + 1;
                            return true;
                        }
                    }
                    else
                    {
                        int trailingPadding;
                        var texts = manager.GetList(entry.DecodedText, out trailingPadding);
                        if (texts.Count > 0)
                        {
                            var decoded = string.Empty;

                            // Half the width of "I" is the tolerance after each boundary, so a
                            // click only slightly past a character still lands before it.
                            var count = g.MeasureString("I", entry.FontMeta.Font, int.MaxValue, StringOptions.GenericTypographic).Width;
                            for (int i = 0; i <= entry.Length; i++)
                            {
                                var width = 0F;
                                if (i > 0)
                                {
                                    decoded += texts[i - 1];
                                    width = g.MeasureString(decoded, entry.FontMeta.Font, int.MaxValue, StringOptions.GenericTypographic).Width;
                                }
                                // Threshold for boundary i is the prefix width plus half of ("I"
                                // width + 1). For example, with X = 10, an "I" width of 5 and a
                                // prefix width of 6 for "a", boundary 1 ends at 10 + 6 + 3 = 19,
                                // so x = 18 gives CursorPosition + 1.
                                var x1 = enumerator.Location.X + width + (count + 1) / 2;

                                if (x <= x1)
                                {
                                    result = enumerator.CursorPosition + i;
                                    return true;
                                }
                            }
                        }
                    }
                    // A hit inside an entry that none of the rules above resolved maps to the
                    // entry's start.
                    result = enumerator.CursorPosition;
                    return true;
                }
            }

            // No entry was hit, but y is on this line, so the position the iterator holds after
            // its last step is returned.
            if (line.IntersectsWith(y))
            {
                result = enumerator.CursorPosition;
                entry = null;
                return true;
            }

            result = 0;
            entry = null;
            return false;
        }

        /// <summary>
        /// Negative positions pass through unchanged. The first entry with start &lt; cursorPoition
        /// &lt;= start + Length provides the FieldsCorrection to subtract. For example, an entry at
        /// 5 with Length 4 and correction 2 turns 7 into 5. A position inside no entry is returned
        /// as is.
        /// </summary>
        public int GetCorrectedCursorPosition(int cursorPoition)
        {
            if (cursorPoition < 0)
                return cursorPoition;

            foreach (LineEntry line in GetLines())
            {
                var enumerator = line.GetXmlEnumerator();
                while (enumerator.MoveNext())
                {
                    if (enumerator.CursorPosition < cursorPoition && enumerator.CursorPosition + enumerator.Current.Length >= cursorPoition)
                    {
                        /* compensation of field's codes count exceeding field length
                         * innerCursorPosition (cursorPosition) = field cursor start position (enumerator.CursorPosition) +  relative field cursor position (enumerator.Current.Length)
                         * relative field cursor position = fields codes count + field data length
                         * field data length = compensation referring to the data's input field */
                        return cursorPoition - enumerator.Current.FieldsCorrection;
                    }
                }
            }

            return cursorPoition;
        }
    }
}
