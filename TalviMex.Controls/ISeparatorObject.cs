/*
 * Contract for a collapsible separator with top and single flags, a password and a label whose
 * region and bounds WorksheetSearch searches; CollapsedChanged uses a handler that may replace the
 * password, and CloneProtected returns another IDocumentObject.
 */
using System.Drawing;

namespace TalviMex.Controls
{
    public interface ISeparatorObject : IDocumentObject, IEvaluable {
        event AreaCollapseChangedEventHandler CollapsedChanged;

        bool Top { get; set; }

        bool Single { get; set; }

        bool Collapsed { get; }

        string Password { get; set; }

        string Label { get; set; }

        RectangleF LabelBounds { get; }

        RegionTranslatable LabelRegion { get; }

        void Collapse(bool collapsed);

        IDocumentObject CloneProtected();
    }
}
