/*
 * Regions running their own search; WorksheetSearch then uses their returned entries instead of
 * one whole-region entry.
 */
using System.Collections.Generic;

namespace TalviMex.Controls
{
    public interface IRegionWithExtendedSearch {
        bool TrySearch(string value, MatchingOptions options, out List<ExtendedSearchEntry> entries);
    }
}
