using TalviMex.Drawing;

namespace TalviMex.Controls {
    internal partial class LinesManager {
        private readonly TextRegion textRegion;

        /// <summary>
        /// Background of the first paragraph, painted behind the whole region in presentation
        /// mode; null otherwise.
        /// </summary>
        public ColorBrush GlobalBackgroundBrush { get; private set; }
    }
}
