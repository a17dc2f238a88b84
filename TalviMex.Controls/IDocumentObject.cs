/*
 * Contract every document object meets: size, location, focus, selection and activation state, a
 * write-only meta context, a settable collapsed height and per-page offsets.
 */
using System.Drawing;
using TalviMex.Manager;

namespace TalviMex.Controls
{
    public interface IDocumentObject {
        Size Size { get; }

        Point Location { get; }

        bool Focused { get; }

        bool Selected { get; }

        bool IsActivated { get; }

        ContextVariables CurrentMetaContext { set; }

        int CurrentCollapsedHeight { get; set; }

        ParallelList<Point> CurrentPageOffsets { get; }
    }
}
