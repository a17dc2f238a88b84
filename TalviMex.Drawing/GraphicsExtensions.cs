/*
 * Adds convenience overloads to IGraphics that unpack points and rectangles, fill in default sizes
 * and options, and turn SVG path text into path steps. Each overload forwards to one IGraphics
 * call, so bounds, wrapping and closing behavior come from the implementation.
 */
namespace TalviMex.Drawing
{
    using System.Drawing;
    using Svg;

    public static class GraphicsExtensions
    {
        public static void DrawLine(this IGraphics g, ColorPen pen, PointF pnt1, PointF pnt2)
        {
            g.DrawLine(pen, pnt1.X, pnt1.Y, pnt2.X, pnt2.Y);
        }

        public static void DrawImage(this IGraphics g, IBitmap bmp, float x, float y)
        {
            // Draws the whole bitmap at its natural pixel size, with its top-left corner at (x,
            // y).
            int width = bmp.Width;
            int height = bmp.Height;
            g.DrawImage(bmp, new RectangleF(x, y, width, height), new RectangleF(0, 0, width, height));
        }

        public static void DrawImage(this IGraphics g, IBitmap bmp, PointF pnt)
        {
            DrawImage(g, bmp, pnt.X, pnt.Y);
        }

        public static void DrawImage(this IGraphics g, IBitmap bmp, RectangleF destRect)
        {
            // Scales the whole bitmap to fill destRect.
            g.DrawImage(bmp, destRect, new RectangleF(0, 0, bmp.Width, bmp.Height));
        }

        public static void DrawRectangle(this IGraphics g, ColorPen pen, RectangleF rect)
        {
            g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }

        public static void FillRectangle(this IGraphics g, ColorBrush brush, RectangleF rect)
        {
            g.FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
        }
        public static void DrawEllipse(this IGraphics g, ColorPen pen, RectangleF rect)
        {
            g.DrawEllipse(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }

        public static void FillEllipse(this IGraphics g, ColorBrush brush, RectangleF rect)
        {
            g.FillEllipse(brush, rect.X, rect.Y, rect.Width, rect.Height);
        }

        public static void DrawRoundedRectangle(this IGraphics g, ColorPen pen, RectangleF rect, float arcSize)
        {
            g.DrawRoundedRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height, arcSize);
        }

        public static void FillRoundedRectangle(this IGraphics g, ColorBrush brush, RectangleF rect, float arcSize)
        {
            g.FillRoundedRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height, arcSize);
        }

        public static void DrawString(this IGraphics g, string text, FontInfo font, ColorBrush brush, float x, float y)
        {
            // A width of float.MaxValue means no wrapping limit, and StringOptions.GenericDefault
            // is used.
            g.DrawString(text, font, brush, x, y, float.MaxValue, StringOptions.GenericDefault);
        }

        public static void DrawString(this IGraphics g, string text, FontInfo font, ColorBrush brush, float x, float y, StringOptions format)
        {
            g.DrawString(text, font, brush, x, y, float.MaxValue, format);
        }

        public static SizeF MeasureString(this IGraphics g, string text, FontInfo font)
        {
            // Measures with no width limit.
            return g.MeasureString(text, font, float.MaxValue, StringOptions.GenericDefault);
        }

        public static void Scale(this IGraphics g, float factor)
        {
            // Applies the same factor to both axes.
            g.Scale(factor, factor);
        }

        #region Svg
        private static Drawing.Svg.GraphicsFormatter GetSvgPathFormatter(string path)
        {
            // SvgPathParser feeds the path text into a new formatter, which collects the resulting
            // steps and whether the path is closed.
            Drawing.Svg.GraphicsFormatter formatter = new Drawing.Svg.GraphicsFormatter();
            SvgPathParser.Parse(path, formatter);
            return formatter;
        }

        [System.Obsolete]
        public static RectangleF DrawPath(this IGraphics g, ColorPen pen, float startX, float startY, PathStep[] steps, bool closed)
        {
            // Prepends a move to the start point, so the steps begin there instead of at the
            // origin.
            var list = new System.Collections.Generic.List<PathStep>(steps);
            list.Insert(0, new PathMoveTo(startX, startY));
            return g.DrawPath(pen, list.ToArray(), closed);
        }

        [System.Obsolete]
        public static RectangleF FillPath(this IGraphics g, ColorBrush brush, float startX, float startY, PathStep[] steps)
        {
            var list = new System.Collections.Generic.List<PathStep>(steps);
            list.Insert(0, new PathMoveTo(startX, startY));
            return g.FillPath(brush, list.ToArray());
        }

        public static RectangleF DrawSvgPath(this IGraphics g, ColorPen pen, string path)
        {
            var formatter = GetSvgPathFormatter(path);
            return g.DrawPath(pen, formatter.Steps.ToArray(), formatter.IsClosed);
        }

        public static RectangleF FillSvgPath(this IGraphics g, ColorBrush brush, string path)
        {
            // IsClosed is not consulted, because FillPath always closes its figures.
            var formatter = GetSvgPathFormatter(path);
            return g.FillPath(brush, formatter.Steps.ToArray());
        }
        #endregion
    }
}
