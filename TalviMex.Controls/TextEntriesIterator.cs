/*
 * Enumerates a line's entries as text lengths, merging each run of consecutive inline entries into
 * a single item. Current is the reported length. UseNext is true only when the reported entry is a
 * word-wrap marker. If the line ends in an inline run, that run is reported as one last item.
 */
using System;
using System.Collections.Generic;

using TalviMex.Controls;

namespace TalviMex.Controls {
    internal class TextEntriesIterator : IEnumerator<int> {
        private readonly List<WordEntry> entries;
        private int length;

        public int Index { get; private set; }
        private int Count { set => count = value; }
        private int count;

        public int Current { get; private set; }
        public bool UseNext { get; private set; }
        object System.Collections.IEnumerator.Current => Current;

        internal TextEntriesIterator(List<WordEntry> entries) {
            this.entries = entries;
            Count = entries.Count;
            Reset();
        }

        public bool MoveNext() {
            // For entries Inline 2, Inline 3, Word 4: the first inline adds 2, the second sees a
            // non-inline next and reports 5, and then the word reports 4.
            while (++Index < entries.Count) {
                WordEntry entry = entries[Index];
                if (entry.Kind != WordKind.Inline) {
                    if (entry.Kind == WordKind.WordWrap) {
                        UseNext = true;
                    }
                    else {
                        UseNext = false;
                    }

                    Current = length + entry.Length;
                    length = 0;

                    return true;
                }
                if (Index + 1 < entries.Count && entries[Index + 1].Kind != WordKind.Inline) {
                    UseNext = false;

                    Current = length + entry.Length;
                    length = 0;

                    return true;
                }

                length += entry.Length;
            }

            if (length > 0) {
                UseNext = false;

                Current = length;
                length = 0;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Current and UseNext are left as they were.
        /// </summary>
        public void Reset() {
            Index = -1;
            length = 0;
        }

        public void Dispose() {
        }
    }
}
