namespace TalviMex.Controls
{
    using System.Collections.Generic;

    using TalviMex.Manager;

    internal partial class InsertIntoIterator
    {
        // Rules that turn a typed word into an embedded region, tried in order.
        private static readonly List<MatchInput> replacements;

        // Markers that start a list when a space follows them alone in a paragraph, with the list
        // tag each one makes.
        private static readonly Dictionary<string, string> listTypes = new Dictionary<string, string>()
        {
            { "*", "ul" },
            { "-", "ul" },
            { "1.", "ol" },
        };

        private readonly TextRegion textRegion;
        private readonly TermsConverter.TextEntryManager manager;
        private readonly IInsertValue insert;
        // Shift held: Enter inserts a line break instead of a new paragraph.
        private readonly bool modPressed;
        // Insert position in plain-text positions; it follows the inserted content.
        private int cursorPosition;

        /// <summary>
        /// How far the cursor moves: the inserted length, less any text a replacement removed.
        /// </summary>
        public int Length { get; private set; }

        public InsertIntoIterator(TextRegion textRegion, string xmlStr, IInsertValue insert, bool modPressed, int cursorPosition)
            : base(textRegion.GetSessionProfile(), xmlStr)
        {
            this.textRegion = textRegion;
            this.manager = TermsConverter.GetManager(textRegion.GetSessionProfile(), false);
            this.insert = insert;
            this.modPressed = modPressed;
            this.cursorPosition = textRegion.GetCorrectedCursorPosition(cursorPosition);
            this.Length = 0;
        }

        private partial class MatchInput
        {
            // Pattern that the word before the cursor must match.
            public string Pattern { get; private set; }
            public bool IsMath { get; private set; }
            // Pattern that the inserted text must match.
            public string Insert { get; private set; }
            // The new math region is kept only if its names are all defined.
            public bool CheckDefinitions { get; private set; }
            // Option of the text region that switches the rule on.
            public string Name { get; private set; }
        }

        private partial class MatchResult
        {
            // Length of the typed word that the region replaces.
            public int Index { get; private set; }
            public bool IsMath { get; private set; }
            // Input for the new region: the typed word and the inserted text.
            public string Text { get; private set; }
            public bool CheckDefinitions { get; private set; }
        }
    }
}
