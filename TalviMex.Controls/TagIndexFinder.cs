/*
 * Finds the position of the start tag nearest before the cursor whose name is in the given list,
 * or of any tag when the list is empty. Each matching start tag at or before the cursor overwrites
 * CurrentEntryTag, so the last one visited wins. Text and closing tags are ignored.
 */
namespace TalviMex.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    using static TalviMex.Manager.TermsConverter;

    internal partial class TagIndexFinder : XmlIterator
    {
        public TagIndexFinder(TextRegion textRegion, string xmlStr, int cursorPosition, params string[] tagNames) : base(xmlStr)
        {
            // The cursor is compared in the region's corrected coordinates, not as passed in.
            this.cursorPosition = textRegion.GetCorrectedCursorPosition(cursorPosition);
            this.tagNames = new List<string>(tagNames);
        }


        /// <summary>
        /// Ignores closing tags.
        /// </summary>
        /// <param name="ctx"></param>
        protected override void HandleTagEnd(IteratorContext ctx)
        {
        }

        protected override void HandleTagStart(IteratorContext ctx, ref string tagName, ref string style, ref string href)
        {
            if (ctx.Index <= cursorPosition)
            {
                if (this.tagNames.Count == 0 || this.tagNames.Contains(tagName))
                    this.CurrentEntryTag = ctx.Index;
            }
        }

        protected override bool HandleText(TextEntryManager.TextEntryState value, IteratorContext ctx)
        {
            return false;
        }

        protected override bool HandleXml(TextEntryManager.TextEntryState value, XmlWriter xmlStr, IteratorContext ctx)
        {
            return false;
        }
    }
}
