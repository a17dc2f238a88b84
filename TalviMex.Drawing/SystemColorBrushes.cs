/*
 * Shared static brushes for the Info and ControlText colors, created when this class initializes.
 */
namespace TalviMex.Drawing
{
    public class SystemColorBrushes
    {
        public static ColorBrush Info = new ColorBrush(SystemSpecificColors.Info);
        public static ColorBrush ControlText = new ColorBrush(SystemSpecificColors.ControlText);
    }
}
