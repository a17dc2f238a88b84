using TalviMex.Drawing;

namespace TalviMex.Controls {
    public partial class FontMeta {
        // Text colour.
        public ColorBrush Brush { get; }
        // Underline pen in the text colour.
        public ColorPen Pen { get; }
        // Null for no background, or a white one.
        public ColorBrush BackgroundBrush { get; }
    }
}
