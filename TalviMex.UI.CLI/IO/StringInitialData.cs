/*
 * Supplies initial data from an in-memory string, turned into bytes with the given encoding.
 */
using System.IO;
using System.Text;

namespace TalviMex.UI.CLI.IO
{
    public class StringInitialData : IInitialDataSource
    {
        public readonly string Data;
        public readonly Encoding Encoding;

        public StringInitialData(string data, Encoding encoding)
        {
            Data = data;
            Encoding = encoding;
        }

        public System.IO.Stream OpenInitialDataStream()
        {
            // Each call encodes the whole string again, so every call returns a new stream that
            // starts at position zero.
            return new MemoryStream(Encoding.GetBytes(Data));
        }
    }
}
