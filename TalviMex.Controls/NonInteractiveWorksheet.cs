/*
 * A Worksheet with no display: it always reports focus and overrides every error and redraw hook
 * as empty, so a document can be held without a view.
 */
using System.Drawing;

using TalviMex.Manager;

namespace TalviMex.Controls
{
    public class NonInteractiveWorksheet : Worksheet
    {
        public override bool Focused => true;

        /// <summary>
        /// Passes through to the base with the given profile and presentation mode.
        /// </summary>
        public NonInteractiveWorksheet(SessionProfile sessionProfile, PresentationMode mode) : base(sessionProfile, mode) { }

        /// <summary>
        /// A worksheet of silent mode, over its runtime session.
        /// </summary>
        public NonInteractiveWorksheet(IRuntimeSessionProfile sessionProfile) : this((SessionProfile)sessionProfile, PresentationMode.Worksheet) { }

        public override void HideError() { }

        public override void Invalidate() { }

        public override void Invalidate(Rectangle rect) { }

        public override void ShowError(RegionEvaluable region, bool v) { }
    }
}
