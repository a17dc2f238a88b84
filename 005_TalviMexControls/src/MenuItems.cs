namespace TalviMex.Controls
{
    /// <summary>
    /// These are built-in menu commands, numbered in the order listed from 0.
    /// </summary>
    public enum MenuItems
    {
        NewFile,
        OpenFile,
        SaveFile,
        Insert,
        OpenExample,
        AboutDialog,
        Recalculate,
        Delete,
        SelectAll,
        Cut,
        Copy,
        Paste,
        Undo,
        Redo
    }
}
