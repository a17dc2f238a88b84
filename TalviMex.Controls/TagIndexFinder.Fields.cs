namespace TalviMex.Controls
{
    using System.Collections.Generic;

    internal partial class TagIndexFinder
    {
        // Cursor in plain-text positions.
        private readonly int cursorPosition;
        // Tag names to look for; empty for any tag.
        private readonly List<string> tagNames;

        /// <summary>
        /// Position of the tag found, or -1 when no tag starts at or before the cursor.
        /// </summary>
        public int CurrentEntryTag { get; private set; } = -1;
    }
}
