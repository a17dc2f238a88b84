/*
 * Contract for paging document objects: page and column counts, the current page and content
 * placement, a change test from page count and heights, and a Try-pattern enumerator lookup per
 * placement and page index.
 */
using TalviMex.Manager;

namespace TalviMex.Controls
{
    public interface IObjectsManager<T> where T : IDocumentObject {
        int PagesCount { get; }

        int ColumnsCount { get; set; }

        DocumentPage CurrentPage { get; set; }

        ContentPlacement CurrentContentPlacement { get; set; }

        bool IsChanged(int pagesCount, int fullHeight, int hiddenHeight);

        bool TryGetEnumerator(ContentPlacement placement, int pageIndex, out ObjectsEnumerator<T> objects);
    }
}
