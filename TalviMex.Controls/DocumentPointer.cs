/*
 * Tracks a grid-snapped cursor position on a Worksheet and handles its repainting, scrolling and
 * selection rectangle. SetLocation clamps negative coordinates, snaps the point through the
 * PhysicalLocation setter and copies it to Location. It also captures the current page's logical
 * offset in FullOffset. Invalidate and ScrollToCursor add FullOffset to the stored point to reach
 * worksheet coordinates. Because SetLocation overwrites CurrentLocation, GetRectangle only spans
 * an area once CurrentLocation is changed afterwards.
 */
using System.Collections.Generic;
using System.Drawing;
using TalviMex.Manager;

namespace TalviMex.Controls
{
    public class DocumentPointer
    {
        private readonly Worksheet doc;
        private Point physicalLocation;
        internal Point FullOffset;
        internal List<Rectangle> selectedBounds;

        internal bool AutoScrolling { get; set; }
        internal bool IsMouseDown { get; set; }

        public CursorAction CurrentAction { get; set; }
        public Point CurrentLocation { get; set; }
        public Point PhysicalLocation
        {
            get { return physicalLocation; }
            private set
            {
                // Both coordinates are snapped, and CurrentLocation is reset to the same point, so
                // any previous drag span collapses on every move.
                Point fixedLocation = new Point(doc.SnapToGrid(value.X), doc.SnapToGrid(value.Y));
                CurrentLocation = fixedLocation;
                physicalLocation = fixedLocation;
            }
        }

        public Point Location { get; private set; }
        public bool IsVisible { get { return !doc.HasCurrentRegion || !doc.CurrentRegion.Focused; } }

        internal DocumentPointer(Worksheet doc)
        {
            this.doc = doc;

            Location = Point.Empty;
            CurrentAction = CursorAction.None;
            AutoScrolling = true;
            IsMouseDown = false;
        }

        public void SetLocation(Point value)
        {
            // Repaints the old mark before it moves, using the old Location and FullOffset.
            if (!doc.HasCurrentRegion)
                Invalidate();

            // This compares the raw value with the snapped location, so an off-grid value that
            // snaps to the same cell still runs the full update.
            if (value == PhysicalLocation)
                return;

            if (value.X < 0)
                value.X = 0;

            if (value.Y < 0)
                value.Y = 0;

            PhysicalLocation = value;
            Location = PhysicalLocation;
            // The offset is taken from whichever page is current at this moment and is used by
            // later Invalidate and ScrollToCursor calls.
            FullOffset = doc.CurrentPage.LogicalOffset;

            doc.RefreshUI();

            if (!doc.HasCurrentRegion && AutoScrolling)
                ScrollToCursor();
        }

        /// <summary>
        /// When a pair is reversed, the larger value gets one extra unit. For example, x1=10, x2=4
        /// gives left 4 and width 7, but x1=4, x2=10 gives width 6.
        /// </summary>
        private static Rectangle NormalizeRectangle(int x1, int x2, int y1, int y2)
        {
            int left, right, top, bottom;

            if (x1 > x2)
            {
                left = x2;
                right = x1 + 1;
            }
            else
            {
                left = x1;
                right = x2;
            }

            if (y1 > y2)
            {
                top = y2;
                bottom = y1 + 1;
            }
            else
            {
                top = y1;
                bottom = y2;
            }

            return new Rectangle(left, top, right - left, bottom - top);
        }

        public void ScrollToCursor()
        {
            // call document requesting to visualize the cursor
            Rectangle rect = new Rectangle(PhysicalLocation.X + FullOffset.X, PhysicalLocation.Y + FullOffset.Y, doc.GridSize, doc.GridSize);
           
            doc.Scroll(ScrollBehavior.DocumentCursor, rect);
        }

        public Rectangle GetRectangle()
        {
            // With PhysicalLocation (20,20) and CurrentLocation (40,30), the rectangle is (24,24)
            // with size 16×6.
            return NormalizeRectangle(PhysicalLocation.X + 4, CurrentLocation.X, PhysicalLocation.Y + 4, CurrentLocation.Y);
        }

        public void Hide(bool handleSelection = true)
        {
            // Holding Ctrl keeps the current region selection when the pointer is hidden.
            if (handleSelection && !GlobalProfile.IsCtrlKeyPressed && doc.IsRegionsSelected())
                doc.SelectRegions(SelectionType.None);

            Invalidate();
        }

        public void Invalidate()
        {
            // The 9×9 area inflated by one on each side is repainted as 11×11, starting one unit
            // above and left of the offset location.
            Rectangle invalidate = new Rectangle(Location.X + FullOffset.X, Location.Y + FullOffset.Y, 9, 9);
            invalidate.Inflate(1, 1);

            doc.Invalidate(invalidate);
        }
    }
}
