/*
 * Seven presentation modes with Auto as 0; IDocument exposes the current one as Mode.
 */
namespace TalviMex.Controls
{
    public enum PresentationMode {
        Auto,
        Worksheet,
        Document,
        Layout,
        Presentation,
        Note,
        View
    }
}
