/*
 * Holds measured words ready for layout. Each constructor sets the size, middle line, baseline and
 * Length, the number of text positions the word stands for. Character runs and fields are measured
 * with the graphics object, while region words take their size from the caller. Clone copies a
 * measured word under another font without measuring it again.
 */
namespace TalviMex.Controls
{
    using System;
    using System.Drawing;
    using TalviMex.Manager;
    using System.Drawing.Drawing2D;

    public class PreparedWord : TextWord
    {
        public int Length { get; }

        private PreparedWord(WordType type, string encodedText, string decodedText, int length, WordKind kind, SizeF size, float middleLine, float baseLine)
            : base(type, encodedText, decodedText, kind)
        {
            Length = length;
            Size = size;
            MiddleLine = middleLine;
            BaseLine = baseLine;
        }

        public PreparedWord(TalviMex.Drawing.IGraphics e, FontMeta fontMeta, string encodedText, SizeF size, float middleLine)
            : base(WordType.Region, encodedText, string.Empty)
        {
            float middleTextLineOffset = e.MeasureString("I", fontMeta.Font, int.MaxValue, TalviMex.Drawing.StringOptions.GenericTypographic).Height / 2.0f;
            float ascentHeightOffset = fontMeta.Metrics.CellAscent;
            Length = 1;
            Size = size;
            MiddleLine = middleLine;
            BaseLine = middleLine + (ascentHeightOffset - middleTextLineOffset);
            FontMeta = fontMeta;
        }

        public PreparedWord(TalviMex.Drawing.IGraphics e, FontMeta fontMeta, string encodedText, string decodedText, bool isLastPart)
            : base(WordType.Field, encodedText, decodedText)
        {
            // Only the last part of a split field counts as a position; earlier parts take none.
            Length = isLastPart ? 1 : 0;
            Init(e, fontMeta, decodedText);
        }

        public PreparedWord(TalviMex.Drawing.IGraphics e, FontMeta fontMeta, string decodedText)
            : base(WordType.Basic, decodedText, decodedText)
        {
            Length = decodedText.Length;
            Init(e, fontMeta, decodedText);
        }

        private void Init(TalviMex.Drawing.IGraphics g, FontMeta fontMeta, string decodedText)
        {
            FontMeta = fontMeta;

            string text = decodedText;
            // Line and paragraph ends are measured as their visible marks rather than their
            // characters.
            switch (Kind)
            {
                case WordKind.ParagraphEnd:
                    text = "¶";
                    break;
                case WordKind.LineEnd:
                    text = "⏎";
                    break;
            }

            bool isEmpty = string.IsNullOrEmpty(text);
            if (isEmpty)
            {
                text = "I";
            }

            var size = g.MeasureString(text, fontMeta.Font, int.MaxValue, TalviMex.Drawing.StringOptions.GenericTypographic);
            // The height is rounded to whole units; the middle line is half of it, and the
            // baseline is the font's cell ascent.
            Size = new SizeF(isEmpty ? 0 : size.Width, (float)System.Math.Round(size.Height));
            MiddleLine = Size.Height / 2.0f;
            BaseLine = fontMeta.Metrics.CellAscent;
        }

        public PreparedWord Clone(FontMeta fontMeta)
        {
            // The sizes stay those measured with the original font; only FontMeta is replaced.
            var clone = new PreparedWord(Type, EncodedText, DecodedText, Length, Kind, Size, MiddleLine, BaseLine);
            clone.FontMeta = fontMeta;
            return clone;
        }
    }
}
