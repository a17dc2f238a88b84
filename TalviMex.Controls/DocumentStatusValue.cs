using System;

namespace TalviMex.Controls
{
    /// <summary>
    /// Every nonzero value includes bit 0x1 (ReadOnly), so Contains(ReadOnly) is true for all of
    /// them. None, EditingRestricted and Protected are the names the file reader uses for
    /// Editable, ReadOnly and Immutable.
    /// </summary>
    [Flags]
    public enum DocumentStatusValue {
        Editable = 0x0,
        ReadOnly = 0x1,
        Immutable = 0x3,
        MissingLicense = 0x5,
        OperationInProgress = 0x9,
        Calculation = 0x19,
        Opening = 0x29,
        Saving = 0x49,
        None = Editable,
        EditingRestricted = ReadOnly,
        Protected = Immutable
    }
}
