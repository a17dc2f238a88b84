/*
 * Wraps a list of regions, with a content placement and optional page range, as an ObjectsList and
 * hands out RegionsEnumerator instances over its objects.
 */
using TalviMex.Manager;
using System.Collections.Generic;

namespace TalviMex.Controls
{
    /// <summary>
    /// Regions list class.
    /// </summary>
    public class RegionsList :
        ObjectsList<RegionBase>
    {
        /// <summary>
        /// Constructors without a page range pass -1 for both the starting page and the page count;
        /// those without a list start from a new empty one.
        /// </summary>
        public RegionsList(ContentPlacement placement)
            : base(new List<RegionBase>(), placement, -1, -1)
        { }
        public RegionsList(ContentPlacement placement, int startingFromPage, int pagesCount)
            : base(new List<RegionBase>(), placement, startingFromPage, pagesCount)
        { }
        public RegionsList(List<RegionBase> regions, ContentPlacement placement)
            : base(regions, placement, -1, -1)
        { }
        public RegionsList(List<RegionBase> regions, ContentPlacement placement, int startingFromPage, int pagesCount)
            : base(regions, placement, startingFromPage, pagesCount)
        { }

        public RegionsEnumerator GetEnumerator()
        {
            return new RegionsEnumerator(Objects, Placement);
        }
        /// <summary>
        /// Enumerates this list's objects but takes the placement and defManager from the given
        /// enumerator instead of this list's own Placement.
        /// </summary>
        public RegionsEnumerator GetEnumerator(RegionsEnumerator enumerator)
        {
            return new RegionsEnumerator(Objects, enumerator.Placement, enumerator.defManager);
        }        
    }
}
