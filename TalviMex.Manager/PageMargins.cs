/*
 * Four integer margins with a copy constructor and value equality, so separate instances with
 * equal sides compare equal and hash alike.
 */
namespace TalviMex.Manager
{
    /// <summary>
    /// Page margins; equal when all four sides are equal.
    /// </summary>
    public class PageMargins
    {
        public int Left { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }
        public int Bottom { get; set; }

        public PageMargins(int left, int right, int top, int bottom)
        {
            this.Left = left;
            this.Right = right;
            this.Top = top;
            this.Bottom = bottom;
        }

        public PageMargins(PageMargins margins) : this(margins.Left, margins.Right, margins.Top, margins.Bottom)
        {
        }

        public override bool Equals(object obj)
        {
            PageMargins margins = obj as PageMargins;
            return margins != null && margins.Left == Left && margins.Right == Right && margins.Top == Top && margins.Bottom == Bottom;
        }

        public override int GetHashCode()
        {
            // Sides are shifted 8 bits apart: Left 10, Right 10, Top 0 and Bottom 0 give 10 ^ 2560
            // = 2570. Values over 255 overlap the next side's bits.
            return Left ^ (Right << 8) ^ (Top << 16) ^ (Bottom << 24);
        }
    }
}
