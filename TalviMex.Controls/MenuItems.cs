/*
 * Fourteen standard menu commands numbered 0 to 13, from New through Redo.
 */
namespace TalviMex.Controls
{
    public enum MenuItems
    {
        New,
        Open,
        SaveAs,
        Insert,
        Examples,
        About,
        Eval,
        Delete,
        SelectAll,
        Cut,
        Copy,
        Paste,
        Undo,
        Redo
    }
}
