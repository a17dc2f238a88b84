/*
 * Scroll requests: to a cursor, by page, to home or end, reset, and large or small steps in four
 * directions.
 */
namespace TalviMex.Controls
{
    public enum ScrollBehavior {
        DocumentCursor,
        RegionCursor,
        PageUp,
        PageDown,
        Home,
        End,
        Reset,
        Left,
        Right,
        Down,
        Up,
        SmallLeft,
        SmallRight,
        SmallDown,
        SmallUp
    }
}
