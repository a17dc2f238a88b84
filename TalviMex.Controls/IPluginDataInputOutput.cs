using System.Collections.Generic;
using System.IO;
using TalviMex.Manager;
using TalviMex.Math;

namespace TalviMex.Controls
{
    /// <summary>
    /// A plug-in that reads initial definitions for a worksheet from a data stream, and writes
    /// the results of its evaluable regions to one.
    /// </summary>
    public interface IPluginDataInputOutput : IPlugin
    {
        void OpenInitialData(Stream stream, List<Definition> definitions, Store store);

        void SaveResultData(Stream stream, RegionsEnumerator regions, FileContext context);
    }
}
