/*
 * Mutable static colors with fixed RGB defaults, all opaque because the three-argument
 * Color.FromArgb sets alpha to 255. The DrawingSpecifics constructor replaces all twelve with
 * SystemColors values, and SystemColorBrushes uses whatever Info and ControlText hold when it
 * initializes.
 */
using System.Drawing;

namespace TalviMex.Drawing
{
    /// <summary>
    /// Represents colors that come from the system palette and which would be used on current platform
    /// </summary>
    public class SystemSpecificColors
    {
        public static Color WindowText = Color.FromArgb(0, 0, 0);
        public static Color HighlightText = Color.FromArgb(255, 255, 255);
        public static Color Window = Color.FromArgb(255, 255, 255);
        public static Color Highlight = Color.FromArgb(0, 120, 215);
        public static Color Info = Color.FromArgb(255, 255, 225);
        public static Color InfoText = Color.FromArgb(0, 0, 0);
        public static Color ButtonShadow = Color.FromArgb(160, 160, 160);
        public static Color Control = Color.FromArgb(240, 240, 240);
        public static Color ControlLight = Color.FromArgb(227, 227, 227);
        public static Color ControlLightLight = Color.FromArgb(255, 255, 255);
        public static Color ControlText = Color.FromArgb(0, 0, 0);
        public static Color InactiveCaption= Color.FromArgb(255, 255, 255);
    }
}
