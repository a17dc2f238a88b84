/*
 * Byte-sized two-state value telling whether the clipboard holds data; WorksheetStatus carries it.
 */
namespace TalviMex.Controls
{
    public enum ClipboardStatus : byte {
        Empty,
        HasData
    }
}
