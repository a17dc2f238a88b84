/*
 * Plugin contract for a custom region type: its tag name and Type, menu buttons and clipboard
 * formats, and a factory creating a new region for a session.
 */
using System;
using TalviMex.Manager;

namespace TalviMex.Controls
{
    public interface IPluginCustomRegion : IPlugin, IDisposable {
        string TagName { get; }

        Type RegionType { get; }

        MenuButton[] GetMenuItems(SessionProfile sessionProfile);

        string[] SupportedClipboardFormats { get; }

        RegionBase CreateNew(SessionProfile sessionProfile);
    }
}
