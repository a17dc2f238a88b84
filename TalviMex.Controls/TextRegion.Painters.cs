/*
 * Paints the laid-out lines: an optional background, list markers, entry text, underlines,
 * selection and field highlights, the caret, a border and a resize grip. The layout in this.data
 * is built first if missing, and painting runs under lockObj so it never reads a layout being
 * rebuilt. Layout coordinates are relative to the region and are shifted by the clip rectangle's
 * origin plus a 2 px left margin; hit testing and CursorInfo use the same margin.
 */
using TalviMex.Drawing;
using TalviMex.Manager;
using System;
using System.Drawing;

namespace TalviMex.Controls
{
    partial class TextRegion
    {
        /// <summary>
        /// Inclusive on every edge, so a point on the border counts as inside; used for mouse hit
        /// testing.
        /// </summary>
        private static bool IntersectsWith(float x, float y, PointF location, SizeF size)
        {
            return (location.X <= x) && (x <= location.X + size.Width) &&
                (location.Y <= y) && (y <= location.Y + size.Height);
        }

        /// <summary>
        /// Strict overlap, so rectangles that only touch edges do not intersect; used to skip lines
        /// outside the clip.
        /// </summary>
        private static bool IntersectsWith(RectangleF canvas, PointF location, SizeF size)
        {
            return (location.X < canvas.X + canvas.Width) && (canvas.X < location.X + size.Width) && (location.Y < canvas.Y + canvas.Height) && (canvas.Y < location.Y + size.Height);
        }

        public override void OnPaint(PaintEventOptions e)
        {
            base.OnPaint(e);
            if (this.data == null)
                PrePainter();
            lock (this.lockObj)
            {
                OnPaintEx(e);
            }
        }

        private void OnPaintEx(PaintEventOptions e)
        {
            float x_offset = e.ClipRectangle.X + 2;
            var clip_minus_left_pad = e.Graphics.ClipBounds;
            // Shifts the clip bounds into region coordinates so they can be compared with line
            // positions.
            clip_minus_left_pad.Offset(-x_offset, -e.ClipRectangle.Y);

            int selected = 0;
            int selectedx = 0;

            // paint the background
            RectangleF canvasBounds = RectangleF.Empty;
            // The background is painted only for a global brush that is not white, over a
            // rectangle one pixel larger to the left and top.
            var paintCanvasBackground = this.data.GlobalBackgroundBrush != null && this.data.GlobalBackgroundBrush.Color.ToArgb() != Color.White.ToArgb();
            if (paintCanvasBackground)
            {
                canvasBounds = new RectangleF(e.ClipRectangle.Left - 1, e.ClipRectangle.Top - 1, e.ClipRectangle.Width + 1, e.ClipRectangle.Height + 1);
                e.Graphics.FillRectangle(this.data.GlobalBackgroundBrush, canvasBounds);
            }

            var hasSelections = false;
            var showAllCharacters = this.ShowAllCharacters && this.Focused;
            foreach (LineEntry line in GetLines())
            {
                if (!IntersectsWith(clip_minus_left_pad, new PointF(0, line.Y), new SizeF(Size.Width, line.Height)))
                {
                    continue;
                }

                XmlEntriesIterator enumerator = line.GetXmlEnumerator();
                while (enumerator.MoveNext())
                {
                    WordEntry entry = enumerator.Current;

                    if (enumerator.Index == 0 && !string.IsNullOrEmpty(line.ListItemChar))
                    {
                        // The marker is drawn 20 px left of the first entry, with its ascent
                        // aligned to the line's baseline.
                        var offset = line.Y + line.BaseLine - line.FontMeta.Metrics.CellAscent;
                        e.Graphics.DrawString(line.ListItemChar, line.FontMeta.Font, line.FontMeta.Brush, x_offset + enumerator.Location.X - 20, e.ClipRectangle.Y + offset, StringOptions.GenericTypographic);
                    }

                    // Entry text is drawn only for inline and punctuation entries unless all
                    // characters are shown. Backgrounds, underlines and selection also cover
                    // separators, but never trailing spaces on justified or right-aligned lines.
                    var isInline = entry.Kind == WordKind.Inline || entry.Kind == WordKind.Punctuation;
                    var enableTextDrawing = (showAllCharacters || isInline || entry.Kind == WordKind.WordsSeparator) &&
                        (!enumerator.IsTrailingSpace || entry.FontMeta.TextAlignment != LineAlignment.Justify && entry.FontMeta.TextAlignment != LineAlignment.Right);
                    if (entry.Type != WordType.Region && enableTextDrawing && entry.FontMeta.BackgroundBrush != null)
                    {
                        e.Graphics.FillRectangle(entry.FontMeta.BackgroundBrush,
                            x_offset + enumerator.Location.X,
                            e.ClipRectangle.Y + enumerator.Location.Y,
                            enumerator.Width,
                            entry.Size.Height
                            );
                    }

                    if (entry.Type != WordType.Region)
                    {
                        if (isInline || showAllCharacters)
                        {
                            e.Graphics.DrawString(entry.DecodedText, entry.FontMeta.Font, entry.FontMeta.Brush, x_offset + enumerator.Location.X, e.ClipRectangle.Y + enumerator.Location.Y, StringOptions.GenericTypographic);
                        }
                        if (enableTextDrawing && entry.FontMeta.Underline)
                        {
                            // Underline y is the text top plus ascent minus the underline position
                            // plus 1, rounded up to a whole pixel.
                            var y = (float)System.Math.Ceiling(e.ClipRectangle.Y + enumerator.Location.Y + entry.FontMeta.Metrics.CellAscent - entry.FontMeta.Metrics.UnderlinePosition + 1);
                            e.Graphics.DrawLine(entry.FontMeta.Pen, x_offset + enumerator.Location.X, y, x_offset + enumerator.Location.X + enumerator.Width, y);
                        }
                    }

                    // An entry is highlighted when it overlaps [start, end) of the selection. With
                    // no selection the end is -1, so the test always fails. Line and paragraph
                    // ends are highlighted even when their text is not drawn.
                    if (this.Focused && !readOnly && (enumerator.CursorPosition + entry.Length > this.SelectionRange[0]) && (enumerator.CursorPosition < this.SelectionRange[1]))
                    {
                        if (enableTextDrawing)
                        {
                            selected = selectedx;
                            selectedx = 1;

                            e.Graphics.FillRectangle(selectedRegionBrush,
                                x_offset + enumerator.Location.X,
                                e.ClipRectangle.Y + enumerator.Location.Y,
                                enumerator.Width,
                                entry.Size.Height);
                            hasSelections = true;
                        }
                        else
                        {
                            if (entry.Kind == WordKind.LineEnd || entry.Kind == WordKind.ParagraphEnd)
                            {
                                selected = selectedx;
                                selectedx = 1;
                                e.Graphics.FillRectangle(selectedRegionBrush,
                                    x_offset + enumerator.Location.X,
                                    e.ClipRectangle.Y + enumerator.Location.Y,
                                    enumerator.Width,
                                    entry.Size.Height);
                                hasSelections = true;
                            }
                        }
                    }

                    // Field content is shaded while the cursor lies in (start, start + Length] of
                    // the entry.
                    if (this.Focused && enumerator.IsFieldContent && (enumerator.CursorPosition + entry.Length >= this.CursorPosition) && (enumerator.CursorPosition < this.CursorPosition))
                    {
                        e.Graphics.FillRectangle(this.fieldRegionBrush,
                                x_offset + enumerator.Location.X,
                                e.ClipRectangle.Y + enumerator.Location.Y,
                                enumerator.Width,
                                entry.Size.Height);
                    }

                    selectedx = 0;
                }

                // Draw cursor on current line

                if (!this.readOnly && this.CursorPosition >= 0 && !hasSelections)
                {
                    if (this.Focused && line.Index == this.cursor.LineIndex && this.GetFocusedPart() == this)
                    {
                        if (this.SelectionRange[0] != -1 && this.SelectionRange[1] != -1)
                        {
                            selectedx = 1;
                        }

                        var cursorX = (x_offset + this.cursor.X);
                        var cursorY = (e.ClipRectangle.Y + this.cursor.Y);
                        var cursorBottom = (e.ClipRectangle.Y + this.cursor.Y + this.cursor.Height);

                        e.Graphics.DrawLine(this.pen[selected], cursorX, cursorY, cursorX, cursorBottom);
                    }
                }
            }

            // The border is drawn only together with the painted background.
            if (paintCanvasBackground && this.Border)
            {
                e.Graphics.DrawRectangle(blackPen, canvasBounds);
            }

            // The grip is drawn only while focused and editable, with a layout that is not fixed,
            // resizing supported and a platform other than MonoTouch.
            if (!this.FixedLayout && !this.readOnly && this.Focused && GlobalProfile.Platform != PlatformType.MonoTouch && IsResizingSupported)
            {
                var rect = GetResizerRect();
                rect.Inflate(-1f, -1f);
                rect.Offset(e.ClipRectangle.Location);
                e.Graphics.FillRectangle(this.brush[0], rect);
            }
        }

        private RectangleF GetResizerRect()
        {
            // A 4x14 strip 12 px in from the right edge, centered vertically and raised 4 px. For
            // example, a height of 100 puts its top at 50 - 7 - 4 = 39. OnMouseDown tests presses
            // against the same rectangle.
            return new RectangleF(Size.Width - 12, Size.Height / 2 - 7 - 4, 4, 14);
        }
    }
}
