/*
 * Combinable single-bit flags, 0x1 to 0x100, for a menu button's enabling rules and execution
 * options.
 */
using System;

namespace TalviMex.Controls
{
    [Flags]
    public enum MenuButtonBehavior {
        AlwaysEnabled = 0x1,
        DisableWhenInsideRegion = 0x2,
        DisableWhenOutsideRegion = 0x4,
        DisableWhenNoSelection = 0x8,
        DocumentModeOnly = 0x10,
        SingleExecutionForAll = 0x20,
        Immediate = 0x40,
        DialogButton = 0x80,
        IsActiveOnChange = 0x100
    }
}
