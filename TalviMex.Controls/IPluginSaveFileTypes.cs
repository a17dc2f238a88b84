/*
 * Plugin contract adding a save method over a stream, a regions manager and a file context.
 */
using System;
using System.IO;
using TalviMex.Manager;

namespace TalviMex.Controls
{
    public interface IPluginSaveFileTypes : IPluginHandleFileTypes, IPlugin, IDisposable {
        bool SaveFileType(Stream stream, RegionsManager manager, FileContext context);
    }
}
