/*
 * Snapshots a text region's markup, selection, cursor and custom width for undo, and writes them
 * back onto a region. Apply restores the markup first, rebuilds the plain text from it, then
 * copies selection, cursor, width, location, border and focus before relaying out and repainting.
 * Equals decides whether two snapshots differ enough to count as separate steps.
 */
namespace TalviMex.Controls
{
    partial class TextRegion
    {
        private partial class HistoryStepTextRegion : HistoryStepBase
        {
            public HistoryStepTextRegion(TextRegion region) : base(region)
            {
                this.Xml = region.Xml;
                this.SelectionRange = new int[2];
                // SelectionRange is copied element by element, so the step does not share the
                // region's array.
                for (int i = 1; i >= 0; i--)
                    this.SelectionRange[i] = region.SelectionRange[i];
                this.CursorPosition = region.CursorPosition;
                this.CustomWidth = region.CustomWidth;
            }

            public override void Apply(RegionBase region)
            {
                var textRegion = region as TextRegion;
                textRegion.Xml = this.Xml;
                // The plain text is rebuilt from the restored markup so that text and markup
                // describe the same content.
                textRegion.text = (new TextIterator(this.Xml)).Proceed(textRegion.SessionProfile).Text;
                for (int i = 1; i >= 0; i--)
                    textRegion.SelectionRange[i] = this.SelectionRange[i];
                textRegion.CursorPosition = this.CursorPosition;
                textRegion.CustomWidth = this.CustomWidth;
                region.Location = this.Location;
                region.Border = this.Border;
                region.Focused = this.Focused;
                // PrePainter runs only after every field is restored, so the layout uses the
                // restored markup and width; Invalidate then repaints.
                region.PrePainter();
                region.Invalidate();
            }

            public override bool Equals(object obj)
            {
                var other = obj as HistoryStepTextRegion;
                if (other == null)
                    return false;
                // Equality ignores cursor and selection, so moving the caret alone does not count
                // as a separate step.
                if (other.Location != this.Location || other.Border != this.Border || other.Xml != this.Xml || other.CustomWidth != this.CustomWidth)
                    return false;
                return true;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
    }
}
