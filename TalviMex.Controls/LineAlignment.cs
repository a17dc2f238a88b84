/*
 * Text alignment choices: left, right, center and justify; IRegionFormatableExtended sets one.
 */
namespace TalviMex.Controls
{
    public enum LineAlignment {
        Left,
        Right,
        Center,
        Justify
    }
}
