/*
 * Implements IGraphics on one Android Canvas by reusing a single Paint. Before each canvas call,
 * HandlePen sets up a stroke, HandleBrush a fill, or HandleFont the text, so colour, style and
 * dash settings stay on the paint until the next such call. Point lists, Bezier curves and
 * PathStep arrays become Android Paths, which go out through the private DrawPath. Text that has a
 * finite width is wrapped, measured and drawn by TextRect. Save, SaveAndClip, Restore, Translate,
 * Scale and Rotate act directly on the canvas state stack, so saves and restores must be paired.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Color = System.Drawing.Color;
using PointF = System.Drawing.PointF;
using System.Drawing;

namespace TalviMex.Drawing
{
    public class AndroidGraphics : IGraphics, IDisposable
    {
        private readonly Canvas canvas;
        private readonly Paint mPaint;
        private readonly Dictionary<string, Typeface> typefaces = new Dictionary<string, Typeface>();
        /// <summary>
        /// One dash pattern shared by every dashed pen: 3 units drawn, 3 skipped, starting at phase
        /// 0, in the canvas's current units.
        /// </summary>
        private readonly DashPathEffect dash = new DashPathEffect(new float[] { 3, 3 }, 0);
        private readonly bool useFastPath = true;

        public AndroidGraphics(Canvas canvas)
        {
            this.canvas = canvas;
            // Anti-aliasing and left alignment are set only here. The Handle* methods change
            // colour, style, shader, path effect, width and font, but never these two.
            mPaint = new Paint
            {
                AntiAlias = true,
                TextAlign = Paint.Align.Left
            };
        }

        /// <summary>
        /// Content is laid out at the content resolution; the worksheet scale maps it to the screen.
        /// </summary>
        public float Dpi => Graphics.ContentDpi;

        /// <summary>
        /// Android gives the clip as left, top, right, bottom, and this turns it into x, y, width,
        /// height. For example, a clip of 10, 20, 110, 70 becomes a 100 by 50 rectangle at (10,
        /// 20).
        /// </summary>
        public RectangleF ClipBounds => new RectangleF((float)canvas.ClipBounds.Left, (float)canvas.ClipBounds.Top, (float)(canvas.ClipBounds.Right - canvas.ClipBounds.Left), (float)(canvas.ClipBounds.Bottom - canvas.ClipBounds.Top));

        public void Save()
        {
            canvas.Save();
        }

        /// <summary>
        /// Saving first means the matching Restore removes the clip as well, so each SaveAndClip
        /// needs exactly one Restore.
        /// </summary>
        public void SaveAndClip(RectangleF bounds)
        {
            Save();
            // ClipRect intersects with the existing clip, so nested clips can only shrink the
            // drawable area.
            canvas.ClipRect(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
        }

        public void Restore()
        {
            canvas.Restore();
        }

        public void Clear(Color color)
        {
            canvas.DrawColor(ParseColor(color));
        }

        public void DrawString(string text, FontInfo font, ColorBrush brush, float x, float y, float width, StringOptions format)
        {
            HandleBrush(brush);
            HandleFont(font);

            // Canvas text is placed by its baseline, so y moves down by the font height plus a 1.2
            // margin, and x moves right by 1.2. For example, y = 10 with a font height of 12 puts
            // the baseline at 23.2.
            float xOffset = 1.2f;
            float yOffset = font.Height + 1.2f;
            x += xOffset;
            y += yOffset;

            // A width of int.MaxValue or more means no wrapping: the whole string is drawn as a
            // single run.
            if (width >= int.MaxValue)
            {
                canvas.DrawText(text, x, y, mPaint);
            }
            else
            {
                // A new TextRect for each call measures and draws with the paint that HandleFont
                // just set up. The height is unbounded, so only TextRect's 256-line limit can cut
                // the text.
                var s = new TextRect(mPaint);
                s.Prepare(text, width >= int.MaxValue ? int.MaxValue : (int)width, int.MaxValue);
                s.Draw(canvas, x, y);
            }
        }

        public void DrawLine(ColorPen pen, float x1, float y1, float x2, float y2)
        {
            HandlePen(pen);
            canvas.DrawLine(x1, y1, x2, y2, mPaint);
        }

        public void DrawRoundedRectangle(ColorPen pen, float x, float y, float width, float height, float arcSize)
        {
            HandlePen(pen);
            // RectF takes right and bottom edges, hence x + width and y + height. arcSize serves
            // as both the horizontal and the vertical corner radius.
            canvas.DrawRoundRect(new Android.Graphics.RectF(x, y, width + x, height + y), arcSize, arcSize, mPaint);
        }

        public void FillRoundedRectangle(ColorBrush brush, float x, float y, float width, float height, float arcSize)
        {
            HandleBrush(brush);
            canvas.DrawRoundRect(new Android.Graphics.RectF(x, y, width + x, height + y), arcSize, arcSize, mPaint);
        }

        public void DrawPolyline(ColorPen pen, PointF[] points)
        {
            HandlePen(pen);
            // DrawPolygon leaves the path open, so a stroked polyline does not join its last point
            // back to its first.
            DrawPolygon(points);
        }

        public void FillPolyline(ColorBrush brush, PointF[] points)
        {
            HandleBrush(brush);
            // A filled path is closed implicitly.
            DrawPolygon(points);
        }

        public void DrawBezier(ColorPen pen, PointF point1, PointF point2, PointF point3, PointF point4)
        {
            HandlePen(pen);
            // Stroking and filling build the same path, and the paint style set by HandlePen or
            // HandleBrush decides which one happens.
            DrawPath(BezierPath(point1, point2, point3, point4));
        }

        public void FillBezier(ColorBrush brush, PointF point1, PointF point2, PointF point3, PointF point4)
        {
            HandleBrush(brush);
            DrawPath(BezierPath(point1, point2, point3, point4));
        }

        /// <summary>
        /// One cubic curve from point1 to point4 with point2 and point3 as control points.
        /// </summary>
        private static Android.Graphics.Path BezierPath(PointF point1, PointF point2, PointF point3, PointF point4)
        {
            Android.Graphics.Path path = new Android.Graphics.Path();
            path.MoveTo(point1.X, point1.Y);
            path.CubicTo(point2.X, point2.Y, point3.X, point3.Y, point4.X, point4.Y);
            return path;
        }

        public RectangleF DrawPath(ColorPen pen, PathStep[] steps, bool closed)
        {
            HandlePen(pen);
            return HandlePath(steps, closed);
        }

        public RectangleF FillPath(ColorBrush brush, PathStep[] steps)
        {
            HandleBrush(brush);
            return HandlePath(steps, true);
        }

        private RectangleF HandlePath(PathStep[] steps, bool close)
        {
            // Each step is matched by its runtime type, and a step of any other type adds nothing
            // to the path. The rectangle returned is taken from the same path that was just drawn.
            Android.Graphics.Path path = new Android.Graphics.Path();
            foreach (var s in steps)
            {
                if (s is PathMoveTo)
                {
                    var m = s as PathMoveTo;
                    path.MoveTo(m.X, m.Y);
                    path.LineTo(m.X, m.Y);
                }
                else if (s is PathArcTo)
                {
                    var m = s as PathArcTo;
                    // The rectangle bounds the oval the arc lies on. Angles are in degrees with 0
                    // at three o'clock and positive sweep clockwise, and a straight segment joins
                    // the current point to the start of the arc.
                    path.ArcTo(new Android.Graphics.RectF(m.X, m.Y, m.X + m.Width, m.Y + m.Height), m.StartAngle, m.SweepAngle);
                }
                else if (s is PathLineTo)
                {
                    var m = s as PathLineTo;
                    path.LineTo(m.X, m.Y);
                }
                else if (s is PathCubicTo)
                {
                    var m = s as PathCubicTo;
                    path.CubicTo(m.Point1.X, m.Point1.Y, m.Point2.X, m.Point2.Y, m.Point3.X, m.Point3.Y);
                }
                else if (s is PathQuadCurveTo)
                {
                    var m = s as PathQuadCurveTo;
                    path.QuadTo(m.Point1.X, m.Point1.Y, m.Point2.X, m.Point2.Y);
                }
            }
            if (close)
            {
                // Closing joins the current point back to the start of its contour. FillPath
                // always closes, while DrawPath closes only when asked.
                path.Close();
            }
            DrawPath(path);
            var bnd = new Android.Graphics.RectF();
            // The bounds cover the path's control points in caller coordinates, without any stroke
            // width, so curves can come out larger than their drawn extent.
            path.ComputeBounds(bnd, true);
            return new RectangleF(bnd.Left, bnd.Top, bnd.Width(), bnd.Height());
        }

        private void DrawPolygon(PointF[] points)
        {
            Android.Graphics.Path path = new Android.Graphics.Path();
            // points[0] is read unconditionally, so an empty array throws
            // IndexOutOfRangeException, and a single point produces a path with no segments.
            path.MoveTo(points[0].X, points[0].Y);
            for (int i = 1; i < points.Length; i++)
            {
                path.LineTo(points[i].X, points[i].Y);
            }
            DrawPath(path);
        }

        private void DrawPath(Android.Graphics.Path path)
        {
            if (useFastPath)
            {
                // The path is drawn under the canvas's current transform, so the stroke width is
                // scaled along with the geometry.
                canvas.DrawPath(path, mPaint);
                return;
            }

            // Save the canvas context
            canvas.Save();

            // Get a copy of the current matrix
            Android.Graphics.Matrix matrix = canvas.Matrix;
            Android.Graphics.Matrix inverse = new Android.Graphics.Matrix();
            matrix.Invert(inverse);

            // Concat inverse and redraw (to keep device context)
            canvas.Concat(inverse);

            // Transform path
            path.Transform(matrix);

            // Detect current scale making a line and measuring transformed length
            float[] lineSrc = new float[] { 0, 0, 1, 0 };
            matrix.MapPoints(lineSrc);

            // Compute line lengh (using pitagoras)
            float scaleFactor = (float)System.Math.Sqrt(System.Math.Pow(lineSrc[0] - lineSrc[2], 2) + System.Math.Pow(lineSrc[1] - lineSrc[3], 2));

            // Change paint with transformed params
            Android.Graphics.Paint paint = new Android.Graphics.Paint();
            paint.Set(this.mPaint);
            paint.StrokeMiter = mPaint.StrokeMiter * scaleFactor;
            paint.StrokeWidth = mPaint.StrokeWidth * scaleFactor;

            // Draw path with new paint
            canvas.DrawPath(path, paint);

            // Restore original context
            canvas.Restore();
        }

        private void HandleBrush(ColorBrush brush)
        {
            // A gradient brush gets a linear shader running from Color at StartPoint to Color2 at
            // EndPoint, with the end colours repeated beyond each end. Any other brush clears the
            // shader so that its plain colour shows.
            var lgb = brush as LinearGradientColorBrush;
            if (lgb != null)
            {
                Android.Graphics.LinearGradient shader = new Android.Graphics.LinearGradient(
                    lgb.StartPoint.X, lgb.StartPoint.Y,
                    lgb.EndPoint.X, lgb.EndPoint.Y,
                    ParseColor(lgb.Color),
                    ParseColor(lgb.Color2),
                    Android.Graphics.Shader.TileMode.Clamp);
                mPaint.SetShader(shader);
            }
            else
            {
                mPaint.SetShader(null);
                mPaint.Color = ParseColor(brush.Color);
            }
            // Fill style is forced and the dash effect cleared, so settings left by an earlier
            // dashed pen do not affect this fill.
            mPaint.SetStyle(Android.Graphics.Paint.Style.Fill);
            mPaint.SetPathEffect(null);
        }

        public void FillRectangle(ColorBrush brush, float x, float y, float width, float height)
        {
            HandleBrush(brush);
            canvas.DrawRect(new Android.Graphics.RectF(x, y, width + x, height + y), mPaint);
        }

        public void DrawRectangle(ColorPen pen, float x, float y, float width, float height)
        {
            HandlePen(pen);
            canvas.DrawRect(new Android.Graphics.RectF(x, y, width + x, height + y), mPaint);
        }

        public void FillEllipse(ColorBrush brush, float x, float y, float width, float height)
        {
            HandleBrush(brush);
            canvas.DrawOval(new Android.Graphics.RectF(x, y, width + x, height + y), mPaint);
        }

        public void DrawEllipse(ColorPen pen, float x, float y, float width, float height)
        {
            HandlePen(pen);
            canvas.DrawOval(new Android.Graphics.RectF(x, y, width + x, height + y), mPaint);
        }

        public void DrawImage(IBitmap bmp, RectangleF destRect, RectangleF srcRect)
        {
            // Both rectangles are truncated to whole pixels, so 10.7 becomes 10, and the source
            // region is stretched to the destination. The paint is used as the previous Handle*
            // call left it.
            canvas.DrawBitmap(
                bmp.Unwrap<Android.Graphics.Bitmap>(), 
                new Rect((int)srcRect.Left, (int)srcRect.Top, (int)srcRect.Right, 
                (int)srcRect.Bottom), 
                new Rect((int)destRect.Left, (int)destRect.Top, (int)destRect.Right, (int)destRect.Bottom), 
                mPaint);
        }

        private void HandleFont(FontInfo font)
        {
            // The text size is 1.2 times the font size, so a size of 10 draws at 12.
            mPaint.TextSize = font.Size * 1.2f;

            var name = string.Format("{0}_{1}", font.Name, (int)font.Style);
            Typeface typeface;
            if (!typefaces.TryGetValue(name, out typeface))
            {
                typeface = font.FontFamily.Unwrap<Typeface>();
                // Regular uses the family typeface unchanged. Otherwise both Bold and Italic give
                // BoldItalic, and then Italic or Bold on its own is tried in turn. A style with
                // neither flag gives Normal.
                if (font.Style != FontfaceStyle.Regular)
                {
                    TypefaceStyle style = TypefaceStyle.Normal;
                    if ((font.Style & (FontfaceStyle.Bold | FontfaceStyle.Italic)) == (FontfaceStyle.Bold | FontfaceStyle.Italic))
                        style = TypefaceStyle.BoldItalic;
                    else if ((font.Style & FontfaceStyle.Italic) == FontfaceStyle.Italic)
                        style = TypefaceStyle.Italic;
                    else if ((font.Style & FontfaceStyle.Bold) == FontfaceStyle.Bold)
                        style = TypefaceStyle.Bold;
                    typeface = Typeface.Create(typeface, style);
                }
            }
            mPaint.SetTypeface(typeface);
        }

        public static Android.Graphics.Color ParseColor(Color color)
        {
            // Android's constructor takes red, green, blue, alpha, and each channel is copied
            // across unchanged.
            return new Android.Graphics.Color(color.R, color.G, color.B, color.A);
        }

        public SizeF MeasureString(string text, FontInfo font, float width, StringOptions format)
        {
            HandleFont(font);
            Android.Graphics.Rect bounds = new Android.Graphics.Rect();
            mPaint.GetTextBounds(text, 0, text.Length, bounds);
            // GetTextBounds returns the ink box of the unwrapped string. When that is narrower
            // than the limit, the result is that width plus 2 by the font height plus 4. For
            // example, 80 px of text with a font height of 12 gives 82 by 16, and empty text gives
            // a width of 2.
            if (bounds.Width() < width)
            {
                return new SizeF(bounds.Width() + 2, font.Height + 4);
            }
            else
            {
                // Otherwise the text is wrapped with unbounded height. The result is the full
                // limit plus 2.4 wide and the wrapped height plus 4.8 tall, margins equal to twice
                // DrawString's 1.2 offset.
                var s = new TextRect(mPaint);
                int th = s.Prepare(text, width >= int.MaxValue ? int.MaxValue : (int)width, int.MaxValue);
                return new SizeF(width + 2.4f, th + 4.8f);
            }
        }

        public void Translate(float x, float y)
        {
            // Translate, Scale and Rotate compose with the current canvas matrix and affect every
            // later drawing call until a Restore.
            canvas.Translate(x, y);
        }

        public void Scale(float scaleX, float scaleY)
        {
            canvas.Scale(scaleX, scaleY);
        }

        /// <summary>
        /// Clockwise, in degrees, about the current origin.
        /// </summary>
        public void Rotate(float degrees)
        {
            canvas.Rotate(degrees);
        }

        public T Unwrap<T>() where T : class => canvas as T;

        private void HandlePen(ColorPen pen)
        {
            // The shader is cleared so that a gradient left by an earlier brush does not replace
            // the pen's solid colour.
            mPaint.SetShader(null);
            mPaint.Color = ParseColor(pen.Color);
            mPaint.SetStyle(Android.Graphics.Paint.Style.Stroke);
            if (pen.DashStyle == StrokeStyle.Dash)
            {
                mPaint.SetPathEffect(dash);
            }
            else
            {
                mPaint.SetPathEffect(null);
            }

            // A stroke width of 0 is Android's hairline: one device pixel wide, whatever the
            // canvas scale.
            if (pen.HairlineMode)
            {
                mPaint.StrokeWidth = 0;
            }
            else
            {
                mPaint.StrokeWidth = pen.Width;
            }
        }

        void IDisposable.Dispose()
        {
            // The canvas given to the constructor is disposed as well, so callers must not use it
            // after this.
            this.mPaint.Dispose();
            this.canvas.Dispose();
        }
    }
}
