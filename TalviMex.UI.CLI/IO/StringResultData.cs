/*
 * Captures a command's result as text. OpenResultDataStream hands out an in-memory stream, and
 * AcquireResultData requires that same MemoryStream, decoding its bytes into Result with the
 * configured encoding.
 */
using System.IO;
using System.Text;

namespace TalviMex.UI.CLI.IO
{
    /// <summary>
    /// Stores console command result in a string.
    /// </summary>
    public class StringResultData : IResultDataTarget
    {
        public readonly Encoding Encoding;
        public string Result { get; private set; }

        public StringResultData(Encoding encoding)
        {
            this.Encoding = encoding;
        }

        public Stream OpenResultDataStream()
        {
            return new MemoryStream();
        }

        public void AcquireResultData(Stream stream)
        {
            var data = ((MemoryStream)stream).ToArray();
            // Skips as many leading bytes as the encoding's preamble is long (3 for UTF-8 with a
            // BOM, 0 for an encoding without one), without checking what those bytes are.
            var shift = this.Encoding.GetPreamble().Length;
            this.Result = this.Encoding.GetString(data, shift, data.Length - shift);
        }
    }
}
