/*
 * Supplies initial data by opening the file at the stored path as a read-only stream.
 */
using System.IO;

namespace TalviMex.UI.CLI.IO
{
    public class FileInitialData : IInitialDataSource
    {
        public readonly string FilePath;

        public FileInitialData(string filePath)
        {
            FilePath = filePath;
        }

        public System.IO.Stream OpenInitialDataStream()
        {
            return File.Open(FilePath, FileMode.Open, FileAccess.Read);
        }
    }
}
