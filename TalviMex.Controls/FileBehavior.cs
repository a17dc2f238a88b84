using System;

namespace TalviMex.Controls
{
    /// <summary>
    /// Open, Save, Update and Undefined are single bits, so one file type can be used both to open
    /// and to save. OpenAndCalculate carries the Open bit and GenerateOutput the Save bit.
    /// </summary>
    [Flags]
    public enum FileBehavior {
        Open = 0x1,
        Save = 0x2,
        Update = 0x4,
        Undefined = 0x8,
        OpenAndCalculate = 0x11,
        GenerateOutput = 0x22,
        ShowExtension = 0x40
    }
}
