/*
 * Clipboard abstraction that tests formats, reads and writes data singly or as parallel arrays,
 * and exchanges regions with a worksheet.
 */
namespace TalviMex.Controls
{
    public interface IClipboardManager {
        bool ContainsAny { get; }

        bool Contains(params string[] formats);

        object GetData(string format);

        void SetData(object obj, string format);

        void SetData(object[] obj, string[] format);

        void GetRegions(Worksheet worksheet);

        void SetRegions(Worksheet worksheet);
    }
}
