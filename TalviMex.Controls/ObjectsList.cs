using System.Collections.Generic;
using TalviMex.Manager;

namespace TalviMex.Controls {
	/// <summary>
	/// Holds a shared object list with its placement and the page range it applies to.
	/// </summary>
	public abstract class ObjectsList<T> where T: IDocumentObject {
		#region Public properties

		internal List<T> Objects { get; private set; }

		public ContentPlacement Placement { get; internal set; }

		public int StartingFromPage { get; private set; }
		public int PagesCount { get; private set; }
		#endregion Public properties

		#region Public constructors
		/// <summary>
		/// Creates the object which stores references to a list objects and list placement. 
		/// </summary>
		/// <param name="objects">List of objects.</param>
		/// <param name="placement">Placement for the list.</param>
		/// <param name="startingFromPage">Number of the first page (of interest).</param>
		/// <param name="pagesCount">Number of pages (of interest).</param>
		public ObjectsList(List<T> objects, ContentPlacement placement, int startingFromPage, int pagesCount) {
			Objects = objects;
			Placement = placement;
			StartingFromPage = startingFromPage;
			PagesCount = pagesCount;
		}
		#endregion Public constructors

		#region Public methods
		/// <summary>
		/// Adds the object to the end of the list.
		/// </summary>
		/// <param name="obj">Object to add.</param>
		public virtual void Push(T obj) {
			Objects.Add(obj);
		}

		public bool IsApplicable(int pageIndex) {
			// -1 for both values marks a list that applies to every page.
			if(PagesCount == -1 && StartingFromPage == -1)
				return true;
			// The range is half-open. For example, start 2 with 3 pages covers pages 2, 3 and 4.
			return StartingFromPage <= pageIndex && StartingFromPage + PagesCount > pageIndex;
		}

		public bool IsApplicable(int startingFromPage, int pageIndex) {
			// Matches when the stored start and page count equal the arguments. The second
			// argument is compared against PagesCount.
			return StartingFromPage == startingFromPage && PagesCount == pageIndex;
		}
		#endregion Public methods

	}
}
