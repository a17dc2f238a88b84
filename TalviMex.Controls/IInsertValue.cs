namespace TalviMex.Controls {
    /// <summary>
    /// Interface IInsertValue
    /// </summary>
    interface IInsertValue {
        /// <summary>
        /// Gets a value indicating whether this instance is HTML.
        /// </summary>
        /// <value><c>true</c> if this instance is HTML; otherwise, <c>false</c>.</value>
        bool IsHtml { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        string Value { get; }
    }
}
