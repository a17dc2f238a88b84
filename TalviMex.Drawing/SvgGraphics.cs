/*
 * Implements IGraphics by writing SVG XML to a stream instead of drawing pixels: each draw or fill
 * call emits one element, and wrapped text emits one per word, with numbers formatted in invariant
 * culture. The constructor opens the root svg element and writes a defs/style block, and Dispose
 * closes the root, so Dispose must come last to finish the document. Save and SaveAndClip open a g
 * group and push onto five parallel stacks (bounds, clip id, translate, scale, rotate), while
 * Restore closes the group and pops all five, so these calls must be balanced. Translate, Scale
 * and Rotate change only the top of their stacks, and StartElement copies the current clip
 * reference and transform onto each element as it opens. Text is measured by a 1x1 platform bitmap
 * graphics rather than by the SVG itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace TalviMex.Drawing
{
    public class SvgGraphics : IGraphics, IDisposable
    {
        /// <summary>
        /// Namespace of the root svg element; XMLNS_XLINK qualifies the href attribute that
        /// DrawImage writes.
        /// </summary>
        public const string XMLNS = "http://www.w3.org/2000/svg";
        public const string XMLNS_XLINK = "http://www.w3.org/1999/xlink";

        /// <summary>
        /// Counter incremented on every SaveState and never reset, so each clipPath id
        /// "cp{n}_{uid}" in one document is distinct.
        /// </summary>
        private int clipPathId;
        /// <summary>
        /// Incremented before each linearGradient is written, then read again when the shape's fill
        /// refers to that same gradient.
        /// </summary>
        private int gradientId;
        /// <summary>
        /// Bounds of each saved state; the bottom entry is the page rectangle inflated by half a
        /// pixel, and ClipBounds reads the top.
        /// </summary>
        private readonly Stack<RectangleF> boundsStack;
        /// <summary>
        /// Clip id per saved level, empty at top level; 0 means the level has no clip.
        /// </summary>
        private readonly Stack<int> clipPathStack;
        /// <summary>
        /// These three transform stacks each start with an identity entry (offset 0,0, scale 1,1,
        /// rotation 0) and gain one entry per saved level.
        /// </summary>
        private readonly Stack<PointF> clipPathTranslate;
        private readonly Stack<PointF> clipPathScale;
        private readonly Stack<float> clipPathRotate;

        private readonly XmlWriter writer;
        /// <summary>
        /// Used only to measure text, since the SVG output cannot report sizes.
        /// </summary>
        private readonly IGraphics bitmapG;
        /// <summary>
        /// Passing false leaves out the UTF-8 byte order mark.
        /// </summary>
        private static readonly UTF8Encoding encoding = new UTF8Encoding(false);
        /// <summary>
        /// Name of the platform monospace font; the style block makes it the default for all text,
        /// and DrawString writes font-family only for other fonts.
        /// </summary>
        private readonly string defFontName;
        /// <summary>
        /// Appended to every clipPath and gradient id, so ids from instances with different uids
        /// differ.
        /// </summary>
        private readonly string uid;
        /// <summary>
        /// Line height multiplier used when text wraps: a 10-point font moves the next line down by
        /// 12.
        /// </summary>
        private const float fontSizeFactor = 1.2f;

        public float Dpi { get { return 96; } }

        /// <summary>
        /// Divides the current bounds by the accumulated scale but ignores translation and
        /// rotation; for example, bounds 200 wide with scale 2 give a width of 100.
        /// </summary>
        public RectangleF ClipBounds
        {
            get
            {
                PointF scale = clipPathScale.Peek();
                RectangleF bounds = boundsStack.Peek();
                if (scale.X != 1 || scale.Y != 1)
                    return new RectangleF(bounds.X / scale.X, bounds.Y / scale.Y,
                        bounds.Width / scale.X, bounds.Height / scale.Y);
                return bounds;
            }
        }

        /// <summary>
        /// The two shorter constructors generate a fresh random id with GetUniqueClientId.
        /// </summary>
        public SvgGraphics(Stream stream, Size size, bool includeDeclaration)
            : this(stream, size, includeDeclaration, false, GetUniqueClientId()) { }

        public SvgGraphics(Stream stream, Size size, bool includeDeclaration, bool includeCustomFont)
            : this(stream, size, includeDeclaration, includeCustomFont, GetUniqueClientId()) { }

        public SvgGraphics(Stream stream, Size size, bool includeDeclaration, bool includeCustomFont, string defsId)
        {
            uid = defsId;
            // Inflating by 0.5 on each side turns a 100x50 size into x = -0.5, y = -0.5, width
            // 101, height 51, which feeds the viewBox and the pixel width and height.
            RectangleF bounds = new RectangleF(Point.Empty, size);
            bounds.Inflate(0.5f, 0.5f);

            boundsStack = new Stack<RectangleF>();
            boundsStack.Push(bounds);

            clipPathId = 0;
            clipPathStack = new Stack<int>();

            clipPathTranslate = new Stack<PointF>();
            clipPathTranslate.Push(new PointF());

            clipPathScale = new Stack<PointF>();
            clipPathScale.Push(new PointF(1, 1));

            clipPathRotate = new Stack<float>();
            clipPathRotate.Push(0);

            // The bitmap is only a measuring surface, and its size does not limit the text
            // measured.
            bitmapG = Graphics.Specifics.GraphicsFromBitmap(Graphics.Specifics.CreateBitmap(1, 1));
            defFontName = Graphics.Specifics.GenericMonospace.Name;

            XmlWriterSettings settings = new XmlWriterSettings
                                             {
                                                 Encoding = encoding,
                                                 OmitXmlDeclaration = !includeDeclaration,
                                             };
            writer = XmlWriter.Create(stream, settings);

            // Passing true writes standalone="yes" in the declaration.
            if (includeDeclaration)
                writer.WriteStartDocument(true);
            writer.WriteStartElement("svg", XMLNS);
            writer.WriteAttributeString("viewBox", String.Format("{0} {1} {2} {3}",
                bounds.Left.ToString(CultureInfo.InvariantCulture),
                bounds.Top.ToString(CultureInfo.InvariantCulture),
                bounds.Width.ToString(CultureInfo.InvariantCulture),
                bounds.Height.ToString(CultureInfo.InvariantCulture)));
            writer.WriteAttributeString("width", String.Format("{0}px", bounds.Width));
            writer.WriteAttributeString("height", String.Format("{0}px", bounds.Height));

            // The defs/style block holds the optional embedded font rule followed by the default
            // text font; the two end calls close style and defs, leaving svg open for drawing.
            writer.WriteStartElement("defs");
            writer.WriteStartElement("style");
            writer.WriteAttributeString("type", "text/css");

            string cssRule = String.Empty;
            if (includeCustomFont)
            {
                cssRule = GetCustomFontCSSRule();
            }

            cssRule += String.Format("text {{font-family: {0};}}", defFontName);
            writer.WriteString(cssRule);

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public static string GetCustomFontCSSRule()
        {
            return String.Format(
                "@font-face {{" +
                    "font-family: '{0}';" +
                    "src: url(data:font/truetype;charset=utf-8;base64,{1}) format('truetype');" +
                    "font-weight: normal;" +
                    "font-style: normal;" +
                "}}",
                "TalviMex Equations",
                Convert.ToBase64String(Graphics.GetCustomFont("TalviMex Equations")));
        }

        /// <summary>
        /// The 16 GUID bytes encode to 24 base64 characters ending in "=="; trimming leaves 22, and
        /// '+' or '/' become '_' so the id can sit inside XML ids and url(#...) references.
        /// </summary>
        public static string GetUniqueClientId()
        {
            string id = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=');
            return Regex.Replace(id, "[^a-z0-9]", "_", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Opens an element and adds the current clip reference and transform; the caller adds the
        /// remaining attributes and closes it with FinishElement.
        /// </summary>
        private void StartElement(string name)
        {
            writer.WriteStartElement(name);
            
            // The stack is empty at top level, where there is no clip; an entry of 0 also means no clip.
            if (clipPathStack.Count > 0 && clipPathStack.Peek() != 0)
                writer.WriteAttributeString("clip-path", String.Format("url(#cp{0}_{1})", clipPathStack.Peek(), uid));

            // Parts are always emitted as translate, scale, rotate. SVG applies the rightmost
            // first, so with translate(10, 0) scale(2, 2) the point (1,0) becomes (2,0) and then
            // (12,0).
            List<string> transform = new List<string>();
            if (clipPathTranslate.Count > 0)
            {
                PointF translate = clipPathTranslate.Peek();
                // PointF.Empty is (0,0); the identity parts are left out to keep the attribute
                // short.
                if (translate != PointF.Empty)
                    transform.Add(String.Format("translate({0}, {1})",
                        translate.X.ToString(CultureInfo.InvariantCulture),
                        translate.Y.ToString(CultureInfo.InvariantCulture)));
            }
            if (clipPathScale.Count > 0)
            {
                PointF scale = clipPathScale.Peek();
                if (scale.X != 1 || scale.Y != 1)
                    transform.Add(String.Format("scale({0}, {1})",
                        scale.X.ToString(CultureInfo.InvariantCulture),
                        scale.Y.ToString(CultureInfo.InvariantCulture)));
            }
            if (clipPathRotate.Count > 0)
            {
                float rotate = clipPathRotate.Peek();
                if (rotate != 0)
                    transform.Add(String.Format("rotate({0})",
                        rotate.ToString(CultureInfo.InvariantCulture)));
            }
            if (transform.Count > 0)
                writer.WriteAttributeString("transform", String.Join(" ", transform.ToArray()));
        }

        /// <summary>
        /// Writes a stroke-only style with fill set to none. An alpha of 128 becomes a
        /// stroke-opacity of about 0.502, and only StrokeStyle.Dash changes the line, to a fixed "6
        /// 2" pattern.
        /// </summary>
        private void StartElement(string name, ColorPen pen)
        {
            StartElement(name);
            writer.WriteAttributeString("fill", "none");
            writer.WriteAttributeString("stroke", Graphics.FormatColor(pen.Color, ColorFormats.RGB));
            writer.WriteAttributeString("stroke-width", String.Format("{0}px",
                pen.Width.ToString(CultureInfo.InvariantCulture)));
            if (pen.Color.A != 255)
                writer.WriteAttributeString("stroke-opacity",
                    (pen.Color.A / 255f).ToString(CultureInfo.InvariantCulture));
            if (pen.DashStyle == StrokeStyle.Dash)
                writer.WriteAttributeString("stroke-dasharray", "6 2");
        }

        /// <summary>
        /// For a gradient brush, the linearGradient element is written first, as a sibling placed
        /// just before the shape, because the shape's fill refers to it by id.
        /// </summary>
        private void StartElement(string name, ColorBrush brush)
        {
            LinearGradientColorBrush lgb = (brush as LinearGradientColorBrush);
            if (lgb != null)
            {
                writer.WriteStartElement("linearGradient");
                writer.WriteAttributeString("id", String.Format("lg{0}_{1}", ++gradientId, uid));
                writer.WriteAttributeString("x1", lgb.StartPoint.X.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("y1", lgb.StartPoint.Y.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("x2", lgb.EndPoint.X.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("y2", lgb.EndPoint.Y.ToString(CultureInfo.InvariantCulture));
                // userSpaceOnUse makes x1 to y2 absolute drawing coordinates rather than fractions
                // of the shape's box.
                writer.WriteAttributeString("gradientUnits", "userSpaceOnUse");

                writer.WriteStartElement("stop");
                writer.WriteAttributeString("offset", "0");
                writer.WriteAttributeString("stop-color", Graphics.FormatColor(lgb.Color, ColorFormats.RGB));
                if (lgb.Color.A != 255)
                    writer.WriteAttributeString("stop-opacity",
                        (lgb.Color.A / 255f).ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();

                writer.WriteStartElement("stop");
                // SVG clamps a plain-number offset to the range 0 to 1, so 100 marks the end of
                // the gradient.
                writer.WriteAttributeString("offset", "100");
                writer.WriteAttributeString("stop-color", Graphics.FormatColor(lgb.Color2, ColorFormats.RGB));
                if (lgb.Color2.A != 255)
                    writer.WriteAttributeString("stop-opacity",
                        (lgb.Color2.A / 255f).ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            StartElement(name);
            if (lgb != null)
                writer.WriteAttributeString("fill", String.Format("url(#lg{0}_{1})", gradientId, uid));
            else if (brush.Color != Color.Black)
            {
                writer.WriteAttributeString("fill", Graphics.FormatColor(brush.Color, ColorFormats.RGB));
                if (brush.Color.A != 255)
                    writer.WriteAttributeString("fill-opacity",
                        (brush.Color.A / 255f).ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Closes the innermost open element, which is the one opened by the matching StartElement.
        /// </summary>
        private void FinishElement()
        {
            writer.WriteEndElement();
        }

        /// <summary>
        /// Paints a rectangle over ClipBounds in the given color; elements already written remain
        /// in the document underneath it.
        /// </summary>
        public void Clear(Color color)
        {
            RectangleF bounds = ClipBounds;
            FillRectangle(new ColorBrush(color), bounds.Left, bounds.Top, bounds.Width, bounds.Height);
        }

        public void DrawBezier(ColorPen pen, PointF point1, PointF point2, PointF point3, PointF point4)
        {
            StartElement("path", pen);
            writer.WriteAttributeString("d", String.Format(CultureInfo.InvariantCulture, "M{0} {1} C {2} {3}, {4} {5}, {6} {7}",
                point1.X, point1.Y, point2.X, point2.Y, point3.X, point3.Y, point4.X, point4.Y));
            FinishElement();
        }

        /// <summary>
        /// Converts the bounding box to a center and radii: x = 10 and width = 20 give cx = 20 and
        /// rx = 10.
        /// </summary>
        public void DrawEllipse(ColorPen pen, float x, float y, float width, float height)
        {
            float rx = width / 2, ry = height / 2;

            StartElement("ellipse", pen);
            writer.WriteAttributeString("cx", (x + rx).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("cy", (y + ry).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("rx", rx.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ry", ry.ToString(CultureInfo.InvariantCulture));
            FinishElement();
        }

        /// <summary>
        /// Encodes the bitmap as PNG and embeds it as a base64 data URI in xlink:href, sized to
        /// destRect in pixels.
        /// </summary>
        public void DrawImage(IBitmap bmp, RectangleF destRect, RectangleF srcRect)
        {
            StartElement("image");
            using (Stream str = bmp.ToStream(BitmapFormat.Png))
            {
                // The PNG stream is rewound before its bytes are copied into the array.
                str.Position = 0;
                byte[] data = new byte[str.Length];
                str.Read(data, 0, (int)str.Length);
                writer.WriteAttributeString("xlink", "href", XMLNS_XLINK,
                    String.Format("data:image/png;base64,{0}", Convert.ToBase64String(data)));
            }
            writer.WriteAttributeString("x", String.Format("{0}px",
                destRect.Left.ToString(CultureInfo.InvariantCulture)));
            writer.WriteAttributeString("y", String.Format("{0}px",
                destRect.Top.ToString(CultureInfo.InvariantCulture)));
            writer.WriteAttributeString("width", String.Format("{0}px",
                destRect.Width.ToString(CultureInfo.InvariantCulture)));
            writer.WriteAttributeString("height", String.Format("{0}px",
                destRect.Height.ToString(CultureInfo.InvariantCulture)));
            FinishElement();
        }

        public void DrawLine(ColorPen pen, float x1, float y1, float x2, float y2)
        {
            StartElement("line", pen);
            writer.WriteAttributeString("x1", x1.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("y1", y1.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("x2", x2.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("y2", y2.ToString(CultureInfo.InvariantCulture));
            FinishElement();
        }

        /// <summary>
        /// Grows the running bounds so that they include the point; each edge moves only outward.
        /// </summary>
        private void ExtendBounds(PointF lineStep,
            ref float left, ref float top, ref float right, ref float bottom)
        {
            if (lineStep.X < left)
                left = lineStep.X;
            if (lineStep.Y < top)
                top = lineStep.Y;
            if (lineStep.X > right)
                right = lineStep.X;
            if (lineStep.Y > bottom)
                bottom = lineStep.Y;
        }

        /// <summary>
        /// Writes the d attribute on the element the caller has already opened, and returns a
        /// rectangle built from the step points. For curves these are control points, so the
        /// rectangle holds the curve, by the convex hull property of Bézier curves.
        /// </summary>
        private RectangleF DrawPath(PathStep[] steps, bool closed)
        {
            // left and top start very large, so the first point's coordinates replace them.
            float left = int.MaxValue, top = int.MaxValue, right = 0, bottom = 0;

            StringBuilder dStr = new StringBuilder();
            foreach (PathStep step in steps)
            {
                if (step is PathMoveTo)
                {
                    PathMoveTo lineStep = step as PathMoveTo;
                    dStr.AppendFormat("M {0} {1} ",
                        lineStep.X.ToString(CultureInfo.InvariantCulture),
                        lineStep.Y.ToString(CultureInfo.InvariantCulture));
                    ExtendBounds(new PointF(lineStep.X, lineStep.Y),
                        ref left, ref top, ref right, ref bottom);
                }
                else if (step is PathArcTo)
                {
                    PathArcTo lineStep = step as PathArcTo;
                    // Arc radii are half the width and height. As in GraphicsPath.AddArc, a line
                    // joins the current point to the arc's start, and the arc then runs through
                    // SweepAngle degrees from StartAngle to its end point.
                    float rx = lineStep.Width / 2, ry = lineStep.Height / 2, cx = lineStep.X + rx, cy = lineStep.Y + ry;
                    // Example: X 0, Y 0, Width 20, Height 10, StartAngle 0, SweepAngle 90 give rx
                    // 10, ry 5 and center (10,5), so the arc runs from (20,5) to (10,10) with
                    // large-arc flag 0 and sweep flag 1.
                    double start = lineStep.StartAngle * System.Math.PI / 180, end = start + lineStep.SweepAngle * System.Math.PI / 180;
                    dStr.AppendFormat(CultureInfo.InvariantCulture, "L {0} {1} A  {2} {3}, 0 {4} {5}, {6} {7} ",
                        cx + rx * System.Math.Cos(start), cy + ry * System.Math.Sin(start),
                        rx, ry,
                        System.Math.Abs(lineStep.SweepAngle) > 180 ? 1 : 0, lineStep.SweepAngle > 0 ? 1 : 0,
                        cx + rx * System.Math.Cos(end), cy + ry * System.Math.Sin(end));
                    // An arc extends the bounds by its whole ellipse box, not only by the part of
                    // the arc that is drawn.
                    ExtendBounds(new PointF(lineStep.X, lineStep.Y),
                        ref left, ref top, ref right, ref bottom);
                    ExtendBounds(new PointF(lineStep.X + lineStep.Width, lineStep.Y + lineStep.Height),
                        ref left, ref top, ref right, ref bottom);
                }
                else if (step is PathLineTo)
                {
                    PathLineTo lineStep = step as PathLineTo;
                    dStr.AppendFormat("L {0} {1} ",
                        lineStep.X.ToString(CultureInfo.InvariantCulture),
                        lineStep.Y.ToString(CultureInfo.InvariantCulture));
                    ExtendBounds(new PointF(lineStep.X, lineStep.Y),
                        ref left, ref top, ref right, ref bottom);
                }
                else if (step is PathCubicTo)
                {
                    PathCubicTo lineStep = step as PathCubicTo;
                    dStr.AppendFormat("C {0} {1}, {2} {3}, {4} {5} ",
                        lineStep.Point1.X.ToString(CultureInfo.InvariantCulture),
                        lineStep.Point1.Y.ToString(CultureInfo.InvariantCulture),
                        lineStep.Point2.X.ToString(CultureInfo.InvariantCulture),
                        lineStep.Point2.Y.ToString(CultureInfo.InvariantCulture),
                        lineStep.Point3.X.ToString(CultureInfo.InvariantCulture),
                        lineStep.Point3.Y.ToString(CultureInfo.InvariantCulture));
                    ExtendBounds(lineStep.Point1, ref left, ref top, ref right, ref bottom);
                    ExtendBounds(lineStep.Point2, ref left, ref top, ref right, ref bottom);
                    ExtendBounds(lineStep.Point3, ref left, ref top, ref right, ref bottom);
                }
                else if (step is PathQuadCurveTo)
                {
                    PathQuadCurveTo lineStep = step as PathQuadCurveTo;
                    dStr.AppendFormat("Q {0} {1}, {2} {3} ",
                        lineStep.Point1.X.ToString(CultureInfo.InvariantCulture),
                        lineStep.Point1.Y.ToString(CultureInfo.InvariantCulture),
                        lineStep.Point2.X.ToString(CultureInfo.InvariantCulture),
                        lineStep.Point2.Y.ToString(CultureInfo.InvariantCulture));
                    ExtendBounds(lineStep.Point1, ref left, ref top, ref right, ref bottom);
                    ExtendBounds(lineStep.Point2, ref left, ref top, ref right, ref bottom);
                }
            }
            // Z closes the last subpath back to its starting point.
            if (closed)
                dStr.Append("Z");
            writer.WriteAttributeString("d", dStr.ToString());
            return new RectangleF(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Returns the path bounds computed by the private DrawPath for the stroked element.
        /// </summary>
        public RectangleF DrawPath(ColorPen pen, PathStep[] steps, bool closed)
        {
            StartElement("path", pen);
            RectangleF bounds = DrawPath(steps, closed);
            FinishElement();

            return bounds;
        }

        /// <summary>
        /// Points are written as "x,y" pairs joined by spaces; the pen overload sets fill to none,
        /// so only the line shows.
        /// </summary>
        public void DrawPolyline(ColorPen pen, PointF[] points)
        {
            StartElement("polyline", pen);
            StringBuilder ptsStr = new StringBuilder();
            foreach (PointF pt in points)
            {
                if (ptsStr.Length > 0)
                    ptsStr.Append(" ");
                ptsStr.AppendFormat("{0},{1}",
                    pt.X.ToString(CultureInfo.InvariantCulture),
                    pt.Y.ToString(CultureInfo.InvariantCulture));
            }
            writer.WriteAttributeString("points", ptsStr.ToString());
            FinishElement();
        }

        public void DrawRectangle(ColorPen pen, float x, float y, float width, float height)
        {
            StartElement("rect", pen);
            writer.WriteAttributeString("x", x.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("y", y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("width", width.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("height", height.ToString(CultureInfo.InvariantCulture));
            FinishElement();
        }

        /// <summary>
        /// The same arcSize is used as both corner radii.
        /// </summary>
        public void DrawRoundedRectangle(ColorPen pen, float x, float y, float width, float height, float arcSize)
        {
            StartElement("rect", pen);
            writer.WriteAttributeString("x", x.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("y", y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("width", width.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("height", height.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("rx", arcSize.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ry", arcSize.ToString(CultureInfo.InvariantCulture));
            FinishElement();
        }

        /// <summary>
        /// The style list is built once and shared by every text element this call emits.
        /// </summary>
        public void DrawString(string text, FontInfo font, ColorBrush brush, float x, float y, float width, StringOptions format)
        {
            List<string> styles = new List<string>();
            if (font.Name != defFontName)
                styles.Add(String.Format("font-family: {0}", font.Name));
            if ((font.Style & FontfaceStyle.Italic) == FontfaceStyle.Italic)
                styles.Add("font-style: italic");
            if ((font.Style & FontfaceStyle.Bold) == FontfaceStyle.Bold)
                styles.Add("font-weight: bold");
            if ((font.Style & FontfaceStyle.Underline) == FontfaceStyle.Underline)
                styles.Add("text-decoration: underline");

            // The test is exact equality, so the shift applies only to this combination of four
            // flags. With it, x = 10 and y = 20 at size 12 put the text at (9, 33); without it,
            // the text is at (11, 34).
            if (format.FormatFlags == (StringOptionsFlags.FitBlackBox |
                                       StringOptionsFlags.MeasureTrailingSpaces |
                                       StringOptionsFlags.LineLimit |
                                       StringOptionsFlags.NoClip))
            {
                x -= 2;
                y -= 1;
            }

            SizeF textSize = bitmapG.MeasureString(text, font, width, format);
            // The strict comparison sends text whose measured width exactly equals width down the
            // wrapping path.
            if (textSize.Width < width)
                DrawStringPart(text, font.Size, brush, x, y, styles);
            else
            {
                // Wraps on single spaces: each word is measured with an effectively unlimited
                // width and starts a new line if it does not fit in the width remaining. For
                // example, with width 100, words 60 and 50 wide, and a space of 5, the second word
                // moves down by font.Size * 1.2.
                float spaceWidth = bitmapG.MeasureString(" ", font, width, format).Width;
                float cx = x, cy = y;
                foreach (string part in text.Split(' '))
                {
                    float partWidth = bitmapG.MeasureString(part, font, int.MaxValue / 2, format).Width;
                    if (partWidth > width - (cx - x))
                    {
                        cy += font.Size * fontSizeFactor;
                        cx = x;
                    }
                    DrawStringPart(part, font.Size, brush, cx, cy, styles);
                    // The cursor advances by the word width plus one space, whether or not the
                    // word wrapped.
                    cx += partWidth + spaceWidth;
                }
            }
        }

        /// <summary>
        /// Writes one text element. SVG places text y at the baseline, so the top-left y is moved
        /// down by the font size plus 2, and x by 1.
        /// </summary>
        private void DrawStringPart(string text, float size, ColorBrush brush, float x, float y, List<string> styles)
        {
            StartElement("text", brush);
            writer.WriteAttributeString("x", (x + 1).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("y", (y + 2 + size).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("font-size", String.Format("{0}pt",
                size.ToString(CultureInfo.InvariantCulture)));
            if (styles.Count > 0)
                writer.WriteAttributeString("style", String.Join("; ", styles.ToArray()));
            // WriteString escapes characters such as < and & in the text.
            writer.WriteString(text);
            FinishElement();
        }

        /// <summary>
        /// Like DrawBezier, but Z closes the curve so the brush fills the enclosed area.
        /// </summary>
        public void FillBezier(ColorBrush brush, PointF point1, PointF point2, PointF point3, PointF point4)
        {
            StartElement("path", brush);
            writer.WriteAttributeString("d", String.Format(CultureInfo.InvariantCulture, "M{0} {1} C {2} {3}, {4} {5}, {6} {7} Z",
                point1.X, point1.Y, point2.X, point2.Y, point3.X, point3.Y, point4.X, point4.Y));
            FinishElement();
        }

        public void FillEllipse(ColorBrush brush, float x, float y, float width, float height)
        {
            float rx = width / 2, ry = height / 2;

            StartElement("ellipse", brush);
            writer.WriteAttributeString("cx", (x + rx).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("cy", (y + ry).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("rx", rx.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ry", ry.ToString(CultureInfo.InvariantCulture));
            FinishElement();
        }

        /// <summary>
        /// Filled paths are always closed, whatever the steps hold.
        /// </summary>
        public RectangleF FillPath(ColorBrush brush, PathStep[] steps)
        {
            StartElement("path", brush);
            RectangleF bounds = DrawPath(steps, true);
            FinishElement();

            return bounds;
        }

        /// <summary>
        /// SVG fills a polyline as if its last point joined its first; the brush overload writes no
        /// stroke.
        /// </summary>
        public void FillPolyline(ColorBrush brush, PointF[] points)
        {
            StartElement("polyline", brush);
            StringBuilder ptsStr = new StringBuilder();
            foreach (PointF pt in points)
            {
                if (ptsStr.Length > 0)
                    ptsStr.Append(" ");
                ptsStr.AppendFormat("{0},{1}",
                    pt.X.ToString(CultureInfo.InvariantCulture),
                    pt.Y.ToString(CultureInfo.InvariantCulture));
            }
            writer.WriteAttributeString("points", ptsStr.ToString());
            FinishElement();
        }

        public void FillRectangle(ColorBrush brush, float x, float y, float width, float height)
        {
            StartElement("rect", brush);
            writer.WriteAttributeString("x", x.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("y", y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("width", width.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("height", height.ToString(CultureInfo.InvariantCulture));
            FinishElement();
        }

        public void FillRoundedRectangle(ColorBrush brush, float x, float y, float width, float height, float arcSize)
        {
            StartElement("rect", brush);
            writer.WriteAttributeString("x", x.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("y", y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("width", width.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("height", height.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("rx", arcSize.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ry", arcSize.ToString(CultureInfo.InvariantCulture));
            FinishElement();
        }

        /// <summary>
        /// Delegates to the bitmap graphics, so the results match the wrapping measurements in
        /// DrawString.
        /// </summary>
        public SizeF MeasureString(string text, FontInfo font, float width, StringOptions format)
        {
            return bitmapG.MeasureString(text, font, width, format);
        }

        /// <summary>
        /// Closes the g opened by SaveState and pops all five stacks; this requires no drawing
        /// element to still be open and a matching Save or SaveAndClip.
        /// </summary>
        public void Restore()
        {
            writer.WriteEndElement();
            clipPathStack.Pop();
            clipPathTranslate.Pop();
            clipPathScale.Pop();
            clipPathRotate.Pop();
            boundsStack.Pop();
        }

        /// <summary>
        /// Pushes a new clip id, which Save replaces with the enclosing one. Transforms are copied
        /// forward, so later changes are undone by Restore.
        /// </summary>
        private void SaveState(RectangleF bounds)
        {
            boundsStack.Push(bounds);
            clipPathStack.Push(++clipPathId);
            clipPathTranslate.Push(clipPathTranslate.Peek());
            clipPathScale.Push(clipPathScale.Peek());
            clipPathRotate.Push(clipPathRotate.Peek());
            
            // The group carries no attributes: every child element gets its clip-path and
            // transform from StartElement instead.
            writer.WriteStartElement("g");
        }

        /// <summary>
        /// Keeps the enclosing clip, if any, so elements drawn before Restore refer only to a
        /// defined clipPath.
        /// </summary>
        public void Save()
        {
            SaveState(boundsStack.Peek());
            clipPathStack.Pop();
            // Example: at top level Save pushes 0 (no clip), and inside a SaveAndClip with id 3 it
            // pushes 3. The counter still moves on, so the id it made is skipped.
            clipPathStack.Push(clipPathStack.Count > 0 ? clipPathStack.Peek() : 0);
        }

        /// <summary>
        /// Saves state and then defines a clipPath with one rect at bounds inside the new group;
        /// elements opened before Restore refer to it through clipPathStack.
        /// </summary>
        public void SaveAndClip(RectangleF bounds)
        {
            SaveState(bounds);

            writer.WriteStartElement("defs");
            writer.WriteStartElement("clipPath");
            writer.WriteAttributeString("id", String.Format("cp{0}_{1}", clipPathId, uid));
            writer.WriteStartElement("rect");
            writer.WriteAttributeString("x", bounds.Left.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("y", bounds.Top.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("width", bounds.Width.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("height", bounds.Height.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Adds to the current rotation. Only elements opened afterwards are affected, and Restore
        /// undoes the change.
        /// </summary>
        public void Rotate(float degrees)
        {
            float rotate = clipPathRotate.Pop();
            rotate += degrees;
            clipPathRotate.Push(rotate);
        }

        /// <summary>
        /// Scales multiply: calling Scale(2, 2) twice gives scale(4, 4).
        /// </summary>
        public void Scale(float scaleX, float scaleY)
        {
            PointF scale = clipPathScale.Pop();
            scale = new PointF(scale.X * scaleX, scale.Y * scaleY);
            clipPathScale.Push(scale);
        }

        /// <summary>
        /// Offsets add raw, without the current scale or rotation applied. Because StartElement
        /// always writes translate before scale, Scale(2, 2) followed by Translate(10, 0) moves
        /// points by 10, not 20.
        /// </summary>
        public void Translate(float x, float y)
        {
            PointF translate = clipPathTranslate.Pop();
            translate = new PointF(translate.X + x, translate.Y + y);
            clipPathTranslate.Push(translate);
        }

        public class SvgNotSupported : NotSupportedException
        {
            public SvgNotSupported()
                : base("Rendering to SVG is not supported as a request for native Graphics object detected.") { }
        }

        /// <summary>
        /// Always throws, because this graphics has no native drawing object to hand out.
        /// </summary>
        public T Unwrap<T>() where T : class
        {
            throw new SvgNotSupported();
        }

        /// <summary>
        /// Closes the root svg element, so it must follow the last Restore, since WriteEndElement
        /// closes the innermost open element. Close then flushes the writer; with the default
        /// XmlWriterSettings, CloseOutput is false, so the caller's stream stays open.
        /// </summary>
        public void Dispose()
        {
            writer.WriteEndElement();
            writer.Close();
        }
    }
}
