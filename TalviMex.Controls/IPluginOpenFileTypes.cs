/*
 * Plugin contract adding an open method that takes a stream, a list of region lists and a file
 * context, returning a bool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalviMex.Manager;

namespace TalviMex.Controls
{
    public interface IPluginOpenFileTypes : IPluginHandleFileTypes, IPlugin, IDisposable {
        bool OpenFileType(Stream stream, List<RegionsList> regionsLists, FileContext context);
    }
}
