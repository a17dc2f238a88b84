/*
 * Builds the layout that cursor handling, hit testing and painting read. PrePainter makes a 1x1
 * scratch graphics when none is given and runs PrePainterInt under lockObj. PrePainterInt replaces
 * this.data with a new LinesManager filled by PrePainterIterator from the XML and the stylesheet,
 * then puts the cursor back on its position. The resulting size is assigned outside the lock.
 * GetStyles provides the default stylesheet, and GetWidthLimit the width that layout may use.
 */
using TalviMex.Drawing;
using System;
using System.Drawing;
using System.Text;
using Graphics = TalviMex.Drawing.Graphics;

namespace TalviMex.Controls
{
    partial class TextRegion
    {
        public override void PrePainter()
        {
            var helper_g = Graphics.Specifics.GraphicsFromBitmap(Graphics.Specifics.CreateBitmap(1, 1));
            PrePainter(helper_g);
        }

        public override void PrePainter(IGraphics g)
        {
            Size size;
            lock (this.lockObj)
            {
                size = PrePainterInt(g);
            }
            this.Size = size;
            base.PrePainter();
        }

        private FontInfo GetFont()
        {
            return new FontInfo(this.initFontName, this.initFontHeight, this.initFontStyle);
        }

        /// <summary>
        /// The default stylesheet is built once, when initialStyles is empty, from the initial font
        /// and the first two brushes; later calls reuse the cached text. For example, an initial 12
        /// px font gives "font-size: 12px;" under "*". Stored styles are combined with it by
        /// StylesManager.
        /// </summary>
        private StylesManager GetStyles()
        {
            if (string.IsNullOrEmpty(initialStyles))
            {
                var font = GetFont();
                var builder = new StringBuilder();
                builder.AppendLine("* {");
                builder.AppendLine(string.Format("{0}: {1};", "font-family", font.Name));
                // Invariant culture keeps fractional sizes such as 10.5 written with a dot.
                builder.AppendLine(string.Format("{0}: {1}px;", "font-size", font.Size.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                if (!brush[0].Color.IsEmpty)
                    builder.AppendLine(string.Format("{0}: {1};", "color", Graphics.ColorToWebColor(brush[0].Color)));
                if (!brush[1].Color.IsEmpty)
                    builder.AppendLine(string.Format("{0}: {1};", "background-color", Graphics.ColorToWebColor(brush[1].Color)));
                if (((int)font.Style & (int)FontfaceStyle.Bold) == (int)FontfaceStyle.Bold)
                    builder.AppendLine(string.Format("{0}: {1};", "font-weight", "bold"));
                if (((int)font.Style & (int)FontfaceStyle.Italic) == (int)FontfaceStyle.Italic)
                    builder.AppendLine(string.Format("{0}: {1};", "font-style", "italic"));
                if (((int)font.Style & (int)FontfaceStyle.Underline) == (int)FontfaceStyle.Underline)
                    builder.AppendLine(string.Format("{0}: {1};", "text-decoration", "underline"));
                builder.AppendLine("}");
                builder.AppendLine(string.Format("{0} {{", "p"));
                builder.AppendLine(string.Format("{0}: {1}px;", "margin-top", 15));
                builder.AppendLine(string.Format("{0}: {1}px;", "margin-bottom", 15));
                builder.AppendLine("}");
                builder.AppendLine(string.Format("{0} {{", "li"));
                builder.AppendLine(string.Format("{0}: 0px;", "margin-top"));
                builder.AppendLine(string.Format("{0}: 0px;", "margin-bottom"));
                builder.AppendLine("}");
                builder.AppendLine(string.Format("{0} {{", "ol"));
                builder.AppendLine(string.Format("{0}: {1};", "list-style-type", "decimal"));
                builder.AppendLine(string.Format("{0}: {1}px;", "padding-left", 30));
                builder.AppendLine(string.Format("{0}: 1.15em;", "line-height"));
                builder.AppendLine(string.Format("{0}: {1}px;", "margin-top", 15));
                builder.AppendLine(string.Format("{0}: {1}px;", "margin-bottom", 15));
                builder.AppendLine("}");
                builder.AppendLine(string.Format("{0} {{", "ul"));
                builder.AppendLine(string.Format("{0}: {1};", "list-style-type", "disc"));
                builder.AppendLine(string.Format("{0}: {1}px;", "padding-left", 30));
                builder.AppendLine(string.Format("{0}: 1.15em;", "line-height"));
                builder.AppendLine(string.Format("{0}: {1}px;", "margin-top", 15));
                builder.AppendLine(string.Format("{0}: {1}px;", "margin-bottom", 15));
                builder.AppendLine("}");
                initialStyles = builder.ToString();
            }
            return new StylesManager(styles, initialStyles);
        }

        private Size PrePainterInt(IGraphics g)
        {
            this.selectedRegionBrush = new ColorBrush(Color.FromArgb(100, this.SelectedBackColor.R, this.SelectedBackColor.G, this.SelectedBackColor.B));
            this.fieldRegionBrush = new ColorBrush(Color.FromArgb(100, 180, 180, 180));
            var font = GetFont();
            var letterSize = g.MeasureString("I", font, int.MaxValue, StringOptions.GenericTypographic);
            // The new manager gets the rounded height of "I" in the initial font.
            this.data = new LinesManager(this, (float)System.Math.Round(letterSize.Height));
            // Cleared so the layout pass starts as if the text contained no fields.
            this.ContainsFields = false;
            var iterator = new PrePainterIterator(this, g, this.data, this.Xml);
            iterator.Proceed(this.SessionProfile, GetStyles());
            this.data.Finish();
            // SetCursor ends in CursorInfo.Set, which overwrites previousX, so it is saved and
            // restored to keep the column remembered for UP and DOWN across a relayout.
            var previousX = this.previousX;
            SetCursor(this.CursorPosition);
            this.previousX = previousX;
            this.middleLine = this.data.FullHeight / 2f;
            // Width comes from the iterator and height from the line manager, both rounded to
            // whole pixels.
            return new Size((int)System.Math.Round(iterator.Width), (int)System.Math.Round(this.data.FullHeight));
        }

        internal bool PrepaintOnPaint
        {
            set { this.ContainsFields = value; }
        }

        /// <summary>
        /// A custom width wins when resizing is supported and one is set. Otherwise the code climbs
        /// the containers until one sits on a worksheet, adding their locations, and returns the
        /// canvas width minus the absolute x. For example, a region at X = 50 inside a container at
        /// X = 100 on an 800-wide canvas gets 650. With no worksheet found, the current width is
        /// returned.
        /// </summary>
        internal int GetWidthLimit()
        {
            if (IsResizingSupported && CustomWidth != 0)
                return CustomWidth;

            Point location = this.Location;
            RegionBase region = this;
            Worksheet worksheet = this.Parent;
            while (worksheet == null && region.Container != null)
            {
                worksheet = region.Container.Parent;
                region = region.Container;
                location.Offset(region.Location);
            }
            if (worksheet != null)
                return worksheet.PageModel.CanvasSize.Width - location.X;
            return Size.Width;
        }
    }
}
