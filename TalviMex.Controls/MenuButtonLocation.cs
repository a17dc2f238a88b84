/*
 * Combinable single-bit flags naming where a menu button appears, from Auto to the format toolbar.
 */
using System;

namespace TalviMex.Controls
{
    [Flags]
    public enum MenuButtonLocation {
        Auto = 0x1,
        FileMenu = 0x2,
        ViewMenu = 0x4,
        ToolsMenu = 0x8,
        HelpMenu = 0x10,
        ContextMenu = 0x20,
        FormatToolbar = 0x40
    }
}
