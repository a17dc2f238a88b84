/*
 * Walks a line's entries in order and reports each one's cursor position, its position and width
 * from GetBounds, and flags for trailing spaces and changes in fields correction. It keeps running
 * counts of the separators seen so far, which the justified placement needs, so entries must be
 * visited in order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TalviMex.Controls {
    internal class XmlEntriesIterator : IEnumerator<WordEntry> {
        private readonly List<WordEntry> entries;
        private int spaces, fieldsCorrection;
        private float spacesWidth;
        private readonly float regionWidth;
        /// <summary>
        /// This is the count of non-trailing separators on the line; any separator beyond it is
        /// trailing.
        /// </summary>
        private readonly int meaningfullSpaces;

        public int Index { get; private set; }
        public int CursorPosition { get; private set; }
        public int Count { get; private set; }

        public WordEntry Current { get; private set; }
        object System.Collections.IEnumerator.Current => Current;

        public PointF Location { get; private set; }
        public float Width { get; private set; }
        public bool IsTrailingSpace { get; private set; }
        public bool IsFieldContent { get; private set; }

        internal XmlEntriesIterator(List<WordEntry> entries, int cursorPosition, int fieldsCorrection, float regionWidth, int meaningfullSpaces) {
            this.entries = entries;
            CursorPosition = cursorPosition;
            this.regionWidth = regionWidth;
            this.meaningfullSpaces = meaningfullSpaces;
            this.fieldsCorrection = fieldsCorrection;
            Count = entries.Count;
            Reset();
        }

        public bool MoveNext() {
            // The cursor moves past the previous entry, so CursorPosition marks where Current
            // starts.
            if (Index != -1) {
                CursorPosition += Current.Length;
            }
            if (++Index < entries.Count) {
                WordEntry entry = entries[Index];
                // True when the entry's correction differs from the previous entry's, or from the
                // line's starting value for the first entry.
                IsFieldContent = fieldsCorrection != entry.FieldsCorrection;
                fieldsCorrection = entry.FieldsCorrection;
                // The counts are taken before this entry is added, so they cover only the
                // separators before it.
                Location = entry.GetBounds(spaces, spacesWidth, regionWidth, out float width);
                Width = width;

                if (entry.Kind == WordKind.WordsSeparator) {
                    spaces++;
                    spacesWidth += entry.Size.Width;

                    // With meaningfullSpaces 3, the fourth separator and every one after it are
                    // flagged as trailing.
                    IsTrailingSpace = spaces > meaningfullSpaces;
                }
                else {
                    IsTrailingSpace = false;
                }
                Current = entry;
                return true;
            }

            return false;
        }

        public void Reset() {
            Index = -1;
            spaces = 0;
            spacesWidth = 0;

            IsTrailingSpace = false;
            IsFieldContent = false;
        }

        public void Dispose() {
        }
    }
}
