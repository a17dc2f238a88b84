/*
 * Plugin contract listing the FileType entries the plugin handles.
 */
using System;
using TalviMex.Manager;

namespace TalviMex.Controls
{
    public interface IPluginHandleFileTypes : IPlugin, IDisposable {
        FileType[] FileTypesHandled { get; }
    }
}
