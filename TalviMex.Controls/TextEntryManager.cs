namespace TalviMex.Controls {
    /// <summary>
    /// Base kind of entered text words
    /// </summary>
    public enum WordKind {
        /// <summary>
        /// Word is last in paragraph (returns only '\n').
        /// </summary>
        ParagraphEnd,
        /// <summary>
        /// Word is last in formatted line (returns '\n' and '\r').
        /// </summary>
        LineEnd,
        /// <summary>
        /// Word consists of whitespaces.
        /// </summary>
        WordsSeparator,
        /// <summary>
        /// Inline content (returns compiled text or reference or tag with inner reference).
        /// </summary>
        Inline,
        /// <summary>
        /// Word consists of punctations.
        /// </summary>
        Punctuation,
        /// <summary>
        /// Break where a line wraps inside a paragraph; it takes no width.
        /// </summary>
        WordWrap
    }

    /// <summary>
    /// Base kind of entered text words
    /// </summary>
    public enum WordType {
        /// <summary>
        /// Result formula, text
        /// </summary>
        Basic,
        /// <summary>
        /// Region of fields
        /// </summary>
        Field,
        /// <summary>
        /// Inner text region
        /// </summary>
        Region
    }
}
