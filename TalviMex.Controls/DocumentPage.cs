using System.Drawing;

namespace TalviMex.Controls
{
    /// <summary>
    /// Holds one page's geometry. Everything is fixed at construction and ActiveBounds is derived
    /// from InnerBounds.
    /// </summary>
    public class DocumentPage
    {
        public int Index { get; private set; }

        public int ContentWidth { get; private set; }
        public Rectangle InnerBounds { get; private set; }
        public Rectangle OuterBounds { get; private set; }
        public bool IsVisible { get; private set; }
        public bool StaticSize { get; private set; }

        /* The page's "active" bounds may be smaller than the entire page since some users
         * don't want to type in the area where headers and footers are printed. Those areas
         * are "inactive". Below the inactive bounds are changed and ActiveBounds is
         * recalculated whenever needed. For this reason only query ActiveBounds and never
         * try to set it manually.
         */
        public int InactiveBottom { get; private set; }
        public Rectangle ActiveBounds { get; private set; }

        public Point LogicalOffset { get; private set; }  // offset excluding the scrollbar
        public Point PhysicalOffset { get; private set; } // offset including the scrollbar

        public DocumentPage() : this(0, Rectangle.Empty, Rectangle.Empty, false, 0, Point.Empty, Point.Empty, 0, false) { }

        public DocumentPage(int index, Rectangle innerBounds, Rectangle outerBounds, 
            bool isVisible, int inactiveBottom, Point logicalOffset, Point physicalOffset, int contentWidth, bool staticSize)
        {
            Index = index;
            ContentWidth = contentWidth;
            InnerBounds = innerBounds;
            OuterBounds = outerBounds;
            IsVisible = isVisible;
            InactiveBottom = inactiveBottom;
            // Only the bottom is trimmed. For example, inner height 1000 with InactiveBottom 50
            // gives an active height of 950 at the same top.
            ActiveBounds = new Rectangle(InnerBounds.Left, InnerBounds.Top, InnerBounds.Width, InnerBounds.Height - InactiveBottom);
            LogicalOffset=logicalOffset;
            PhysicalOffset = physicalOffset;
            StaticSize = staticSize;
        }

        // Assumes location is in logical coordinates
        public bool Contains(Point value, bool multiColumnPages)
        {
            // Point is a value type, so the offset changes only the local copy.
            value.Offset(LogicalOffset);
            // Bottom is exclusive, so a point on Bottom - 1 is inside and a point on Bottom is
            // outside.
            if (ActiveBounds.Y > value.Y || (ActiveBounds.Bottom - 1) < value.Y)
                return false;

            // With single-column pages only the vertical range is checked. With multiple columns a
            // point left of the page is excluded, but the right edge is not checked.
            if (!multiColumnPages)
                return true;

            if (ActiveBounds.X > value.X)
                return false;

            return true;
        }
    }
}
