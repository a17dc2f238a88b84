/*
 * Deletes either one character or a selected range from a rich-text document held as a tree of
 * XmlTag nodes. The static Proceed overloads clamp negative positions to -1, build an iterator
 * whose bounds are corrected by the TextRegion, and run the base XmlDocIterator, which calls
 * ProceedXmlDoc. When the start is -1 that method unwraps the first list item. Otherwise it walks
 * ReversedLookUp, trimming text runs that overlap the selection and removing or merging
 * overlapping tags. Success reports whether any of these steps changed the tree.
 */
namespace TalviMex.Controls
{
    using static TalviMex.Manager.TermsConverter.TextEntryManager;
    using System.Collections.Generic;

    internal class DeleteRangeIterator : XmlDocIterator
    {
        // Range bounds in plain-text positions; the end is exclusive.
        private readonly int selectionStart;
        private readonly int selectionEnd;
        // A selection delete rather than a single character.
        private readonly bool isRange;

        /// <summary>
        /// Set to true once any text removal, tag merge or unwrap changes the tree; it stays false
        /// when nothing in range could be deleted.
        /// </summary>
        public bool Success { get; private set; }

        private DeleteRangeIterator(TextRegion textRegion, string xmlStr, int selectionStart, int selectionEnd, bool isRange)
            : base(textRegion.GetSessionProfile(), xmlStr)
        {
            this.selectionStart = textRegion.GetCorrectedCursorPosition(selectionStart);
            this.selectionEnd = textRegion.GetCorrectedCursorPosition(selectionEnd);
            this.isRange = isRange;
            Success = false;
        }

        public static DeleteRangeIterator Proceed(TextRegion textRegion, string xmlStr, int currentPosition)
        {
            // A single-character delete covers [position, position + 1) and uses isRange false, so
            // DoInsert still inserts an empty replacement paragraph.
            return Proceed(textRegion, xmlStr, currentPosition, currentPosition + 1, false);
        }

        public static DeleteRangeIterator Proceed(TextRegion textRegion, string xmlStr, int selectionStart, int selectionEnd)
        {
            return Proceed(textRegion, xmlStr, selectionStart, selectionEnd, true);
        }

        private static DeleteRangeIterator Proceed(TextRegion textRegion, string xmlStr, int selectionStart, int selectionEnd, bool isRange)
        {
            // Any negative bound becomes -1, the sentinel ProceedXmlDoc checks: an end of -1 does
            // nothing, and a start of -1 unwraps the first entry.
            if (selectionStart < 0)
            {
                selectionStart = -1;
            }
            if (selectionEnd < 0)
            {
                selectionEnd = -1;
            }
            DeleteRangeIterator iterator = new DeleteRangeIterator(textRegion, xmlStr, selectionStart, selectionEnd, isRange);
            iterator.Proceed();
            return iterator;
        }

        protected override void ProceedXmlDoc(XmlDoc xmlDoc)
        {
            if (selectionEnd == -1)
            {
                return;
            }
            if (selectionStart == -1)
            {
                if (DeleteFirstEntry(xmlDoc))
                {
                    Success = true;
                }
                return;
            }
            // Each entry maps a start position to a node; iteration ends at the first entry that
            // ends at or before the selection start, so entries after it are not visited.
            foreach (KeyValuePair<int, XmlTag> pair in this.ReversedLookUp)
            {
                if (selectionStart >= pair.Key + pair.Value.TypeLength)
                {
                    return;
                }
                // Only entries that begin before the exclusive end overlap the selection.
                if (selectionEnd > pair.Key)
                {
                    switch (pair.Value.Type)
                    {
                        case XmlType.Text:
                            if (DeleteText(pair.Key, pair.Value))
                            {
                                Success = true;
                            }
                            break;

                        case XmlType.Tag:
                            if (DeleteTag(pair.Value))
                            {
                                Success = true;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Clips the selection to the text run starting at index and removes the overlap. Example:
        /// for a run at 10 of length 5, selection 8..13 gives position -2, so length 5 becomes 3
        /// from position 0 and characters 10–12 go; selection 12..20 gives position 2 and
        /// textLength 3, so length 8 is capped at 3.
        /// </summary>
        private bool DeleteText(int index, XmlTag xmlTag)
        {
            int position = selectionStart - index;
            int length = selectionEnd - selectionStart;
            int textLength = xmlTag.TypeLength;
            if (position < 0)
            {
                length += position;
                position = 0;
                if (length == 0)
                {
                    return false;
                }
            }
            else
            {
                textLength -= position;
            }
            length = (textLength > length) ? length : textLength;
            if (length <= 0)
            {
                return false;
            }
            xmlTag.RemoveText(position, length);
            return true;
        }

        /// <summary>
        /// Deleting the boundary of a p or li pulls the next block's children into it. The next
        /// block is the following sibling or the parent's following sibling, skipping one text node
        /// and descending into the first child of a content, ul or ol container.
        /// </summary>
        private bool DeleteTag(XmlTag xmlTag)
        {
            if (FormatIterator.IsFirstLevelTag(xmlTag.Name))
            {
                XmlTag next;
                if (xmlTag.Next != null)
                {
                    next = xmlTag.Next;
                }
                else
                {
                    if (xmlTag.Parent == null || xmlTag.Parent.Next == null)
                    {
                        return false;
                    }

                    next = xmlTag.Parent.Next;
                }
                if (next.Type == XmlType.Text && next.Next != null)
                {
                    next = next.Next;
                }
                bool isZeroLevel = next.Type == XmlType.Tag && FormatIterator.IsZeroLevelTag(next.Name);
                if (isZeroLevel && next.Count > 0)
                {
                    next = next[0];
                }
                // When the target is the last item of a list that has other items, that item
                // becomes a p placed right after the list instead of being merged.
                if (next.Name == "li" && next.Next == null && next.Prevoius != null)
                {
                    XmlTag zeroLevel = next.Parent;
                    int index = zeroLevel.Parent.ChildIndexOf(zeroLevel);
                    XmlTag tag = new XmlTag("p", next.GetStyleAttr(), next.Href);
                    DoMove(tag, next);
                    DoInsert(zeroLevel.Parent, tag, index + 1);
                }
                else
                {
                    DoMove(xmlTag, next);
                    // If the merged block was the first child of a container that is this tag's
                    // next sibling, and that container is now empty, the container is removed.
                    if (isZeroLevel && xmlTag.Next != null && xmlTag.Next.Count == 0)
                    {
                        xmlTag.Next.Parent.RemoveChild(xmlTag.Next);
                    }
                }
                return true;
            }
            // Other non-container tags are removed outright with their contents; containers are
            // left in place and report no change.
            if (!FormatIterator.IsZeroLevelTag(xmlTag.Name))
            {
                xmlTag.Parent.RemoveChild(xmlTag);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Descends through first children to the first p or li. An li is replaced by a p at the
        /// document start that holds its children and style, and its list is dropped if left empty.
        /// A leading p returns false.
        /// </summary>
        private bool DeleteFirstEntry(XmlDoc xmlDoc)
        {
            XmlTag tag = xmlDoc.Document;
            while (!FormatIterator.IsFirstLevelTag(tag.Name))
            {
                tag = tag[0];
            }
            if (tag.Name == "li")
            {
                XmlTag zeroLevel = tag.Parent;
                XmlTag stub = new XmlTag("p", tag.GetStyleAttr(), tag.Href);
                DoMove(stub, tag);
                if (zeroLevel.Count == 0)
                {
                    zeroLevel.Parent.RemoveChild(zeroLevel);
                }
                DoInsert(xmlDoc.Document, stub, 0);
                return true;
            }
            return false;
        }

        private void DoMove(XmlTag to, XmlTag from)
        {
            // AddChild takes each child out of the source, so the next one is always first.
            while (from.Count > 0)
            {
                to.AddChild(from[0]);
            }
            from.Parent.RemoveChild(from);
        }

        private void DoInsert(XmlTag parent, XmlTag tag, int position)
        {
            // For range deletes an empty replacement paragraph is dropped rather than inserted;
            // single-character deletes keep it.
            if (isRange && tag.Count == 0)
            {
                return;
            }
            parent.InsertChild(position, tag);
        }
    }
}
