/*
 * Loads SVG markup into an XmlDocument and turns its basic shape elements into SvgShape objects,
 * filling in geometry, colors, stroke and opacity. The constructor does all the work at once. It
 * reads the root's size and viewBox, then queries each element type in turn, whether or not the
 * element carries the SVG namespace. For each element it reads the shared presentation attributes
 * first and that type's geometry after. Every shape is recorded in sources against its element, so
 * the finished list can be re-sorted into document order. Numbers are read with the invariant
 * culture, and most unreadable values fall back to defaults instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace TalviMex.Drawing.Svg
{
    /// <summary>
    /// Parser for SVG XML that extracts shape elements for rendering
    /// </summary>
    public class SvgXmlParser
    {
        /// <summary>
        /// Holds the parsed tree; all parsing is finished by the time the constructor returns.
        /// </summary>
        private readonly XmlDocument xmlDoc;
        /// <summary>
        /// Filled in the constructor and exposed read-only through Shapes.
        /// </summary>
        private readonly List<SvgShape> shapes;
        /// <summary>
        /// Maps each shape to the element it came from; ParseShapes needs this to sort by document
        /// position. Every shape made by ParseShapeAttributes is entered, including those later
        /// dropped for having no data.
        /// </summary>
        private readonly Dictionary<SvgShape, XmlElement> sources = new Dictionary<SvgShape, XmlElement>();
        /// <summary>
        /// Matches rgb(r,g,b) or rgba(r,g,b,a) anywhere in the value, with whole-number channels
        /// and an optional decimal alpha in group 4.
        /// </summary>
        private static readonly Regex RgbaRegex = new Regex(@"rgba?\s*\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)(?:\s*,\s*([\d.]+))?\s*\)", RegexOptions.Compiled);
        /// <summary>
        /// Anchored at the start, so only a leading number is taken and any unit after it is
        /// ignored.
        /// </summary>
        private static readonly Regex LengthRegex = new Regex(@"^(-?[\d.]+)", RegexOptions.Compiled);
        /// <summary>
        /// A single digit anywhere marks a value as a dash pattern.
        /// </summary>
        private static readonly Regex DashPatternRegex = new Regex(@"\d", RegexOptions.Compiled);

        /// <summary>
        /// Gets the viewport width
        /// </summary>
        public float ViewportWidth { get; private set; }

        /// <summary>
        /// Gets the viewport height
        /// </summary>
        public float ViewportHeight { get; private set; }

        /// <summary>
        /// Gets the view box (if defined)
        /// </summary>
        public RectangleF? ViewBox { get; private set; }

        /// <summary>
        /// Initializes a new instance of SvgXmlParser
        /// </summary>
        public SvgXmlParser(string svgXml)
        {
            xmlDoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities named in the
            // markup.
            xmlDoc.XmlResolver = null;
            // Malformed XML throws XmlException here, and it escapes the constructor.
            xmlDoc.LoadXml(svgXml);
            // The list must exist before ParseShapes adds to it.
            shapes = new List<SvgShape>();
            ParseViewport();
            ParseShapes();
        }

        /// <summary>
        /// Gets the collection of parsed shapes
        /// </summary>
        public IList<SvgShape> Shapes => shapes.AsReadOnly();

        /// <summary>
        /// Parses the viewport information from the SVG root element
        /// </summary>
        private void ParseViewport()
        {
            var svgElement = xmlDoc.DocumentElement;
            if (svgElement == null)
                return;

            // Parse width and height
            ViewportWidth = ParseLength(svgElement.GetAttribute("width"), 100);
            // Missing or unreadable sizes default to 100. A unit such as px or % is dropped, so
            // width="50%" reads as 50.
            ViewportHeight = ParseLength(svgElement.GetAttribute("height"), 100);

            // Parse viewBox
            var viewBox = svgElement.GetAttribute("viewBox");
            if (!string.IsNullOrEmpty(viewBox))
            {
                // Splits on spaces and commas and drops empty entries, so "0 0 24 24" and
                // "0,0,24,24" both give four parts; fewer than four leaves ViewBox null.
                var parts = viewBox.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 4)
                {
                    // float.Parse throws FormatException on a part that is not a number, and that
                    // exception escapes the constructor, unlike the fallback used for lengths.
                    var x = float.Parse(parts[0], CultureInfo.InvariantCulture);
                    var y = float.Parse(parts[1], CultureInfo.InvariantCulture);
                    var width = float.Parse(parts[2], CultureInfo.InvariantCulture);
                    var height = float.Parse(parts[3], CultureInfo.InvariantCulture);
                    ViewBox = new RectangleF(x, y, width, height);
                }
            }
        }

        /// <summary>
        /// Parses all shape elements from the SVG
        /// </summary>
        private void ParseShapes()
        {
            // Parse path elements
            var pathNodes = xmlDoc.SelectNodes("//svg:path | //path", GetNamespaceManager());
            // Each query joins prefixed SVG-namespace elements with elements in no namespace, so
            // markup with or without the SVG default namespace is found; elements in other
            // namespaces are not.
            if (pathNodes != null)
            {
                foreach (XmlElement pathNode in pathNodes)
                {
                    // Common attributes are read first; style parsing never touches the geometry
                    // set below.
                    var shape = ParseShapeAttributes(pathNode, "path");
                    shape.PathData = pathNode.GetAttribute("d");
                    // A path with no d attribute is dropped, so the renderer never receives an
                    // empty path from here.
                    if (!string.IsNullOrEmpty(shape.PathData))
                        shapes.Add(shape);
                }
            }

            // Parse rect elements
            var rectNodes = xmlDoc.SelectNodes("//svg:rect | //rect", GetNamespaceManager());
            if (rectNodes != null)
            {
                foreach (XmlElement rectNode in rectNodes)
                {
                    var shape = ParseShapeAttributes(rectNode, "rect");
                    shape.X = ParseLength(rectNode.GetAttribute("x"), 0);
                    shape.Y = ParseLength(rectNode.GetAttribute("y"), 0);
                    shape.Width = ParseLength(rectNode.GetAttribute("width"), 0);
                    shape.Height = ParseLength(rectNode.GetAttribute("height"), 0);
                    // Only one radius is kept: rx wins, and ry is read only when rx is absent or
                    // zero, so rx 0 with ry 3 gives 3.
                    shape.CornerRadius = ParseLength(rectNode.GetAttribute("rx"), 0);
                    if (shape.CornerRadius == 0)
                        shape.CornerRadius = ParseLength(rectNode.GetAttribute("ry"), 0);
                    shapes.Add(shape);
                }
            }

            // Parse circle elements
            var circleNodes = xmlDoc.SelectNodes("//svg:circle | //circle", GetNamespaceManager());
            if (circleNodes != null)
            {
                foreach (XmlElement circleNode in circleNodes)
                {
                    var shape = ParseShapeAttributes(circleNode, "circle");
                    shape.X = ParseLength(circleNode.GetAttribute("cx"), 0);
                    shape.Y = ParseLength(circleNode.GetAttribute("cy"), 0);
                    // The circle's center goes into X and Y, which the renderer reads as a center,
                    // not a corner.
                    shape.Radius = ParseLength(circleNode.GetAttribute("r"), 0);
                    shapes.Add(shape);
                }
            }

            // Parse ellipse elements
            var ellipseNodes = xmlDoc.SelectNodes("//svg:ellipse | //ellipse", GetNamespaceManager());
            if (ellipseNodes != null)
            {
                foreach (XmlElement ellipseNode in ellipseNodes)
                {
                    var shape = ParseShapeAttributes(ellipseNode, "ellipse");
                    shape.X = ParseLength(ellipseNode.GetAttribute("cx"), 0);
                    shape.Y = ParseLength(ellipseNode.GetAttribute("cy"), 0);
                    shape.RadiusX = ParseLength(ellipseNode.GetAttribute("rx"), 0);
                    shape.RadiusY = ParseLength(ellipseNode.GetAttribute("ry"), 0);
                    shapes.Add(shape);
                }
            }

            // Parse line elements
            var lineNodes = xmlDoc.SelectNodes("//svg:line | //line", GetNamespaceManager());
            if (lineNodes != null)
            {
                foreach (XmlElement lineNode in lineNodes)
                {
                    var shape = ParseShapeAttributes(lineNode, "line");
                    shape.X = ParseLength(lineNode.GetAttribute("x1"), 0);
                    shape.Y = ParseLength(lineNode.GetAttribute("y1"), 0);
                    shape.Width = ParseLength(lineNode.GetAttribute("x2"), 0); // Store X2 in Width
                    shape.Height = ParseLength(lineNode.GetAttribute("y2"), 0); // Store Y2 in Height
                    shapes.Add(shape);
                }
            }

            // Parse polyline elements
            var polylineNodes = xmlDoc.SelectNodes("//svg:polyline | //polyline", GetNamespaceManager());
            if (polylineNodes != null)
            {
                foreach (XmlElement polyNode in polylineNodes)
                {
                    var shape = ParseShapeAttributes(polyNode, "polyline");
                    // Polylines with no readable pair of numbers are dropped.
                    shape.Points = ParsePoints(polyNode.GetAttribute("points"));
                    if (shape.Points.Length > 0)
                        shapes.Add(shape);
                }
            }

            // Parse polygon elements
            var polygonNodes = xmlDoc.SelectNodes("//svg:polygon | //polygon", GetNamespaceManager());
            if (polygonNodes != null)
            {
                foreach (XmlElement polyNode in polygonNodes)
                {
                    var shape = ParseShapeAttributes(polyNode, "polygon");
                    shape.Points = ParsePoints(polyNode.GetAttribute("points"));
                    // Polygons with no readable pair of numbers are dropped, as polylines are.
                    if (shape.Points.Length > 0)
                        shapes.Add(shape);
                }
            }

            // Shapes are drawn in document order, so a shape later in the file covers those
            // before it.
            var position = new Dictionary<XmlNode, int>();
            foreach (XmlNode node in xmlDoc.SelectNodes("//*"))
                position[node] = position.Count;
            // Example: an ellipse at element 3 and a path at element 7 end up ellipse first,
            // although paths were collected before ellipses. Positions are unique, so the unstable
            // List.Sort still gives a single order.
            shapes.Sort((a, b) => position[sources[a]].CompareTo(position[sources[b]]));
        }

        /// <summary>
        /// Gets the XML namespace manager for SVG
        /// </summary>
        private XmlNamespaceManager GetNamespaceManager()
        {
            // Built anew on each call against the document's name table, with only the svg prefix
            // registered.
            var nsMgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsMgr.AddNamespace("svg", "http://www.w3.org/2000/svg");
            return nsMgr;
        }

        /// <summary>
        /// Parses common shape attributes (fill, stroke, opacity, etc.)
        /// </summary>
        private SvgShape ParseShapeAttributes(XmlElement element, string shapeType)
        {
            // A missing fill attribute makes ParseColor return null, which replaces SvgShape's
            // default of black, so an element with no fill gets no fill. Missing opacities read as
            // 1.
            var shape = new SvgShape
            {
                ShapeType = shapeType,
                FillColor = ParseColor(element.GetAttribute("fill")),
                StrokeColor = ParseColor(element.GetAttribute("stroke")),
                StrokeWidth = ParseLength(element.GetAttribute("stroke-width"), 1.0f),
                StrokeDashStyle = ParseStrokeStyle(element.GetAttribute("stroke-dasharray")),
                FillOpacity = ParseOpacity(element.GetAttribute("fill-opacity")),
                StrokeOpacity = ParseOpacity(element.GetAttribute("stroke-opacity"))
            };

            // opacity overrides both fill-opacity and stroke-opacity when present: fill-opacity
            // 0.3 with opacity 0.8 gives 0.8 for each.
            var opacity = element.GetAttribute("opacity");
            if (!string.IsNullOrEmpty(opacity))
            {
                shape.FillOpacity = shape.StrokeOpacity = ParseOpacity(opacity);
            }

            // style is applied last, so its entries win over the matching attributes and over
            // opacity.
            var style = element.GetAttribute("style");
            if (!string.IsNullOrEmpty(style))
            {
                ParseStyleAttribute(style, shape);
            }

            // Recorded before returning, so the final sort can find the element of every shape,
            // including any the caller then discards.
            sources[shape] = element;
            return shape;
        }

        /// <summary>
        /// Parses style attribute (overrides other attributes)
        /// </summary>
        private void ParseStyleAttribute(string style, SvgShape shape)
        {
            // Declarations split on semicolons: "fill:red; stroke-width:2px" sets FillColor from
            // "red" and StrokeWidth to 2.
            var styles = style.Split(';');
            foreach (var s in styles)
            {
                var colonIndex = s.IndexOf(':');
                // Entries with no colon, or with nothing before it, are ignored.
                if (colonIndex > 0)
                {
                    // Property names are compared without regard to case; opacity and geometry
                    // properties are not among the cases, so in style they are ignored.
                    var property = s.Substring(0, colonIndex).Trim().ToLowerInvariant();
                    var value = s.Substring(colonIndex + 1).Trim();

                    switch (property)
                    {
                        case "fill":
                            shape.FillColor = ParseColor(value);
                            break;
                        case "stroke":
                            shape.StrokeColor = ParseColor(value);
                            break;
                        case "stroke-width":
                            shape.StrokeWidth = ParseLength(value, 1.0f);
                            break;
                        case "stroke-dasharray":
                            shape.StrokeDashStyle = ParseStrokeStyle(value);
                            break;
                        case "fill-opacity":
                            shape.FillOpacity = ParseOpacity(value);
                            break;
                        case "stroke-opacity":
                            shape.StrokeOpacity = ParseOpacity(value);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Parses a color value
        /// </summary>
        private Color? ParseColor(string colorValue)
        {
            // The check for none is exact and case-sensitive, so "None" goes on to the branches
            // below.
            if (string.IsNullOrEmpty(colorValue) || colorValue == "none")
                return null;

            // Handle hex format first
            if (colorValue.StartsWith("#"))
            {
                // Any exception from the hex parse gives opaque black rather than no color.
                try
                {
                    return Graphics.ParseColor(colorValue, ColorFormats.CSSHex);
                }
                catch
                {
                    return Color.Black;
                }
            }

            // The match is not anchored, so text around the rgb(...) call is ignored.
            var m = RgbaRegex.Match(colorValue);
            if (m.Success)
            {
                int r = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                int g = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                int b = int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
                // When alpha is absent, group 4 is empty, TryParse fails and 1.0 is used.
                float a = m.Groups.Count > 4 && float.TryParse(m.Groups[4].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float alpha) ? alpha : 1.0f;
                // Alpha maps to 0-255 by truncation, so 0.5 gives 127. A channel or alpha above
                // 255 makes Color.FromArgb throw ArgumentException, and nothing here catches it.
                return Color.FromArgb((int)(a * 255), r, g, b);
            }

            // Try parsing as a named color or hex without #
            try
            {
                // Everything else goes to the TalviMexHex parse, and an exception there also gives
                // black.
                return Graphics.ParseColor(colorValue, ColorFormats.TalviMexHex);
            }
            catch
            {
                return Color.Black;
            }
        }

        /// <summary>
        /// Parses a length value
        /// </summary>
        private float ParseLength(string value, float defaultValue)
        {
            if (string.IsNullOrEmpty(value))
                return defaultValue;

            value = value.Trim();
            // Only an optional leading minus sign followed by digits and dots is read, so "12.5px"
            // gives 12.5 and "-3" gives -3.
            var m = LengthRegex.Match(value);
            // A match made only of dots, such as ".", fails TryParse and falls back to the
            // default.
            if (m.Success && float.TryParse(m.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result))
            {
                return result;
            }

            return defaultValue;
        }

        /// <summary>
        /// Parses an opacity value
        /// </summary>
        private float ParseOpacity(string value)
        {
            if (string.IsNullOrEmpty(value))
                return 1.0f;

            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result))
            {
                // Clamped to 0-1, so "1.5" gives 1 and "-0.2" gives 0. Only plain numbers are
                // read, so a percentage such as "50%" fails TryParse and counts as fully opaque.
                return System.Math.Max(0, System.Math.Min(1, result));
            }

            return 1.0f;
        }

        /// <summary>
        /// Parses a stroke dash style value
        /// </summary>
        private StrokeStyle ParseStrokeStyle(string value)
        {
            // The none check is exact and case-sensitive, as in ParseColor.
            if (string.IsNullOrEmpty(value) || value == "none")
                return StrokeStyle.Solid;

            // Simple check for presence of numbers
            if (!DashPatternRegex.IsMatch(value))
                return StrokeStyle.Solid;

            // Any pattern with a digit, such as "5,2", "1 3 1" or even "0", becomes Dash; the dash
            // lengths themselves are not kept.
            return StrokeStyle.Dash;
        }

        /// <summary>
        /// Parses points from a points attribute (space or comma separated pairs)
        /// </summary>
        private PointF[] ParsePoints(string value)
        {
            if (string.IsNullOrEmpty(value))
                return new PointF[0];

            var points = new List<PointF>();
            // Commas and whitespace split alike, so pairing is purely by position: "0,0 10,5" and
            // "0 0 10 5" give the same points.
            var values = value.Split(new[] { ' ', ',', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            // An odd count drops the last value, so "0,0 10,5 20" yields two points.
            for (int i = 0; i + 1 < values.Length; i += 2)
            {
                // A pair with an unreadable number is skipped, but the next pair still starts two
                // values later, so the rest stay aligned.
                if (float.TryParse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float x) &&
                    float.TryParse(values[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                {
                    points.Add(new PointF(x, y));
                }
            }

            return points.ToArray();
        }
    }
}
