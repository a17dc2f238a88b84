/*
 * Byte-sized kinds of selection inside a region; WorksheetStatus stores one as InCtrlSelection.
 */
namespace TalviMex.Controls
{
    public enum RegionSelectionStatus : byte {
        None,
        Text,
        Variable,
        Constant,
        MathExpression,
        Fragment,
        InProcess
    }
}
