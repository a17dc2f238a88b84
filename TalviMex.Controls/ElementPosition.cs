/*
 * Positions Top, Right and Left numbered as distinct powers of two: 1, 2 and 4.
 */
namespace TalviMex.Controls
{
    public enum ElementPosition {
        Top = 1,
        Right = 2,
        Left = 4
    }
}
