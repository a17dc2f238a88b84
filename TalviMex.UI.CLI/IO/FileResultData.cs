/*
 * Directs a command's result into a file. OpenResultDataStream creates any missing parent
 * directory and opens the file for writing, truncating an existing one. AcquireResultData ignores
 * the stream it is given and only sets IsSaved.
 */
using System.IO;

namespace TalviMex.UI.CLI.IO
{
    /// <summary>
    /// Stores console command result in a file.
    /// </summary>
    public class FileResultData : IResultDataTarget
    {
        public readonly string FilePath;

        public bool IsSaved { get; private set; }

        public FileResultData(string filePath)
        {
            this.FilePath = filePath;
        }

        public Stream OpenResultDataStream()
        {
            var dir = Path.GetDirectoryName(FilePath);
            if(!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }

            return File.Open(FilePath, FileMode.Create, FileAccess.Write);
        }

        public void AcquireResultData(Stream stream)
        {
            this.IsSaved = true;
        }
    }
}
