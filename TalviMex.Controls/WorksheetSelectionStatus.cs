/*
 * Byte-sized worksheet selection states: in edit, selected, or none.
 */
namespace TalviMex.Controls
{
    public enum WorksheetSelectionStatus : byte {
        InEdit,
        Selected,
        None
    }
}
