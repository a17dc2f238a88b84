/*
 * Mouse handling: drag selection, width resizing by the grip, double-press selection and opening
 * links in read-only mode. tw holds the position under the last press (and is reset after each
 * command), and it is the anchor a drag selects from. NormalizeSelection widens a range to the
 * bounds of the segments reported by the text enumerator. dblclick.Enabled is switched on by a
 * press and checked by the next one to detect a second press.
 */
using TalviMex.Manager;
using System;
using System.Drawing;

namespace TalviMex.Controls
{
    partial class TextRegion
    {
        /// <summary>
        /// Walks the segments in order with a running offset, moving the start down to its segment
        /// start and the end up to its segment end. For example, with segments of lengths 5, 1 and
        /// 4, [2,3] becomes [0,5]. With getPrevious, a start on a boundary joins the earlier
        /// segment, so [7,7] becomes [6,10]. A segment reporting UseNext replaces the range with
        /// the following segment.
        /// </summary>
        private void NormalizeSelection(bool getPrevious)
        {
            if (this.SelectionRange[0] == -1 && this.SelectionRange[1] == -1)
                return;
            var currentOffset = 0;
            var nextPositionFound = false;

            // start from current offset

            foreach (LineEntry line in GetLines())
            {
                var enumerator = line.GetTextEnumerator();
                while (enumerator.MoveNext())
                {
                    if (nextPositionFound)
                    {
                        this.SelectionRange[0] = currentOffset;
                        this.SelectionRange[1] = currentOffset + enumerator.Current;
                        return;
                    }

                    if ((getPrevious ? this.SelectionRange[0] <= currentOffset + enumerator.Current : this.SelectionRange[0] < currentOffset + enumerator.Current) && this.SelectionRange[0] > currentOffset)
                        this.SelectionRange[0] = currentOffset;
                    if (this.SelectionRange[1] <= currentOffset + enumerator.Current && this.SelectionRange[1] > currentOffset)
                    {
                        this.SelectionRange[1] = currentOffset + enumerator.Current;
                        nextPositionFound = getPrevious && enumerator.UseNext;
                        if (!nextPositionFound)
                            return;
                    }

                    currentOffset += enumerator.Current;
                }
            }
        }

        public override void OnMouseMove(MouseEventOptions e)
        {
            if (sizeChanging)
            {
                // sizeStart is the press x minus the width at press time. For example, a press at
                // 300 with width 250 gives 50, and moving to 320 sets the width to 270.
                CustomWidth = (int)e.X - sizeStart;
                PrePainter();
                Invalidate();
                return;
            }

            if (!this.isclicked)
                return;

            // Moves within 2 px of the press point do not start a selection.
            if (e.X >= X - 2 && e.X <= X + 2 && e.Y >= Y - 2 && e.Y <= Y + 2)
                return;

            this.CursorPosition = this.MousePlaceByPoint(e.X, e.Y);
            // The selection spans from the anchor to the new position in whichever order they
            // fall.
            if (this.CursorPosition >= this.tw)
            {
                this.SelectionRange[0] = this.tw;
                this.SelectionRange[1] = this.CursorPosition;
            }
            else
            {
                this.SelectionRange[0] = this.CursorPosition;
                this.SelectionRange[1] = this.tw;
            }

            NormalizeSelection(false);
            Invalidate();
        }

        public override void OnMouseDown(MouseEventOptions e)
        {
            // A press on the grip while dblclick is still enabled sets the custom width back to 0,
            // which is automatic width. Any other press on the grip starts resizing.
            if (!this.FixedLayout && IsResizingSupported && GetResizerRect().Contains(e.Location))
            {
                if (this.dblclick.Enabled)
                {
                    this.dblclick.Enabled = false;

                    CustomWidth = 0;
                    PrePainter();
                }
                else
                {
                    sizeChanging = true;
                    sizeStart = (int)e.X - Size.Width;
                    this.dblclick.Enabled = true;
                }

                base.OnMouseDown(e);
                return;
            }

            bool needInvalidate = false;
            this.tw = this.MousePlaceByPoint(e.X, e.Y);

            // A right press inside the current selection keeps both selection and cursor
            // unchanged.
            if (this.Focused && e.Button == MouseInputButtons.RightKey && this.tw >= this.SelectionRange[0] && this.tw <= this.SelectionRange[1])
            {
                Invalidate();
                return;
            }

            if (this.SelectionRange[0] != -1 || this.SelectionRange[1] != -1)
            {
                needInvalidate = true;
            }

            this.isclicked = true;
            this.X = e.X;
            this.Y = e.Y;

            this.SelectionRange[0] = this.SelectionRange[1] = -1;

            // A second press on the caret's own position turns into an empty range there, which
            // NormalizeSelection(true) widens to the segment under it.
            if (this.dblclick.Enabled && this.CursorPosition >= 0 && this.tw == this.CursorPosition)
            {
                needInvalidate = true;
                this.dblclick.Enabled = false;
                this.SelectionRange = new int[] { this.tw, this.tw };
            }

            NormalizeSelection(true);
            this.dblclick.Enabled = true;

            base.OnMouseDown(e);

            // The caret moves after the base handler has run, and the setter ignores the value if
            // the region is not focused.
            if (this.CursorPosition != this.tw || needInvalidate)
            {
                this.CursorPosition = this.tw;
                Invalidate();
            }
        }

        public override void OnMouseUp(MouseEventOptions e)
        {
            this.isclicked = false;

            if (sizeChanging)
            {
                // A resize is recorded as one "size" history step when the button is released, not
                // on every move.
                CreateHistoryStep("size");
                sizeChanging = false;
            }

            // Links open only in read-only mode, on a left click that selected nothing; the app
            // scheme goes to the custom handler when one is set.
            if (readOnly && !string.IsNullOrEmpty(this.Link) && e.Button == MouseInputButtons.LeftKey && this.SelectionRange[0] == this.SelectionRange[1])
            {
                Uri uri;
                // Only absolute URIs are opened; anything else is ignored.
                if (Uri.TryCreate(this.Link, UriKind.Absolute, out uri))
                {
                    if (uri.Scheme == "app" && OnCustomUriCall != null)
                    {
                        OnCustomUriCall(uri);
                    }
                    else
                        SessionsManager.Current.OpenUrl(uri);
                }
            }
        }
    }
}
