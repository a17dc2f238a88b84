/*
 * Holds the caret's geometry and reflects the formatting of the entry under the caret back into
 * the owning TextRegion. Both constructors set default geometry from the region's initial font:
 * one from the font height and one from measuring "I" on a given graphics. Set replaces it with
 * the values of a laid-out entry and its line. Set also writes the region's formatting fields
 * directly (bold, italic, font name and size, colors, padding, alignment, list type), so the
 * region's state follows the caret without calling the property setters that would rewrite the
 * text.
 */
using TalviMex.Drawing;
using System;
using System.Drawing;

namespace TalviMex.Controls
{
    partial class TextRegion
    {
        private partial class CursorInfo
        {
            /// <summary>
            /// Write-only setters that store into the backing fields read elsewhere in the class.
            /// </summary>
            private float MiddleLine { set { this.middleLine = value; } }

            private float BaseLine { set { this.baseLine = value; } }

            private WordType Type { set { this.type = value; } }

            public CursorInfo(TextRegion textRegion)
            {
                this.textRegion = textRegion;
                var font = textRegion.GetFont();
                this.Height = font.Height;
                this.MiddleLine = font.Height / 2;
                this.BaseLine = font.GetMetrics().CellAscent;
                this.Type = WordType.Basic;
            }

            public CursorInfo(TextRegion textRegion, IGraphics g)
            {
                this.textRegion = textRegion;
                var font = textRegion.GetFont();
                var size = g.MeasureString("I", font, int.MaxValue, StringOptions.GenericTypographic);
                this.Height = size.Height;
                this.MiddleLine = size.Height / 2f;
                this.BaseLine = font.GetMetrics().CellAscent;
                this.Type = WordType.Basic;
            }

            public void Set(float x, WordEntry entry, LineEntry line, bool isParagraphStart)
            {
                this.X = x;
                // Aligns the entry's baseline with the line's baseline. For example, with line Y =
                // 100, line baseline 14 and entry baseline 10, Y = 104, so smaller text sits lower
                // on the line.
                this.Y = line.Y + line.BaseLine - entry.BaseLine;
                this.Height = entry.Size.Height;
                this.MiddleLine = entry.MiddleLine;
                this.BaseLine = entry.BaseLine;
                this.LineIndex = line.Index;
                this.ListItem = line.ListItemChar;
                this.Type = entry.Type;
                this.IsParagraphStart = isParagraphStart;
                // Underline is added to the font style only when the entry's metadata asks for it,
                // so Font carries underline as a style bit.
                this.textRegion.Font = new FontInfo(entry.FontMeta.Font, entry.FontMeta.Font.Style | (entry.FontMeta.Underline ? FontfaceStyle.Underline : FontfaceStyle.Regular));
                this.textRegion.bold = (entry.FontMeta.Font.Style & FontfaceStyle.Bold) == FontfaceStyle.Bold;
                this.textRegion.italic = (entry.FontMeta.Font.Style & FontfaceStyle.Italic) == FontfaceStyle.Italic;
                this.textRegion.fontHeight = entry.FontMeta.Font.Size;
                this.textRegion.fontName = entry.FontMeta.Font.Name;
                this.textRegion.href = entry.FontMeta.Href;
                this.textRegion.underline = entry.FontMeta.Underline;
                this.textRegion.textAlignment = entry.FontMeta.TextAlignment;
                this.textRegion.lineHeight = entry.FontMeta.LineHeight;
                this.textRegion.textIndent = entry.FontMeta.TextIndent;
                this.textRegion.paddingLeft = entry.FontMeta.PaddingLeft;
                this.textRegion.paddingRight = entry.FontMeta.PaddingRight;
                this.textRegion.marginTop = entry.FontMeta.MarginTop;
                this.textRegion.marginBottom = entry.FontMeta.MarginBottom;
                this.textRegion.textColor = entry.FontMeta.Brush.Color;
                // A missing background brush is stored as Color.Empty rather than a color.
                this.textRegion.backColor = entry.FontMeta.BackgroundBrush == null ? Color.Empty : entry.FontMeta.BackgroundBrush.Color;
                // Lists are recognised only by the exact type strings "1." and "*".
                this.textRegion.orderedList = line.IsListItem && line.ListType == "1.";
                this.textRegion.unorderedList = line.IsListItem && line.ListType == "*";
                // previousX is overwritten on every Set, which is why callers that must keep the
                // remembered column save and restore it around cursor moves.
                this.textRegion.previousX = this.X;
                // Bounds are shifted 2 px right and 1 px down, matching the left margin used in
                // painting. The width is that of the whole entry, not of one character.
                this.textRegion.currentCursorBounds = new Rectangle((int)(this.X + 2f), (int)(this.Y + 1f), (int)entry.Size.Width, (int)entry.Size.Height);
            }
        }
    }
}
