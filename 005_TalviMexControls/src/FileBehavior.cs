using System;

namespace TalviMex.Controls
{
    /// <summary>
    /// These are single-bit values, so one file type can be used both to open and to save.
    /// </summary>
    [Flags]
    public enum FileBehavior {
        Open = 0x1,
        Save = 0x2,
        Update = 0x4,
        Undefined = 0x8
    }
}
