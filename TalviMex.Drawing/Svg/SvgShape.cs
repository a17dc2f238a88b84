using System.Drawing;

namespace TalviMex.Drawing.Svg
{
    /// <summary>
    /// Represents a parsed SVG shape
    /// </summary>
    public class SvgShape
    {
        /// <summary>
        /// Gets or sets the shape type (path, rect, circle, ellipse, line, polyline, polygon)
        /// </summary>
        public string ShapeType { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the path data (for path elements)
        /// </summary>
        public string? PathData { get; set; }

        /// <summary>
        /// Gets or sets the fill color, null means no fill
        /// </summary>
        public Color? FillColor { get; set; }

        /// <summary>
        /// Gets or sets the stroke color, null means no stroke
        /// </summary>
        public Color? StrokeColor { get; set; }

        /// <summary>
        /// Gets or sets the stroke width
        /// </summary>
        public float StrokeWidth { get; set; }

        /// <summary>
        /// Gets or sets the stroke dash style
        /// </summary>
        public StrokeStyle StrokeDashStyle { get; set; }

        /// <summary>
        /// Gets or sets the fill opacity (0.0 - 1.0)
        /// </summary>
        public float FillOpacity { get; set; }

        /// <summary>
        /// Gets or sets the stroke opacity (0.0 - 1.0)
        /// </summary>
        public float StrokeOpacity { get; set; }

        /// <summary>
        /// Gets or sets the X coordinate (for rect, circle, ellipse, line)
        /// </summary>
        public float X { get; set; }

        /// <summary>
        /// Gets or sets the Y coordinate (for rect, circle, ellipse, line)
        /// </summary>
        public float Y { get; set; }

        /// <summary>
        /// Gets or sets the width (for rect)
        /// </summary>
        public float Width { get; set; }

        /// <summary>
        /// Gets or sets the height (for rect)
        /// </summary>
        public float Height { get; set; }

        /// <summary>
        /// Gets or sets the radius (for circle)
        /// </summary>
        public float Radius { get; set; }

        /// <summary>
        /// Gets or sets the X radius (for ellipse)
        /// </summary>
        public float RadiusX { get; set; }

        /// <summary>
        /// Gets or sets the Y radius (for ellipse)
        /// </summary>
        public float RadiusY { get; set; }

        /// <summary>
        /// Gets or sets the points (for polyline and polygon)
        /// </summary>
        public PointF[] Points { get; set; }

        /// <summary>
        /// Gets or sets the corner radius (for rect rx/ry)
        /// </summary>
        public float CornerRadius { get; set; }

        public SvgShape()
        {
            // These defaults apply when a shape is built without attributes: a black fill, a solid
            // one-unit stroke and full opacity. The parser overwrites FillColor, so a missing fill
            // attribute gives null there, meaning no fill.
            StrokeWidth = 1.0f;
            StrokeDashStyle = StrokeStyle.Solid;
            FillOpacity = 1.0f;
            StrokeOpacity = 1.0f;
            FillColor = Color.Black;
            // Points starts as an empty array rather than null, so a shape with no points reads
            // Length 0.
            Points = new PointF[0];
        }
    }
}
