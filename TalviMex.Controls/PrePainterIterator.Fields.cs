namespace TalviMex.Controls
{
    using TalviMex.Drawing;

    internal partial class PrePainterIterator
    {
        private readonly TextRegion textRegion;
        private readonly IGraphics graphics;
        // Receives the laid-out lines and words.
        private readonly LinesManager data;
        // Widest line so far, and the x where the next word goes on the current line.
        private float Xmax;
        private float Xcur;
        // Extra field-code positions of the text laid out so far.
        private int fieldsCorrection;

        /// <summary>
        /// Width of the region after layout, margins included.
        /// </summary>
        public float Width { get; private set; }
    }
}
