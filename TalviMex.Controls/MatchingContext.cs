/*
 * Enumerates search entries appended in batches, each batch with its own offset and inner offset.
 * Offsets are keyed by the running entry count after each batch, and MoveNext looks them up by
 * position. Entries with the same consecutive cursor position form one match, counted by Append
 * and numbered by MoveNext. Reset with indices marks which region and which match are selected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;


namespace TalviMex.Controls
{
	public class MatchingContext : IDisposable, System.Collections.Generic.IEnumerator<ExtendedSearchEntry>
	{
		public MatchingContext(int foundIndex)
		{
			FoundIndex = foundIndex;
			entries = new List<ExtendedSearchEntry>();
			offsets = new Dictionary<int, PointF>();
			innerOffsets = new Dictionary<int, PointF>();
			EntriesCount = 0;
		}

		/// <summary>
		/// Returns the number of matches in this batch, counting a run of consecutive entries with
		/// equal CursorPosition once. For example, positions 4,4,7,4 give 3. Enumeration restarts
		/// after each call.
		/// </summary>
		public int Append(List<ExtendedSearchEntry> entries, PointF offset, PointF innerOffset)
		{
			this.entries.AddRange(entries);
			if (entries.Count > 0)
			{
				// Keys are unique because the total grows with every non-empty batch. For batches
				// of 3 and 2 entries, the keys are 3 and 5.
				this.offsets.Add(this.entries.Count, offset);
				this.innerOffsets.Add(this.entries.Count, innerOffset);
			}
			Reset();

			int vExEntries = 0;
			if (entries.Count > 0)
			{
				int prevPos = -1;
				for (int j = entries.Count - 1; j >= 0; j--)
				{
					if (entries[j].CursorPosition != prevPos)
					{
						prevPos = entries[j].CursorPosition;
						vExEntries++;
					}
				}
			}
			EntriesCount += vExEntries;
			return vExEntries;
		}
		/// <summary>
		/// Finds the boundary range containing idx. With keys 3 and 5, indices 0–2 get the first
		/// offset, 3–4 the second, and 5 or more get PointF.Empty.
		/// </summary>
		private static PointF GetOffset(int idx, Dictionary<int, PointF> offsets)
		{
			int prevKey = 0;
			foreach (KeyValuePair<int, PointF> kvp in offsets)
			{
				if (idx >= prevKey && idx < kvp.Key)
					return kvp.Value;
				prevKey = kvp.Key;
			}
			return PointF.Empty;
		}
		public bool MoveNext()
		{
			this.idx++;
			if (this.idx >= this.entries.Count)
			{
				this.Current = ExtendedSearchEntry.Empty;
				return false;
			}

			// Numbers matches in the same way Append counts them, so entryIndex can be compared
			// with the selected match index.
			if (this.entries[this.idx].CursorPosition != pos)
			{
				pos = this.entries[this.idx].CursorPosition;
				entryIndex++;
			}

			Offset = GetOffset(this.idx, offsets);

			InnerOffset = GetOffset(this.idx, innerOffsets);

			// Depends only on the region index given to Reset, so it is the same for every entry.
			this.Selected = this.currentRegionIndex == FoundIndex;
			this.SelectedEntry = this.currentRegionExtendedIndex == entryIndex;

			this.Current = this.entries[this.idx];
			return true;
		}

		public void Reset()
		{
			Reset(-1, -1);
		}
		public void Reset(int currentRegionIndex, int currentRegionExtendedIndex)
		{
			this.idx = -1;
			this.pos = -1;
			this.entryIndex = -1;
			this.Selected = false;
			this.SelectedEntry = false;
			this.Offset = PointF.Empty;
			this.InnerOffset = PointF.Empty;

			this.currentRegionIndex = currentRegionIndex;
			this.currentRegionExtendedIndex = currentRegionExtendedIndex;
		}

		public void Dispose()
		{}




		private int idx;
		private int pos;
		private int entryIndex;

		private readonly List<ExtendedSearchEntry> entries;
		private readonly Dictionary<int, PointF> offsets;
		private readonly Dictionary<int, PointF> innerOffsets;

		public int FoundIndex { get; }
		public int EntriesCount { get; private set; }
		public PointF Offset { get; private set; }
		public PointF InnerOffset { get; private set; }
		
		public bool Selected { get; private set; }
		public bool SelectedEntry { get; private set; }
		
		private int currentRegionIndex;
		private int currentRegionExtendedIndex;
		
		public ExtendedSearchEntry Current { get; private set; }
		object System.Collections.IEnumerator.Current => this.Current;

	}
}
