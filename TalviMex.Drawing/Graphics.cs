/*
 * Wraps a GDI+ Graphics object behind the IGraphics drawing interface, and also holds static
 * helpers for CSS-style color text and custom font bytes. Each draw call turns the library's
 * ColorPen or ColorBrush into a new GDI+ pen or brush and forwards it to the wrapped object. A
 * stack of LayerInfo entries follows Save and Restore and tracks the cumulative horizontal zoom,
 * which hairline pens use to keep a constant on-screen stroke width. Equations-font text is drawn
 * through GDI+ fonts, or, in compatibility mode or at a DPI other than the screen's, by placing
 * glyph outlines that LoadChars must have stored first.
 */
namespace TalviMex.Drawing
{
    using System;
    using System.Drawing;
    using System.Collections.Generic;
    using System.Drawing.Text;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using GP = System.Drawing.Graphics;

    public class Graphics : IGraphics, IDisposable
    {
        public const float ContentDpi = 96.0f;  // Content is always measured in 96 DPI resolution
        public const string EquationsFontName = "TalviMex Equations";

        /// <summary>
        /// Raw font data keyed by name and shared by all instances; the first registration of a
        /// name wins, and AddCustomFont refuses later ones.
        /// </summary>
        private static Dictionary<string, byte[]> customFont = new Dictionary<string, byte[]>();
        private static readonly object locker = new object();
        /// <summary>
        /// One shared typographic StringFormat, used whenever a StringOptions has non-zero flags;
        /// every constructor call adds MeasureTrailingSpaces to it, so all instances see the same
        /// flags.
        /// </summary>
        private static readonly StringFormat stringFormat = StringFormat.GenericTypographic;

        /// <summary>
        /// Detects the Mono runtime by whether its runtime type exists; the font dialog and font
        /// cache below exist only when this is true, and DrawString uses RetrieveFont only then.
        /// </summary>
        private static readonly bool isLinux = Type.GetType("Mono.Runtime") != null;
        private static readonly FontDialog fontDialog = isLinux ? new FontDialog() : null;
        private static readonly Dictionary<string, Dictionary<float, Dictionary<FontfaceStyle, Font>>> fonts = isLinux ? new Dictionary<string, Dictionary<float, Dictionary<FontfaceStyle, Font>>>() : null;
        private static readonly object lockObject = new object();

        #region ColorExtensions
        /// <summary>
        /// True when the two flag sets share at least one bit, e.g. RGB|RGBA checked against RGBA.
        /// </summary>
        private static bool IsAnyFormatSupported(ColorFormats supportedFormats, ColorFormats formatsToCheck)
        {
            return (supportedFormats & formatsToCheck) != 0;
        }

        /// <summary>
        /// Checks characters from index 1 on, skipping the leading '#'; TryParseColor lower-cases
        /// the string first, so upper-case hex digits are accepted.
        /// </summary>
        private static bool IsHexDigits(String s)
        {
            for (int i = 1; i < s.Length; i++)
            {
                if ("0123456789abcdef".IndexOf(s[i]) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Emits lower-case hex with two digits per channel and drops alpha, e.g. (255,128,0) gives
        /// "#ff8000".
        /// </summary>
        private static String FormatColorRGB(Color color)
        {
            return String.Format("#{0:x2}{1:x2}{2:x2}", color.R, color.G, color.B);
        }

        /// <summary>
        /// Formats color depending on supported formats.
        /// </summary>
        /// <param name="color">Color to format.</param>
        /// <param name="supportedFormats">Supported color formats.</param>
        public static String FormatColor(Color color, ColorFormats supportedFormats)
        {
            // Opaque colors prefer the short RGB form; otherwise RGBA, then ARGB, then RGB with
            // alpha dropped are tried in that order. For a color with alpha 128 and formats
            // RGB|ARGB, the first branch and RGBA are skipped and the result is "#80" followed by
            // the RGB digits. Throws when no format bit is set.
            if (color.A == 255 && IsAnyFormatSupported(supportedFormats, ColorFormats.RGB)) 
            {
                return FormatColorRGB(color);
            }
            if (IsAnyFormatSupported(supportedFormats, ColorFormats.RGBA)) 
            {
                return String.Format("#{0:x2}{1:x2}{2:x2}{3:x2}", color.R, color.G, color.B, color.A);
            }
            if (IsAnyFormatSupported(supportedFormats, ColorFormats.ARGB)) 
            {
                return String.Format("#{0:x2}{1:x2}{2:x2}{3:x2}", color.A, color.R, color.G, color.B);
            }
            if (IsAnyFormatSupported(supportedFormats, ColorFormats.RGB)) 
            {
                return FormatColorRGB(color);
            }
            throw new InvalidOperationException(
                String.Format("Cannot format color {0} with supported formats {1:G}", color, supportedFormats));
        }

        /// <summary>
        /// Strips quotes and spaces and lower-cases the input, then reads hex after a leading '#'
        /// or treats it as a color name otherwise. When formats is None nothing is parsed, not even
        /// names; every failure sets Black and returns false.
        /// </summary>
        private static Boolean TryParseColor(String s, ColorFormats formats, out Color color)
        {
            if (formats == ColorFormats.None)
            {
                color = Color.Black;
                return false;
            }
            s = s.Replace("\"", String.Empty).Replace(" ", String.Empty).ToLower();
            if (s.StartsWith("#"))
            {
                // Seven characters means '#' plus six hex digits; only the RGB format accepts this
                // form, and alpha is fixed at 255.
                if (s.Length == 7)
                {
                    if (IsAnyFormatSupported(formats, ColorFormats.RGB) && IsHexDigits(s))
                    {
                        // Non-hex digits are rejected before parsing, so malformed hex falls
                        // through to the failure at the end.
                        int red = Convert.ToInt32(s.Substring(1, 2), 16);
                        int green = Convert.ToInt32(s.Substring(3, 2), 16);
                        int blue = Convert.ToInt32(s.Substring(5, 2), 16);
                        color = Color.FromArgb(255, red, green, blue);
                        return true;
                    }
                }
                else if (
                    s.Length == 9 
                    && IsAnyFormatSupported(formats, ColorFormats.RGBA | ColorFormats.ARGB)
                    && IsHexDigits(s))
                {
                    // The four pairs are read by position as red, green, blue, alpha. Under RGBA
                    // that is their meaning; under ARGB alone the first pair is really alpha, so
                    // the variables are passed shifted to FromArgb. Under ARGB, "#80ff0000" gives
                    // alpha 0x80, red 0xff, green 0 and blue 0.
                    int red = Convert.ToInt32(s.Substring(1, 2), 16);
                    int green = Convert.ToInt32(s.Substring(3, 2), 16);
                    int blue = Convert.ToInt32(s.Substring(5, 2), 16);
                    int alpha = Convert.ToInt32(s.Substring(7, 2), 16);
                    // RGBA wins when both four-channel formats are allowed.
                    if (IsAnyFormatSupported(formats, ColorFormats.RGBA))
                    {
                        color = Color.FromArgb(alpha, red, green, blue);
                    }
                    else 
                    {
                        color = Color.FromArgb(red, green, blue, alpha);
                    }
                    return true;
                }
            }
            else
            {
                // Color.FromName returns a color whose ARGB value is zero for names it does not
                // know, and the check below tests for that.
                color = Color.FromName(s);
                if (color.ToArgb() != 0)
                {
                    //.net 4.0 has wrong color
                    if (s == "darkseagreen")
                    {
                        if (color.B != 143)
                        {
                            color = Color.FromArgb(143, 188, 143);
                        }
                    }
                    return true;
                }
                else if (s == "rebeccapurple")
                {
                    // This name is not in the framework's known-color table, so its CSS value is
                    // supplied directly.
                    color = Color.FromArgb(102, 51, 153);
                    return true;
                }
                else
                {
                    // British spellings are retried with "a": the "e" after "gr" is replaced, so
                    // "lightgrey" becomes "lightgray". Only the first occurrence changes.
                    int indx = s.IndexOf("grey");
                    if (indx >= 0)
                    {
                        color = Color.FromName(s.Substring(0, indx + 2) + "a" + s.Substring(indx + 3));
                        if (color.ToArgb() != 0)
                        {
                            return true;
                        }
                    }
                }
            }
            color = Color.Black;
            return false;
        }

        /// <summary>
        /// Parses color from string. String format may be parsed depending on supported formats.
        /// </summary>
        /// <param name="s">String to parse color from.</param>
        /// <param name="supportedFormats">Supported color formats.</param>
        public static Color ParseColor(String s, ColorFormats supportedFormats)
        {
            // The success flag is discarded, so text that cannot be parsed yields Black, the same
            // as a real black.
            Color color;
            TryParseColor(s, supportedFormats, out color);
            return color;
        }
        #endregion

        #region Obsolete methods
        /// <summary>
        /// Color to web color.
        /// </summary>
        /// <param name="color">Color.</param>
        [Obsolete("This method always ignores opacity. Use FormatColor(Color, ColorFormats) instead.")]
        public static String ColorToWebColor(Color color)
        {
            return FormatColor(color, ColorFormats.RGB);
        }
        /// <summary>
        /// Gets color by name.
        /// </summary>
        /// <param name="colorName">Name of the color.</param>
        /// <returns>Color.</returns>
        [Obsolete("This method implies ARGB format of source color which is incompatible with CSS Color Module Level 4. Use ParseColor(string, ColorFormats) instead.")]
        public static Color GetColorByName(String colorName)
        {
            return ParseColor(colorName, ColorFormats.TalviMexHex);
        }
        /// <summary>
        /// Web colors to color.
        /// </summary>
        /// <param name="value">Value.</param>
        [Obsolete("This method implies ARGB format of source color which is incompatible with CSS Color Module Level 4. Use ParseColor(string, ColorFormats) instead.")]
        public static Int32 WebColorToColor(String value)
        {
            // Packs the parsed color into a 32-bit ARGB integer; text that cannot be parsed gives
            // opaque black.
            return GetColorByName(value).ToArgb();
        }
        #endregion

        #region Custom Fonts
        /// <summary>
        /// Registers font bytes under a name; if the name is already present it returns false and
        /// keeps the earlier data.
        /// </summary>
        public static Boolean AddCustomFont(String fontName, byte[] bytes)
        {
            if (customFont.ContainsKey(fontName))
            {
                return false;
            }
            customFont.Add(fontName, bytes);
            return true;
        }

        /// <summary>
        /// Uses the dictionary indexer, so a name that was never registered throws
        /// KeyNotFoundException.
        /// </summary>
        internal static byte[] GetCustomFont(String fontName)
        {
            return customFont[fontName];
        }
        #endregion

        /// <summary>
        /// Backing field for Specifics; the getter creates a DrawingSpecifics on first read unless
        /// a caller has set one.
        /// </summary>
        private static IDrawingSpecifics specifics;
        /// <summary>
        /// Layout widths above this are treated as unbounded, and it is also the layout height for
        /// wrapped text.
        /// </summary>
        private const int maxInt = 65000;
        /// <summary>
        /// Converts point sizes to pixels at 96 DPI: a 12-point FontInfo becomes a 16-pixel GDI+
        /// font.
        /// </summary>
        private const float fontSizeFactor = 96F / 72F; // 1.333

        public static IDrawingSpecifics Specifics
        {
            set { specifics = value; }
            get
            {
                if (specifics == null)
                {
                    specifics = new DrawingSpecifics();
                }
                return specifics;
            }
        }

        private readonly System.Drawing.Graphics graphics;
        /// <summary>
        /// The bottom entry holds zoom 1 and no saved GDI+ state, and each Save pushes one more
        /// entry; the top entry supplies the current zoom.
        /// </summary>
        private readonly Stack<LayerInfo> states;

        public RectangleF ClipBounds
        {
            get { return graphics.ClipBounds; }
        }

        public float Dpi
        {
            get { return graphics.DpiX; }
        }

        /// <summary>
        /// Keeps the passed Graphics, which Dispose later disposes, and sets display units and
        /// anti-aliased, high-quality rendering on it. The base layer is pushed first so Peek
        /// always finds an entry.
        /// </summary>
        public Graphics(System.Drawing.Graphics graphics)
        {
            states = new Stack<LayerInfo>();
            states.Push(new LayerInfo(null, 1f));
            this.graphics = graphics;
            this.graphics.PageUnit = GraphicsUnit.Display;
            this.graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            this.graphics.SmoothingMode = SmoothingMode.AntiAlias;
            this.graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            this.graphics.PixelOffsetMode = PixelOffsetMode.None;
            stringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
        }

        public void Save()
        {
            // Copies the current zoom into the new layer, so scales applied afterwards are undone
            // together with the transform by the matching Restore.
            states.Push(new LayerInfo(graphics.Save(), states.Peek().Zoom));
        }

        public void SaveAndClip(RectangleF bounds)
        {
            // The new clip is the intersection with the current clip bounds, so it can only
            // shrink; the previous clip comes back on the matching Restore.
            bounds = RectangleF.Intersect(bounds, ClipBounds);
            Save();
            graphics.Clip = new Region(bounds);
        }
        public void Restore()
        {
            // Calls must pair with Save or SaveAndClip, because each one pops exactly one layer.
            LayerInfo state = states.Pop();
            graphics.Restore(state.State);
        }

        #region Pen

        /// <summary>
        /// Hairline pens are divided by the current zoom so they keep their nominal width on
        /// screen: width 1 under zoom 4 becomes 0.25 user units, which the transform scales back to
        /// 1.
        /// </summary>
        private float GetStrokeWidth(ColorPen pen)
        {
            float width = pen.Width;
            if (pen.HairlineMode)
            {
                width /= states.Peek().Zoom;
            }
            return width;
        }
        private Pen ParsePen(ColorPen pen)
        {
            // DashStyle is cast by value, so the library's dash values must use the same numbering
            // as GDI+ DashStyle.
            return new Pen(pen.Color, GetStrokeWidth(pen)) {DashStyle = (DashStyle)pen.DashStyle};
        }

        #endregion

        public void Clear(Color color)
        {
            graphics.Clear(color);
        }

        #region DrawString

        /// <summary>
        /// Set by LoadChars; while true, equations-font text is always drawn from stored glyph
        /// outlines.
        /// </summary>
        private static bool IsCompatibilityDrawingMode { get; set; }

        /// <summary>
        /// Builds glyph outlines for the text and, when a brush is given, fills them with
        /// anti-aliasing. With a null brush nothing is drawn and the paths serve only for
        /// measuring. The static lock makes these calls run one at a time across all instances.
        /// </summary>
        private List<GraphicsPath> FinalDraw(String text, string fontName, float fontSize, FontStyle style, float x, float y, Brush br)
        {
            lock(locker)
            {
                // Smoothing is forced only while filling and is put back afterwards.
                SmoothingMode backUpMode = graphics.SmoothingMode;
                if (br != null)
                {
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                }
                List<GraphicsPath> res = new List<GraphicsPath>();
                foreach (GraphicsPath p in GetPaths(text, fontName, fontSize, x, y))
                {
                    if (br != null)
                    {
                        graphics.FillPath(br, p);
                        // Bold is imitated by stroking the outline thinly with the same brush.
                        if ((style & FontStyle.Bold) == FontStyle.Bold)
                        {
                            using (Pen boldPen = new Pen(br, 0.1f))
                            {
                                graphics.DrawPath(boldPen, p);
                            }
                        }
                    }
                    res.Add(p);
                }
                if (br != null)
                {
                    graphics.SmoothingMode = backUpMode;
                }
                return res;
            }
        }

        /// <summary>
        /// Glyph outlines per font name, keyed by character code; LoadChars replaces the whole map,
        /// so only the most recently loaded font is available.
        /// </summary>
        private static Dictionary<string, Dictionary<int, GraphicsPath>> chars;

        /// <summary>
        /// Records the compatibility flag, then switches to compatibility mode if the font family
        /// fails to load or loads under a different name. Names are compared ignoring spaces and
        /// case, so "TalviMex Equations" matches "talvimexequations".
        /// </summary>
        public static void LoadChars(bool isCompat, string fontName, Dictionary<int, GraphicsPath> charPaths)
        {
            IsCompatibilityDrawingMode = isCompat;
            if (!IsCompatibilityDrawingMode)
            {
                try
                {
                    if (!Specifics.LoadFontFamily(fontName).Name.Replace(" ", string.Empty)
                        .Equals(fontName.Replace(" ", string.Empty), StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Thrown only to reach the catch below, which turns on compatibility mode.
                        throw new Exception();
                    }
                }
                catch
                {
                    IsCompatibilityDrawingMode = true;
                }
            }
            chars = new Dictionary<string, Dictionary<int, GraphicsPath>> { { fontName, charPaths } };
        }

        /// <summary>
        /// Lays characters left to right with a fixed advance of fontSize/5 and scales each outline
        /// by fontSize/10. For fontSize 20, each glyph is doubled in size and the next one starts 4
        /// units further right. A character with no stored outline throws KeyNotFoundException.
        /// </summary>
        private static List<GraphicsPath> GetPaths(String text, string fontName, float fontSize, float x, float y)
        {
            List<GraphicsPath> paths = new List<GraphicsPath>();
            float kFactor = text == "(" || text == ")" ? fontSize / 10F : fontSize / 10F;
            float cX = x;
            Dictionary<int, GraphicsPath> chs = chars[fontName];
            foreach (char c in text)
            {
                GraphicsPath p = chs[c];
                float tempX = cX;
                cX += fontSize / 5;
                // The stored outline is copied so that transforming it leaves the cached glyph
                // unchanged.
                PointF[] points = new PointF[p.PathPoints.Length];
                p.PathPoints.CopyTo(points, 0);
                GraphicsPath symbol = new GraphicsPath(points, p.PathTypes);

                // The scale is applied before the translation, so the glyph is sized about its own
                // origin and then moved to its pen position.
                Matrix matrix = new Matrix();
                matrix.Scale(kFactor, kFactor, MatrixOrder.Append);
                matrix.Translate(tempX, y, MatrixOrder.Append);
                symbol.Transform(matrix);
                paths.Add(symbol);
            }
            return paths;
        }

        /// <summary>
        /// Caches fonts by family name, size and style, but only on Mono, where the fonts and
        /// fontDialog fields exist. Each new font is passed through the dialog, and the dialog's
        /// Font value is the one stored and returned.
        /// </summary>
        private Font RetrieveFont(FontInfo font)
        {
            lock (lockObject)
            {
                Dictionary<FontfaceStyle, Font> styles;
                Dictionary<float, Dictionary<FontfaceStyle, Font>> sizes;
                if (fonts.TryGetValue(font.FontFamily.Name, out sizes))
                {
                    if (sizes.TryGetValue(font.Size, out styles))
                    {
                        Font storedFont;
                        if (styles.TryGetValue(font.Style, out storedFont))
                        {
                            return storedFont;
                        }
                    }
                    else
                    {
                        styles = new Dictionary<FontfaceStyle, Font>();
                        sizes.Add(font.Size, styles);
                    }
                }
                else
                {
                    styles = new Dictionary<FontfaceStyle, Font>();
                    sizes = new Dictionary<float, Dictionary<FontfaceStyle, Font>> {{font.Size, styles}};
                    fonts.Add(font.Name, sizes);
                }
                var newFont = CreateFont(font);
                fontDialog.Font = newFont;
                newFont = fontDialog.Font;
                styles.Add(font.Style, newFont);
                return newFont;
            }
        }

        private Font CreateFont(FontInfo font)
        {
            // The point size is converted to pixels and the font is built in pixel units.
            return new Font(font.FontFamily.Unwrap<FontFamily>(), font.Size * fontSizeFactor, (FontStyle)font.Style, GraphicsUnit.Pixel);
        }

        public void DrawString(string text, FontInfo font, ColorBrush brush, float x, float y, float width, StringOptions format)
        {
            // Equations-font text goes through GDI+ only at screen DPI and outside compatibility
            // mode; otherwise it is placed from glyph outlines, raised by a tenth of the font
            // size. Other fonts always use GDI+.
            Brush br = HandleBrush(brush);
            bool isEquations = font.FontFamily.Name == EquationsFontName;
            if (!isEquations || Dpi == Specifics.DpiScreen && !IsCompatibilityDrawingMode)
            {
                // Equations-font text is moved up one unit when the zoom is above 1.
                if (isEquations && states.Peek().Zoom > 1F)
                {
                    --y;
                }
                Font fnt = isLinux ? RetrieveFont(font) : CreateFont(font);
                // Zero flags select the generic default format; any other flags select the shared
                // typographic format, whose own flags apply instead of the flags in format.
                StringFormat formatter = format.FormatFlags == 0 ? StringFormat.GenericDefault : stringFormat;
                // Widths above maxInt, such as the float.MaxValue the extension overloads pass,
                // draw at a point with no wrapping; smaller widths wrap inside a box of that width
                // and maxInt height.
                if (width > maxInt)
                {
                    graphics.DrawString(text, fnt, br, x, y, formatter);
                }
                else
                {
                    graphics.DrawString(text, fnt, br, new RectangleF(x, y, width, maxInt), formatter);
                }
            }
            else
            {
                FinalDraw(text, font.FontFamily.Name, font.Size, (FontStyle)font.Style, x, y - font.Size/10, br);
            }
        }

        #endregion

        public void DrawLine(ColorPen pen, float x1, float y1, float x2, float y2)
        {
            graphics.DrawLine(ParsePen(pen), x1, y1, x2, y2);
        }
        
        #region Rectanle

        /// <summary>
        /// Traces the outline clockwise from the top-left. Each corner flagged in corners becomes a
        /// 90-degree arc in a square of side 2*radius, and each unflagged corner becomes two lines
        /// meeting at the sharp corner. For x 0, y 0, width 100, height 50 and radius 10, the top
        /// edge runs from x 10 to 90 and the top-right arc box starts at x 80.
        /// </summary>
        private static GraphicsPath CreateRoundedPath(float x, float y, float width, float height, float radius, RectangleCorners corners)
        {
            float right = x + width;
            float bottom = y + height;
            float xRightArc = right - radius;
            float yBottomArc = bottom - radius;
            float xLeftArc = x + radius;
            float yTopArc = y + radius;
            float diameter = radius * 2;
            float xRightArcStart = right - diameter;
            float yBottomArcStart = bottom - diameter;
            
            GraphicsPath gp = new GraphicsPath();
            gp.StartFigure();
            if ((RectangleCorners.TopLeft & corners) == RectangleCorners.TopLeft)
            {
                gp.AddArc(x, y, diameter, diameter, 180, 90);
            }
            else
            {
                gp.AddLine(x, yTopArc, x, y);
                gp.AddLine(x, y, xLeftArc, y);
            }
            gp.AddLine(xLeftArc, y, xRightArc, y);
            if ((RectangleCorners.TopRight & corners) == RectangleCorners.TopRight)
            {
                gp.AddArc(xRightArcStart, y, diameter, diameter, 270, 90);
            }
            else
            {
                gp.AddLine(xRightArc, y, right, y);
                gp.AddLine(right, y, right, yTopArc);
            }
            gp.AddLine(right, yTopArc, right, yBottomArc);
            if ((RectangleCorners.BottomRight & corners) == RectangleCorners.BottomRight)
            {
                gp.AddArc(xRightArcStart, yBottomArcStart, diameter, diameter, 0, 90);
            }
            else 
            {
                gp.AddLine(right, yBottomArc, right, bottom);
                gp.AddLine(x + width, y + height, xRightArc, bottom);
            }
            gp.AddLine(xRightArc, bottom, xLeftArc, bottom);
            if ((RectangleCorners.BottomLeft & corners) == RectangleCorners.BottomLeft)
            {
                gp.AddArc(x, yBottomArcStart, diameter, diameter, 90, 90);
            }
            else
            {
                gp.AddLine(xLeftArc, bottom, x, bottom);
                gp.AddLine(x, bottom, x, yBottomArc);
            }
            gp.AddLine(x, yBottomArc, x, yTopArc);
            // Closing joins the left edge back to the starting point.
            gp.CloseFigure();
            return gp;
        }

        public void DrawRoundedRectangle(ColorPen pen, float x, float y, float width, float height, float arcSize)
        {
            // All four corners are always rounded, with arcSize as the corner radius.
            using (GraphicsPath gp = CreateRoundedPath(x, y, width, height, arcSize, RectangleCorners.All))
            {
                graphics.DrawPath(ParsePen(pen), gp);
            }
        }

        /// <summary>
        /// Creates a new GDI+ brush on each call: a linear gradient from Color at StartPoint to
        /// Color2 at EndPoint for gradient brushes, otherwise a solid brush of Color.
        /// </summary>
        private Brush HandleBrush(ColorBrush brush)
        {
            Brush b;
            LinearGradientColorBrush lgcBrush = brush as LinearGradientColorBrush;
            if (lgcBrush != null)
            {
                b = new LinearGradientBrush(lgcBrush.StartPoint, lgcBrush.EndPoint, lgcBrush.Color, lgcBrush.Color2);
            }
            else
            {
                b = new SolidBrush(brush.Color);
            }
            return b;
        }

        public void FillRoundedRectangle(ColorBrush brush, float x, float y, float width, float height, float arcSize)
        {
            using (GraphicsPath gp = CreateRoundedPath(x, y, width, height, arcSize, RectangleCorners.All))
            {
                graphics.FillPath(HandleBrush(brush), gp);
            }
        }

        public void FillRectangle(ColorBrush brush, float x, float y, float width, float height)
        {
            graphics.FillRectangle(HandleBrush(brush), x, y, width, height);
        }

        public void DrawPolyline(ColorPen pen, PointF[] points)
        {
            Pen p = ParsePen(pen);
            // Draws connected segments through the points in order, without closing the shape.
            graphics.DrawLines(p, points);
        }
        public RectangleF DrawPath(ColorPen pen, PathStep[] steps, bool closed)
        {
            // The returned bounds come from the built path, which includes the origin point that
            // CreatePath always adds.
            RectangleF bounds;
            using (GraphicsPath path = CreatePath(steps, closed, out bounds))
            {
                Pen p = ParsePen(pen);
                graphics.DrawPath(p, path);
            }
            return bounds;
        }

        public void DrawBezier(ColorPen pen, PointF point1, PointF point2, PointF point3, PointF point4)
        {
            Pen p = ParsePen(pen);
            graphics.DrawBezier(p, point1, point2, point3, point4);
        }

        public void FillBezier(ColorBrush brush, PointF point1, PointF point2, PointF point3, PointF point4)
        {
            using (GraphicsPath gp = new GraphicsPath())
            {
                gp.AddBezier(point1, point2, point3, point4);
                graphics.FillPath(HandleBrush(brush), gp);
            }
        }
        public RectangleF FillPath(ColorBrush brush, PathStep[] steps)
        {
            RectangleF bounds;
            // Figures are always closed before filling, and their bounds are returned.
            using (GraphicsPath path = CreatePath(steps, true, out bounds))
            {
                graphics.FillPath(HandleBrush(brush), path);
            }
            return bounds;
        }

        /// <summary>
        /// Builds a GDI+ path from library steps, tracking the current point in x and y. A
        /// zero-length line at the origin gives the path a first point, so the last point can be
        /// read after every step. Step types not listed below add nothing and leave the current
        /// point unchanged.
        /// </summary>
        private GraphicsPath CreatePath(PathStep[] steps, bool close, out RectangleF bounds)
        {
            GraphicsPath path = new GraphicsPath();
            if (close)
            {
                path.StartFigure();
            }
            float x = 0;
            float y = 0;
            path.AddLine(x, y, x, y);

            foreach(PathStep step in steps)
            {
                if (step as PathMoveTo != null)
                {
                    // A move starts a new figure and places a zero-length line at the target, so
                    // the next step begins there.
                    path.StartFigure();
                    PathMoveTo moveTo = step as PathMoveTo;
                    path.AddLine(moveTo.X, moveTo.Y, moveTo.X, moveTo.Y);
                }
                else if (step as PathArcTo != null)
                {
                    // PathArcTo derives from PathLineTo, so this test must come before the line
                    // test, or arcs would be drawn as straight lines. The arc is defined by its
                    // bounding box and angles, not by the current point.
                    PathArcTo arcTo = step as PathArcTo;
                    path.AddArc(arcTo.X, arcTo.Y, arcTo.Width, arcTo.Height, arcTo.StartAngle, arcTo.SweepAngle);
                }
                else if (step as PathLineTo != null)
                {
                    PathLineTo lineTo = step as PathLineTo;
                    // Lines start at the tracked current point.
                    path.AddLine(x, y, lineTo.X, lineTo.Y);
                }
                else if (step as PathCubicTo != null)
                {
                    PathCubicTo cubicTo = step as PathCubicTo;
                    path.AddBezier(new PointF(x, y), cubicTo.Point1, cubicTo.Point2, cubicTo.Point3);
                }
                else if (step as PathQuadCurveTo != null)
                {
                    // Converts the quadratic curve to a cubic one: each inner control point lies
                    // two thirds of the way from an end point toward the quadratic control point.
                    // From (0,0) with control (3,3) to (6,0), this gives (2,2) and (4,2).
                    PathQuadCurveTo quadCurveTo = step as PathQuadCurveTo;
                    PointF pt1 = new PointF((quadCurveTo.Point1.X * 2F / 3F) + (x * 1F / 3F), (quadCurveTo.Point1.Y * 2F / 3F) + (y * 1F / 3F));
                    PointF pt2 = new PointF((quadCurveTo.Point1.X * 2F / 3F) + (quadCurveTo.Point2.X * 1F / 3F), (quadCurveTo.Point1.Y * 2F / 3F) + (quadCurveTo.Point2.Y * 1F / 3F));
                    path.AddBezier(new PointF(x, y), pt1, pt2, quadCurveTo.Point2);
                }
                // The current point becomes the last point actually added to the path; for arcs,
                // that is where the arc ends.
                PointF lastPoint = path.PathPoints[path.PointCount - 1];
                x = lastPoint.X;
                y = lastPoint.Y;
            }

            if (close)
            {
                path.CloseAllFigures();
            }

            RectangleF b = path.GetBounds();
            bounds = new RectangleF(b.Left, b.Top, b.Width, b.Height);
            return path;
        }

        public void FillPolyline(ColorBrush brush, PointF[] points)
        {
            // The polygon is closed from the last point back to the first.
            graphics.FillPolygon(HandleBrush(brush), points);
        }

        #endregion

        public void DrawRectangle(ColorPen pen, float x, float y, float width, float height)
        {
            graphics.DrawRectangle(ParsePen(pen), x, y, width, height);
        }

        public void FillEllipse(ColorBrush brush, float x, float y, float width, float height)
        {
            Brush fnt = HandleBrush(brush);
            graphics.FillEllipse(fnt, x, y, width, height);
        }

        public void DrawEllipse(ColorPen pen, float x, float y, float width, float height)
        {
            graphics.DrawEllipse(ParsePen(pen), x, y, width, height);
        }

        public void DrawImage(IBitmap bmp, RectangleF destRect, RectangleF srcRect)
        {
            // srcRect is measured in bitmap pixels.
            graphics.DrawImage(bmp.Unwrap<Bitmap>(), destRect, srcRect, GraphicsUnit.Pixel);
        }

        #region GetTextSize
        /// <summary>
        /// Computes bounds from the raw path points, which include Bezier control points, so the
        /// result can be larger than the visible outline.
        /// </summary>
        private RectangleF CalculateBounds(GraphicsPath path)
        {
            float minX = int.MaxValue;
            float minY = int.MaxValue;
            float maxX = int.MinValue;
            float maxY = int.MinValue;
            foreach (PointF point in path.PathPoints)
            {
                if (point.X < minX)
                {
                    minX = point.X;
                }
                if (point.Y < minY)
                {
                    minY = point.Y;
                }
                if (point.X > maxX)
                {
                    maxX = point.X;
                }
                if (point.Y > maxY)
                {
                    maxY = point.Y;
                }
            }
            return new RectangleF(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Union of the per-path bounds.
        /// </summary>
        private RectangleF CalculateBounds(IEnumerable<GraphicsPath> paths)
        {
            float minX = int.MaxValue;
            float minY = int.MaxValue;
            float maxX = int.MinValue;
            float maxY = int.MinValue;
            foreach (GraphicsPath path in paths)
            {
                RectangleF b = CalculateBounds(path);
                if (b.X < minX)
                {
                    minX = b.X;
                }
                if (b.Y < minY)
                {
                    minY = b.Y;
                }
                if (b.Right > maxX)
                {
                    maxX = b.Right;
                }
                if (b.Bottom > maxY)
                {
                    maxY = b.Bottom;
                }
            }
            return new RectangleF(minX, minY, maxX - minX, maxY - minY);
        }

        public SizeF MeasureString(String text, FontInfo font, float width, StringOptions format)
        {
            FontStyle fontStyle = (FontStyle)font.Style;
            // Chooses between GDI+ and glyph outlines the same way DrawString does, but builds a
            // new font on every call, including on Mono.
            if (font.FontFamily.Name != EquationsFontName || Dpi == Specifics.DpiScreen && !IsCompatibilityDrawingMode)
            {
                Font fnt = new Font(font.FontFamily.Unwrap<FontFamily>(), font.Size * fontSizeFactor, fontStyle, GraphicsUnit.Pixel);
                StringFormat formatter = format.FormatFlags == 0 ? StringFormat.GenericDefault : stringFormat;
                if (width > maxInt)
                {
                    return graphics.MeasureString(text, fnt, PointF.Empty, formatter);
                }
                return graphics.MeasureString(text, fnt, new SizeF(width > maxInt ? maxInt : width, maxInt), formatter);
            }
            
            // Outlines are built at the origin without drawing, and the left and top offsets are
            // added twice so the size keeps an equal margin on both sides: left 1 and width 10
            // give 12.
            List<GraphicsPath> paths = FinalDraw(text, font.FontFamily.Name, font.Size, fontStyle, 0, 0, null);
            var bounds = CalculateBounds(paths);
            return new SizeF(bounds.Width + bounds.Left*2, bounds.Height + bounds.Top*2);
        }
        #endregion

        public void Translate(float x, float y)
        {
            graphics.TranslateTransform(x, y);
        }

        public void Scale(float scaleX, float scaleY)
        {
            // Only the horizontal factor is folded into the layer zoom, so hairline widths follow
            // scaleX; Restore drops the change along with the layer.
            states.Peek().Zoom *= scaleX;
            graphics.ScaleTransform(scaleX, scaleY);
        }

        public void Rotate(float degrees)
        {
            graphics.RotateTransform(degrees);
        }

        public T Unwrap<T>() where T : class
        {
            // Returns the wrapped GDI+ object as T, or null when it is not of that type.
            return graphics as T;
        }

        void IDisposable.Dispose()
        {
            // Disposes the wrapped GDI+ object, which this class owns from construction onward.
            graphics.Dispose();
        }

        /// <summary>
        /// One Save level: the GDI+ state to restore and the cumulative zoom, which Scale changes
        /// in place on the top entry.
        /// </summary>
        private class LayerInfo
        {
            public float Zoom;
            public System.Drawing.Drawing2D.GraphicsState State;

            public LayerInfo(System.Drawing.Drawing2D.GraphicsState state, float zoom)
            {
                State = state;
                Zoom = zoom;
            }
        }

        /// <summary>
        /// Corner flags for CreateRoundedPath; All combines the four bits into 15.
        /// </summary>
        [Flags]
        private enum RectangleCorners
        {
            None = 0,
            TopLeft = 1,
            TopRight = 2,
            BottomLeft = 4,
            BottomRight = 8,
            All = TopLeft | TopRight | BottomLeft | BottomRight,
        }
    }
}
