/*
 * Byte-sized selection kinds: by rectangle, all, or none.
 */
namespace TalviMex.Controls
{
    public enum SelectionType : byte {
        ByRectangle,
        All,
        None
    }
}
