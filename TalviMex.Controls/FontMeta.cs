/*
 * Bundles the font, derived pen and brushes, and block layout values (line height, indent,
 * padding, margins, alignment, link target) that one run of styled text carries into line layout.
 * The constructor takes the underline flag out of the style and builds the font from the bold and
 * italic bits alone. It reads the font metrics last, after the font exists.
 */
using System.Drawing;

using TalviMex.Drawing;

namespace TalviMex.Controls {
    public partial class FontMeta {
        public FontInfo Font { get; }
        public FontMetrics Metrics { get; }
        public bool Underline { get; }
        public float LineHeight { get; }
        public float TextIndent { get; }
        public float PaddingLeft { get; }
        public float PaddingRight { get; }
        public float MarginTop { get; }
        public float MarginBottom { get; }
        public LineAlignment TextAlignment { get; }
        public string Href { get; }
        public bool IsSizeDefined { get; set; }
        public bool IsColorDefined { get; set; }
        public bool IsBackgroundColorDefined { get; set; }

        public FontMeta(string face, float size, FontfaceStyle style, Color color, Color bgColor, float lineHeight, LineAlignment textAlignment,
            float textIndent, float paddingLeft, float paddingRight, float marginTop, float marginBottom, string href) {
			// Underline is kept as its own flag, and the mask on the next line stops FontInfo from
			// ever receiving the underline bit.
			Underline = (style & FontfaceStyle.Underline) == FontfaceStyle.Underline;
            Font = new FontInfo(face, size, style & (FontfaceStyle.Bold | FontfaceStyle.Italic));
			// A background brush is made only for a non-empty colour whose ARGB differs from
			// white; white or empty leaves it null.
			BackgroundBrush = (!bgColor.IsEmpty && bgColor.ToArgb() != Color.White.ToArgb()) ? new ColorBrush(bgColor) : null;
            // Pen width scales with font size, so a 12-unit font gets a 1.2-wide pen.
            Pen = new ColorPen(color, size / 10.0f);
            Brush = new ColorBrush(color);
            LineHeight = lineHeight;
            TextIndent = textIndent;
            PaddingLeft = paddingLeft;
            PaddingRight = paddingRight;
            MarginTop = marginTop;
            MarginBottom = marginBottom;
            TextAlignment = textAlignment;
            Href = href;
            Metrics = Font.GetMetrics();
        }
    }
}
