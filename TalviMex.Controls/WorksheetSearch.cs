/*
 * Finds text across a worksheet's regions and tracks which match is current. Find stores the
 * search text and rebuilds from the first match; Refresh rebuilds while keeping the current
 * position. Both go through Restart, which walks the regions and collects hits per region or
 * container through AddToList, then calls Show to pick the current one, scroll and repaint.
 * Regions maps each hit key to a MatchingContext whose FoundIndex is its discovery order, and
 * Count totals the appended entries. IsRegionFound hands a key's context, reset to the current
 * position, to callers.
 */
using System.Collections.Generic;
using System.Drawing;
using TalviMex.Manager;

namespace TalviMex.Controls
{
    public class WorksheetSearch {
        /// <summary>
        /// Text being searched for; null or empty means no search, and Restart then drops every
        /// result.
        /// </summary>
        private string value;

        /// <summary>
        /// FoundIndex of the context holding the current match, or -1 when nothing is current.
        /// </summary>
        private int CurrentRegionIndex;

        /// <summary>
        /// Second index passed with CurrentRegionIndex to MatchingContext.Reset; 0 whenever nothing
        /// is current.
        /// </summary>
        private int CurrentRegionExtendedIndex;

        private readonly Worksheet worksheet;

        private GlobalMatchingOptions options;

        /// <summary>
        /// Each value's FoundIndex is the dictionary count at the moment it was added, so indexes
        /// run 0, 1, 2 in discovery order until the next Clear.
        /// </summary>
        private readonly Dictionary<RegionBase, MatchingContext> Regions;

        /// <summary>
        /// Sum of MatchingContext.Append results for every hit since the last rebuild.
        /// </summary>
        public int Count { get; private set; }

        public WorksheetSearch(Worksheet worksheet) {
            this.worksheet = worksheet;
            // All four options start off, so the search ignores case, matches inside words and
            // includes disabled and invisible regions.
            options = new GlobalMatchingOptions {
                ExcludeInvisible = false,
                ExcludeDisabled = false,
                CaseSensitive = false,
                WholeWord = false
            };
            Regions = new Dictionary<RegionBase, MatchingContext>();
            value = string.Empty;
            CurrentRegionIndex = -1;
            CurrentRegionExtendedIndex = 0;
            Count = 0;
        }

        /// <summary>
        /// Returns false for keys without a hit. Keys are containers where a region has one, so a
        /// contained region must be looked up through its container. On a hit the context is reset
        /// to the current indexes before being returned.
        /// </summary>
        public bool IsRegionFound(RegionBase region, out MatchingContext ctx) {
            if (!Regions.TryGetValue(region, out ctx)) {
                return false;
            }

            ctx.Reset(CurrentRegionIndex, CurrentRegionExtendedIndex);
            return true;
        }

        /// <summary>
        /// This sets the text to look for, highlights its first match and scrolls to it; an empty
        /// text clears the matches.
        /// </summary>
        public void Find(string value) {
            this.value = value;
            Restart(fromStart: true, doScroll: true);
        }

        /// <summary>
        /// No scrolling; if the old region index is gone after the rebuild, Show clears the current
        /// match.
        /// </summary>
        public void Refresh() {
            Restart(fromStart: false, doScroll: false);
        }

        /// <summary>
        /// Linear scan for the context whose FoundIndex equals regionToSearch. On a hit it records
        /// both indexes, optionally scrolls, repaints and returns. With no hit, including -1 or an
        /// empty Regions, the current match is cleared and the worksheet repainted.
        /// </summary>
        private void Show(int regionToSearch, int extendedIndex, bool doScroll) {
            foreach (KeyValuePair<RegionBase, MatchingContext> region in Regions) {
                if (region.Value.FoundIndex == regionToSearch) {
                    CurrentRegionIndex = regionToSearch;
                    CurrentRegionExtendedIndex = extendedIndex;
                    if (doScroll && IsRegionFound(region.Key, out MatchingContext ctx)) {
                        // If no entry is both Selected and SelectedEntry, the scroll target stays
                        // RectangleF.Empty.
                        RectangleF empty = RectangleF.Empty;
                        while (ctx.MoveNext()) {
                            if (ctx.Selected && ctx.SelectedEntry) {
                                // Entry bounds are shifted by the region's location plus the
                                // context's Offset and InnerOffset; bounds at (5,2) in a region at
                                // (100,40) with zero offsets become (105,42).
                                empty = ctx.Current.Bounds;
                                empty.Offset(region.Key.Location);
                                empty.Offset(ctx.Offset);
                                empty.Offset(ctx.InnerOffset);
                                break;
                            }
                        }

                        worksheet.ScrollToContent(region.Key, empty, reset: false);
                    }

                    worksheet.Invalidate();
                    return;
                }
            }

            CurrentRegionIndex = -1;
            CurrentRegionExtendedIndex = 0;
            worksheet.Invalidate();
        }

        private void Restart(bool fromStart, bool doScroll) {
            // Results are cleared only if there are any, so an empty search with nothing found
            // causes no repaint.
            if (string.IsNullOrEmpty(value)) {
                if (Regions.Count > 0) {
                    CurrentRegionIndex = -1;
                    CurrentRegionExtendedIndex = 0;
                    Regions.Clear();
                    Count = 0;
                    worksheet.UpdateScrollBars();
                    worksheet.Invalidate();
                }

                return;
            }

            // Rebuilding from scratch means FoundIndex values are reassigned on every call.
            Regions.Clear();
            Count = 0;
            RegionsEnumerator regionsEnumerator = worksheet.GetRegionsEnumerator();
            regionsEnumerator.FilterInvisible = options.ExcludeInvisible;
            while (regionsEnumerator.MoveNext()) {
                // Evaluable regions first try the shown description, then the decoded term text.
                // Any hit ends this region's handling; with no hit, the region falls through to
                // the checks below. Disabled ones are skipped only when ExcludeDisabled is set.
                if (regionsEnumerator.Current is RegionEvaluable regionEvaluable) {
                    if (options.ExcludeDisabled && !regionEvaluable.Evaluable) {
                        continue;
                    }

                    bool flag = false;
                    if (regionEvaluable.Description != null && regionEvaluable.ShowDescription) {
                        PointF location = regionEvaluable.DescriptionBounds.Location;
                        Rectangle innerBounds = regionEvaluable.InnerBounds;
                        // Distance from the region's location to its inner bounds: location
                        // (10,20) with inner bounds at (14,26) gives (4,6).
                        PointF innerOffset = new PointF(innerBounds.X - regionEvaluable.Location.X, innerBounds.Y - regionEvaluable.Location.Y);
                        if (AddToList(regionEvaluable.Description, location, innerOffset, regionEvaluable.DescriptionText)) {
                            flag = true;
                        }
                    }

                    if (regionEvaluable.Terms != null) {
                        string value = TermsConverter.DecodeText(TermsConverter.ToString(regionEvaluable.Terms));
                        if (AddToList(regionsEnumerator.Current, PointF.Empty, PointF.Empty, value)) {
                            flag = true;
                        }
                    }

                    if (flag) {
                        continue;
                    }
                }

                // Editable text is tried first through SerializedValue. Only if that misses is the
                // translatable text tried, and after that a separator's label. A region matching
                // none of them adds nothing.
                if (!(regionsEnumerator.Current is IRegionWithEditableText regionWithEditableText) || !AddToList(regionsEnumerator.Current, PointF.Empty, PointF.Empty, regionWithEditableText.SerializedValue)) {
                    if (regionsEnumerator.Current is RegionTranslatable regionTranslatable) {
                        string value2 = regionTranslatable.ToString();
                        if (AddToList(regionsEnumerator.Current, PointF.Empty, PointF.Empty, value2)) {
                            continue;
                        }
                    }

                    if (regionsEnumerator.Current is ISeparatorObject separatorObject && separatorObject.LabelRegion != null) {
                        PointF location2 = separatorObject.LabelBounds.Location;
                        // The label is searched as its own LabelRegion, offset by the label
                        // bounds' location, so its hit is keyed by that label region or its
                        // container.
                        AddToList(separatorObject.LabelRegion, location2, PointF.Empty, separatorObject.Label);
                    }
                }
            }

            // fromStart targets FoundIndex 0; otherwise the previous indexes are reused against
            // the rebuilt, possibly renumbered Regions.
            Show(fromStart ? 0 : CurrentRegionIndex, fromStart ? 0 : CurrentRegionExtendedIndex, doScroll);
            worksheet.UpdateScrollBars();
        }

        /// <summary>
        /// Null or empty text never matches; otherwise a hit needs at least one regex match of the
        /// search value.
        /// </summary>
        private bool CheckTextEntry(string text) {
            if (string.IsNullOrEmpty(text)) {
                return false;
            }

            return options.ApplyRegex(text, value).Count > 0;
        }

        /// <summary>
        /// Returns whether r matched. Regions with their own search supply the entries and ignore
        /// the value argument. Others are tested on value and, on a hit, get one entry at index 0.
        /// Its rectangle is the inner bounds shrunk by 8 in each dimension, so 200x50 gives 192x42
        /// at (0,0).
        /// </summary>
        private bool AddToList(RegionBase r, PointF offset, PointF innerOffset, string value) {
            List<ExtendedSearchEntry> entries = null;
            if (r is IRegionWithExtendedSearch regionWithExtendedSearch) {
                if (!regionWithExtendedSearch.TrySearch(this.value, options, out entries)) {
                    return false;
                }
            }
            else {
                if (!CheckTextEntry(value)) {
                    return false;
                }
            }

            if (r is IRegionWithExtendedSearch == false) {
                // Inner bounds narrower or shorter than 8 give a negative width or height.
                RectangleF bounds = new RectangleF(0f, 0f, r.InnerBounds.Width - 8, r.InnerBounds.Height - 8);
                ExtendedSearchEntry item = new ExtendedSearchEntry(0, bounds);
                entries = new List<ExtendedSearchEntry>
                {
                    item
                };
            }

            // The lookup and the new context both use r's container if there is one, so several
            // regions in one container share one key.
            RegionBase key = (r.Container != null) ? r.Container : r;
            // A key seen before reuses its context and keeps its FoundIndex; a new key gets
            // FoundIndex equal to the current dictionary count.
            if (!Regions.TryGetValue(key, out MatchingContext value2)) {
                value2 = new MatchingContext(Regions.Count);
                Regions.Add(key, value2);
            }

            Count += value2.Append(entries, offset, innerOffset);
            return true;
        }
    }
}
