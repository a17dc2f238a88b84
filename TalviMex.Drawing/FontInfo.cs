/*
 * Describes a font by name, size, style and family, and derives pixel metrics from it. FontMetrics
 * reads the family's em height, ascent and descent, plus per-name ratios from FontMetricsManager,
 * and scales them to a 96-DPI pixel height.
 */
using System.Drawing;

namespace TalviMex.Drawing {
    public class FontInfo {
        public string Name { get; set; }
        public float Size { get; set; }
        public int Height { get; set; }

        public IFontFamily FontFamily { get; private set; }

        public FontfaceStyle Style { get; private set; }

        /// <summary>
        /// Reuses the source font's family object rather than loading the family again by name.
        /// </summary>
        public FontInfo(FontInfo font, FontfaceStyle style)
            : this(font.FontFamily, font.Size, style) {
        }

        public FontInfo(string name, float size, FontfaceStyle style) {
            Name = name;
            Size = size;
            Style = style;
            // Truncates toward zero, so a size of 10.5 gives Height 10.
            Height = (int)size;
            FontFamily = Graphics.Specifics.LoadFontFamily(Name);
        }

        public FontInfo(IFontFamily family, float size, FontfaceStyle style) {
            Size = size;
            Height = (int)size;
            Style = style;
            FontFamily = family;
            Name = family.Name;
        }

        public FontMetrics GetMetrics() {
            return new FontMetrics(this);
        }
    }

    public class FontMetrics {
        private int EmHeight { get; }

        public float Height { get; }

        public float CellAscent { get; }

        public float CellDescent { get; }

        public float UnderlinePosition { get; }

        public float StrikethroughPosition { get; }

        public FontMetrics(FontInfo font) {
            FontMetricsInt fmInt = FontMetricsManager.GetMetrics(font.Name);

            EmHeight = font.FontFamily.GetEmHeight(font.Style);
            // Converts points to pixels at 96 DPI, so 12 pt gives 16.
            Height = font.Size * 96f / 72f;

            // Scales font design units to pixels: with EmHeight 2048 and Height 16 the ratio is
            // 0.0078125, so an ascent of 1854 units gives about 14.5.
            float heightRatio = Height / EmHeight;

            // The ratios multiply the pixel height directly; with ratios like Default's -0.1 and
            // 0.3 and a Height of 16, the results are -1.6 and 4.8.
            UnderlinePosition = Height * fmInt.UnderlinePosition;
            StrikethroughPosition = Height * fmInt.StrikethroughPosition;
            CellAscent = heightRatio * font.FontFamily.GetCellAscent(font.Style);
            CellDescent = heightRatio * font.FontFamily.GetCellDescent(font.Style);
        }
    }

    internal class FontMetricsInt {
        public static readonly FontMetricsInt Default = new FontMetricsInt(-0.1f, 0.3f);

        public float UnderlinePosition { get; }

        public float StrikethroughPosition { get; }

        public FontMetricsInt(float underlinePos, float strikethroughlinePos) {
            UnderlinePosition = underlinePos;
            StrikethroughPosition = strikethroughlinePos;
        }
    }
}
