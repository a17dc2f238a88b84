using System.Drawing;

namespace TalviMex.Controls
{
    /// <summary>
    /// Represents the searched entry inside a region.
    /// </summary>
    public struct ExtendedSearchEntry
    {
        /// <summary>
        /// Empty entry - no entry was found.
        /// </summary>
        public static ExtendedSearchEntry Empty = new ExtendedSearchEntry(-1, RectangleF.Empty);

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedSearchEntry"/> struct.
        /// </summary>
        /// <param name="cursorPosition">The cursor position where the entry was found.</param>
        /// <param name="bounds">The bounds of the found entry.</param>
        public ExtendedSearchEntry(int cursorPosition, RectangleF bounds)
        {
            // A position of -1 with empty bounds is what marks Empty.
            this.CursorPosition = cursorPosition;
            this.Bounds = bounds;
        }

        /// <summary>
        /// Gets the cursor position where the entry was found.
        /// </summary>
        /// <value>The cursor position where the entry was found.</value>
        public int CursorPosition { get; }

        /// <summary>
        /// Gets the bounds of the found entry.
        /// </summary>
        /// <value>The bounds of the found entry.</value>
        public RectangleF Bounds { get; }
    }
}
