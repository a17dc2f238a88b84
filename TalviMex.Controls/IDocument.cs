/*
 * Contract for a document view over objects of type T: presentation mode, content, scroll and view
 * sizes, focus, grid and page flags, pointer, status, meta context, page model and an objects
 * manager typed on the same T, plus calls to refresh the UI, hide an error and update scroll bars.
 */
using System.Drawing;
using TalviMex.Manager;

namespace TalviMex.Controls
{
    public interface IDocument<T> where T : IDocumentObject {
        PresentationMode Mode { get; }

        Size ContentSize { get; set; }

        Size ScrollSize { get; set; }

        Size Size { get; }

        SessionProfile SessionProfile { get; }

        bool Focused { get; }

        bool DrawGrid { get; }

        bool MultiplePages { get; }

        DocumentPointer Pointer { get; }

        DocumentStatus Status { get; }

        MetaContext MetaContext { get; }

        PageModel PageModel { get; }

        IObjectsManager<T> ObjectsManager { get; }

        void RefreshUI();

        void HideError();

        void UpdateScrollBars();
    }
}
