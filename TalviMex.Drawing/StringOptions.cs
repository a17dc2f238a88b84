/*
 * Holds the text layout flags passed to MeasureString and DrawString. Both static presets are
 * shared, mutable instances, so assigning their FormatFlags changes them for every caller.
 */
namespace TalviMex.Drawing
{
    public class StringOptions
    {
        public StringOptionsFlags FormatFlags;

        public StringOptions()
        {
        }

        /// <summary>
        /// This preset lacks MeasureTrailingSpaces, so SvgGraphics.DrawString does not apply its
        /// position shift to it.
        /// </summary>
        public static StringOptions GenericTypographic = new StringOptions()
         {
             FormatFlags = StringOptionsFlags.FitBlackBox |
                           StringOptionsFlags.LineLimit |
                           StringOptionsFlags.NoClip,
         };

        public static StringOptions GenericDefault = new StringOptions()
        {
            FormatFlags = 0,
        };
    }
}
