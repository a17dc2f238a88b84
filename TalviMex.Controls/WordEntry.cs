/*
 * A word placed on a line. It copies the prepared word's type, text, font, baseline, middle line,
 * size and length, and remembers its line and x offset. GetBounds turns these into a position that
 * follows the line's alignment, using the line's width and padding. For justified lines it also
 * uses the space width from LineEntry.FinishLine, so it has to run after that method.
 */
using System;
using System.Drawing;

using TalviMex.Controls;
using TalviMex.Drawing;

namespace TalviMex.Controls {
    internal class WordEntry : TextWord {
        private readonly LineEntry line;
        private readonly float x;

        public int Length { get; }
        public int FieldsCorrection { get; }

        public WordEntry(LineEntry line, PreparedWord word, int fieldsCorrection, float x) :
            base(word.Type, word.EncodedText, word.DecodedText, word.Kind) {
            this.line = line;
            this.FontMeta = word.FontMeta;
            this.x = x;
            BaseLine = word.BaseLine;
            MiddleLine = word.MiddleLine;
            Size = word.Size;
            Length = word.Length;
            FieldsCorrection = fieldsCorrection;
        }

        public PointF GetBounds(int spacesBefore, float spacesWidthBefore, float regionWidth, out float width) {
            // The word's baseline is lined up with the line's: line Y 40, line BaseLine 12 and
            // word BaseLine 9 give 43.
            float offset = line.Y + (line.BaseLine - BaseLine);

            switch (line.FontMeta.TextAlignment) {
            case LineAlignment.Left:
                width = Size.Width;
                return new PointF(x, offset);
            case LineAlignment.Right:
                width = Size.Width;
                // The free room is regionWidth minus line width minus right padding. Right
                // alignment shifts by all of it and centring by half, so 188, 150 and 0 give a
                // centre shift of 19.
                return new PointF(regionWidth - line.width - line.FontMeta.PaddingRight + x, offset);
            case LineAlignment.Center:
                width = Size.Width;
                return new PointF((regionWidth - line.width - line.FontMeta.PaddingRight) / 2 + x, offset);
            case LineAlignment.Justify:
                // align Left for last line
                if (!line.IsContinuous || line.IsParagraphEnd) {
                    goto case LineAlignment.Left;
                }

                if (Kind == WordKind.WordsSeparator) {
                    width = line.spaceWidth;
                }
                else {
                    width = Size.Width;
                }
                // Each earlier space's natural width is swapped for the stretched width. For
                // example, x 60, two earlier spaces of 4 and spaceWidth 10 give 60 - 8 + 20 = 72.
                return new PointF(x - spacesWidthBefore + line.spaceWidth * spacesBefore, offset);
            default:
                throw new InvalidOperationException("No supported line alignment.");
            }
        }
    }
}
