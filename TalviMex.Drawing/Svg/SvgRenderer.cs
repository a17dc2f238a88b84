/*
 * Draws the shapes produced by SvgXmlParser onto an IGraphics surface. The constructor parses the
 * markup once and fixes a scale for each axis by comparing the target bounds with the parser's
 * viewport size. Render then walks the parsed shapes in the parser's order, and RenderShape hands
 * each one to a helper chosen by its type string. The helpers offset coordinates by the target
 * origin and, except for paths, multiply them by the scale. Each helper fills before it strokes,
 * and builds a brush or pen only when that color is set with nonzero alpha. The static Render
 * overloads construct and render in one call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TalviMex.Drawing.Svg
{
    /// <summary>
    /// SVG renderer that renders SVG shapes to an IGraphics context
    /// </summary>
    public class SvgRenderer
    {
        /// <summary>
        /// Receives every draw call; this class holds it but never disposes it.
        /// </summary>
        private readonly IGraphics graphics;
        /// <summary>
        /// Parsed once in the constructor; its shape list and viewport size drive all rendering.
        /// </summary>
        private readonly SvgXmlParser parser;
        /// <summary>
        /// Empty bounds mean no offset and a scale of 1 on both axes.
        /// </summary>
        private readonly RectangleF targetBounds;
        /// <summary>
        /// Target width divided by viewport width, or 1; applied to x coordinates, widths and x
        /// radii.
        /// </summary>
        private readonly float scaleX;
        /// <summary>
        /// Target height divided by viewport height, or 1; applied to y coordinates, heights and y
        /// radii.
        /// </summary>
        private readonly float scaleY;

        /// <summary>
        /// Initializes a new SVG renderer
        /// </summary>
        public SvgRenderer(IGraphics graphics, string svgXml)
            : this(graphics, svgXml, RectangleF.Empty)
        {
        }

        /// <summary>
        /// Initializes a new SVG renderer with target bounds
        /// </summary>
        public SvgRenderer(IGraphics graphics, string svgXml, RectangleF targetBounds)
        {
            this.graphics = graphics ?? throw new ArgumentNullException(nameof(graphics));
            // Parsing happens here, so malformed XML throws from the constructor and no renderer
            // is created.
            this.parser = new SvgXmlParser(svgXml ?? throw new ArgumentNullException(nameof(svgXml)));
            this.targetBounds = targetBounds;

            // Calculate scaling factors to fit target bounds
            if (targetBounds != RectangleF.Empty)
            {
                // Example: bounds of 200 by 50 over a 100 by 100 viewport give scaleX 2 and scaleY
                // 0.5. A viewport size of zero or less falls back to 1 instead of being divided
                // by. RectangleF.Empty is all zeros, so bounds at the origin with no size take the
                // unscaled branch.
                scaleX = parser.ViewportWidth > 0 ? targetBounds.Width / parser.ViewportWidth : 1;
                scaleY = parser.ViewportHeight > 0 ? targetBounds.Height / parser.ViewportHeight : 1;
            }
            else
            {
                scaleX = 1;
                scaleY = 1;
            }
        }

        /// <summary>
        /// Gets the parsed shapes
        /// </summary>
        public IList<SvgShape> Shapes => parser.Shapes;

        /// <summary>
        /// Renders the SVG to the graphics context
        /// </summary>
        public void Render()
        {
            // The parser returns shapes sorted by document position, so later shapes paint over
            // earlier ones.
            foreach (var shape in parser.Shapes)
            {
                RenderShape(shape);
            }
        }

        /// <summary>
        /// Renders a single SVG shape
        /// </summary>
        public void RenderShape(SvgShape shape)
        {
            if (shape == null)
                throw new ArgumentNullException(nameof(shape));

            // The type strings match those the parser assigns; any other value is skipped, with no
            // drawing and no exception.
            switch (shape.ShapeType)
            {
                case "path":
                    RenderPath(shape);
                    break;
                case "rect":
                    RenderRect(shape);
                    break;
                case "circle":
                    RenderCircle(shape);
                    break;
                case "ellipse":
                    RenderEllipse(shape);
                    break;
                case "line":
                    RenderLine(shape);
                    break;
                case "polyline":
                    RenderPolyline(shape, false);
                    break;
                case "polygon":
                    RenderPolyline(shape, true);
                    break;
            }
        }

        /// <summary>
        /// Renders an SVG path element
        /// </summary>
        private void RenderPath(SvgShape shape)
        {
            // Path data is handed to the surface as raw text, moved to the target's origin but not
            // scaled by scaleX or scaleY, unlike every other shape type.
            if (string.IsNullOrEmpty(shape.PathData))
                return;

            // Save is paired with the Restore at the end, so the offset applies only to this path
            // and does not build up across several paths.
            graphics.Save();
            graphics.Translate(targetBounds.X, targetBounds.Y);
            // Fill
            if (shape.FillColor.HasValue && shape.FillColor.Value.A > 0)
            {
                var brush = CreateColorBrush(shape.FillColor.Value, shape.FillOpacity);
                graphics.FillSvgPath(brush, shape.PathData);
            }

            // Stroke
            if (shape.StrokeColor.HasValue && shape.StrokeColor.Value.A > 0)
            {
                var pen = CreateColorPen(shape.StrokeColor.Value, shape.StrokeWidth, shape.StrokeOpacity, shape.StrokeDashStyle);
                graphics.DrawSvgPath(pen, shape.PathData);
            }
            graphics.Restore();
        }

        /// <summary>
        /// Renders an SVG rect element
        /// </summary>
        private void RenderRect(SvgShape shape)
        {
            // Example: shape X of 10 with target X of 5 and scaleX of 2 gives x = 5 + 20 = 25.
            // Width and height are sizes, so they are scaled but not offset.
            var x = targetBounds.X + shape.X * scaleX;
            var y = targetBounds.Y + shape.Y * scaleY;
            var width = shape.Width * scaleX;
            var height = shape.Height * scaleY;
            // One corner radius serves both axes, so it takes the smaller scale: rx 4 with scales
            // 2 and 0.5 gives 2.
            var cornerRadius = shape.CornerRadius * System.Math.Min(scaleX, scaleY);

            // Fill
            if (shape.FillColor.HasValue && shape.FillColor.Value.A > 0)
            {
                var brush = CreateColorBrush(shape.FillColor.Value, shape.FillOpacity);
                
                // A radius of zero or less selects the square-cornered calls.
                if (cornerRadius > 0)
                {
                    graphics.FillRoundedRectangle(brush, x, y, width, height, cornerRadius);
                }
                else
                {
                    graphics.FillRectangle(brush, x, y, width, height);
                }
            }

            // Stroke
            if (shape.StrokeColor.HasValue && shape.StrokeColor.Value.A > 0)
            {
                var pen = CreateColorPen(shape.StrokeColor.Value, shape.StrokeWidth, shape.StrokeOpacity, shape.StrokeDashStyle);
                
                if (cornerRadius > 0)
                {
                    graphics.DrawRoundedRectangle(pen, x, y, width, height, cornerRadius);
                }
                else
                {
                    graphics.DrawRectangle(pen, x, y, width, height);
                }
            }
        }

        /// <summary>
        /// Renders an SVG circle element
        /// </summary>
        private void RenderCircle(SvgShape shape)
        {
            var cx = targetBounds.X + shape.X * scaleX;
            var cy = targetBounds.Y + shape.Y * scaleY;
            // One radius is used for both axes and scaled by the smaller factor, so the circle
            // stays round under uneven scaling, while its center still scales per axis.
            var radius = shape.Radius * System.Math.Min(scaleX, scaleY);
            
            // Converts center and radius into the bounding box the ellipse calls expect: center
            // (20,20) with radius 10 gives box (10,10,20,20).
            var x = cx - radius;
            var y = cy - radius;
            var width = radius * 2;
            var height = radius * 2;

            RenderEllipseInternal(x, y, width, height, shape);
        }

        /// <summary>
        /// Renders an SVG ellipse element
        /// </summary>
        private void RenderEllipse(SvgShape shape)
        {
            var cx = targetBounds.X + shape.X * scaleX;
            var cy = targetBounds.Y + shape.Y * scaleY;
            // Unlike a circle, each radius takes its own axis scale, so the ellipse stretches with
            // the target.
            var rx = shape.RadiusX * scaleX;
            var ry = shape.RadiusY * scaleY;
            
            var x = cx - rx;
            var y = cy - ry;
            var width = rx * 2;
            var height = ry * 2;

            RenderEllipseInternal(x, y, width, height, shape);
        }

        /// <summary>
        /// Renders an ellipse (internal helper for circle and ellipse)
        /// </summary>
        private void RenderEllipseInternal(float x, float y, float width, float height, SvgShape shape)
        {
            // Fill
            if (shape.FillColor.HasValue && shape.FillColor.Value.A > 0)
            {
                var brush = CreateColorBrush(shape.FillColor.Value, shape.FillOpacity);
                graphics.FillEllipse(brush, x, y, width, height);
            }

            // Stroke
            if (shape.StrokeColor.HasValue && shape.StrokeColor.Value.A > 0)
            {
                var pen = CreateColorPen(shape.StrokeColor.Value, shape.StrokeWidth, shape.StrokeOpacity, shape.StrokeDashStyle);
                graphics.DrawEllipse(pen, x, y, width, height);
            }
        }

        /// <summary>
        /// Renders an SVG line element
        /// </summary>
        private void RenderLine(SvgShape shape)
        {
            var x1 = targetBounds.X + shape.X * scaleX;
            var y1 = targetBounds.Y + shape.Y * scaleY;
            var x2 = targetBounds.X + shape.Width * scaleX; // X2 is stored in Width
            var y2 = targetBounds.Y + shape.Height * scaleY; // Y2 is stored in Height

            // A line has no interior, so only the stroke is drawn and FillColor is ignored.
            if (shape.StrokeColor.HasValue && shape.StrokeColor.Value.A > 0)
            {
                var pen = CreateColorPen(shape.StrokeColor.Value, shape.StrokeWidth, shape.StrokeOpacity, shape.StrokeDashStyle);
                graphics.DrawLine(pen, x1, y1, x2, y2);
            }
        }

        /// <summary>
        /// Renders an SVG polyline or polygon element
        /// </summary>
        private void RenderPolyline(SvgShape shape, bool closed)
        {
            if (shape.Points == null || shape.Points.Length == 0)
                return;

            // The scaled points go into a new array, which leaves the shape's own Points unchanged
            // for later renders with other bounds.
            var points = new PointF[shape.Points.Length];
            for (int i = 0; i < shape.Points.Length; i++)
            {
                points[i] = new PointF(
                    targetBounds.X + shape.Points[i].X * scaleX,
                    targetBounds.Y + shape.Points[i].Y * scaleY);
            }

            // Fill (only for polygon)
            if (closed && shape.FillColor.HasValue && shape.FillColor.Value.A > 0)
            {
                var brush = CreateColorBrush(shape.FillColor.Value, shape.FillOpacity);
                graphics.FillPolyline(brush, points);
            }

            // Stroke
            if (shape.StrokeColor.HasValue && shape.StrokeColor.Value.A > 0)
            {
                var pen = CreateColorPen(shape.StrokeColor.Value, shape.StrokeWidth, shape.StrokeOpacity, shape.StrokeDashStyle);
                graphics.DrawPolyline(pen, points);
            }
        }

        /// <summary>
        /// Creates a ColorBrush with the specified color and opacity
        /// </summary>
        private ColorBrush CreateColorBrush(System.Drawing.Color color, float opacity)
        {
            // Opacity below 1 scales the existing alpha rather than replacing it. Alpha 200 with
            // opacity 0.5 gives 100, and alpha 255 with 0.5 gives 127 after truncation. Opacity 1
            // leaves the color as it is.
            if (opacity < 1.0f)
            {
                color = System.Drawing.Color.FromArgb(
                    (int)(color.A * opacity),
                    color.R,
                    color.G,
                    color.B);
            }
            return new ColorBrush(color);
        }

        /// <summary>
        /// Creates a ColorPen with the specified parameters
        /// </summary>
        private ColorPen CreateColorPen(System.Drawing.Color color, float width, float opacity, StrokeStyle dashStyle)
        {
            if (opacity < 1.0f)
            {
                color = System.Drawing.Color.FromArgb(
                    (int)(color.A * opacity),
                    color.R,
                    color.G,
                    color.B);
            }
            // Stroke width scales by the smaller factor, like corner and circle radii: width 2
            // with scales 2 and 0.5 gives a pen 1 unit wide. The dash style is passed through as
            // parsed.
            var pen = new ColorPen(color, width * System.Math.Min(scaleX, scaleY));
            pen.DashStyle = dashStyle;
            return pen;
        }

        /// <summary>
        /// Renders an SVG string directly to the graphics context
        /// </summary>
        public static void Render(IGraphics graphics, string svgXml)
        {
            // Builds a throwaway renderer with no target bounds, so shapes draw at their SVG
            // coordinates with scale 1.
            var renderer = new SvgRenderer(graphics, svgXml);
            renderer.Render();
        }

        /// <summary>
        /// Renders an SVG string to fit the specified bounds
        /// </summary>
        public static void Render(IGraphics graphics, string svgXml, RectangleF targetBounds)
        {
            // Each call parses the markup again; keeping one renderer instance reuses a single
            // parse for repeated draws into the same bounds.
            var renderer = new SvgRenderer(graphics, svgXml, targetBounds);
            renderer.Render();
        }
    }
}
