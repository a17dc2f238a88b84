using System.Collections.Generic;
using TalviMex.Manager;

namespace TalviMex.Controls
{
	/// <summary>
	/// Holds the worksheet's region lists: the body (placement Content) and any header and footer
	/// lists, each for the pages it applies to. The placement None stands for the body.
	/// </summary>
	public class RegionsManager : ObjectsManager<RegionBase>
	{
		private readonly List<RegionsList> lists;

		/// <summary>
		/// The first page these lists are written for, or -1 for the whole document.
		/// </summary>
		public int StartingFromPage { get; private set; }

		public RegionsManager()
		{
			this.lists = new List<RegionsList> { new RegionsList(ContentPlacement.Content) };
			this.StartingFromPage = -1;
			this.PagesCount = 1;
			this.ColumnsCount = 1;
			this.CurrentContentPlacement = ContentPlacement.None;
			this.CurrentPage = new DocumentPage();
		}

		/// <summary>
		/// The body list.
		/// </summary>
		internal RegionsList Content
		{
			get { return this.lists[0]; }
		}

		/// <summary>
		/// Every list, the body first.
		/// </summary>
		internal IEnumerable<RegionsList> Lists
		{
			get { return this.lists; }
		}

		/// <summary>
		/// Adds a header or footer list; a body list joins its regions to the body.
		/// </summary>
		internal void AddList(RegionsList list)
		{
			if (list.Placement == ContentPlacement.Header || list.Placement == ContentPlacement.Footer)
				this.lists.Add(list);
			else
				this.Content.Objects.AddRange(list.Objects);
		}

		/// <summary>
		/// Drops every region and every header and footer list.
		/// </summary>
		internal void Clear()
		{
			this.Content.Objects.Clear();
			this.lists.RemoveRange(1, this.lists.Count - 1);
			this.CurrentContentPlacement = ContentPlacement.None;
		}

		/// <summary>
		/// The list being edited: the body, or the header or footer list of the current page. A
		/// header or footer list for every page is made when the current page has none and create
		/// is set.
		/// </summary>
		internal RegionsList GetCurrentList(bool create)
		{
			RegionsList list;
			int pageIndex = this.CurrentPage != null ? this.CurrentPage.Index : 0;
			if (this.TryGetList(this.CurrentContentPlacement, pageIndex, out list))
				return list;
			if (!create)
				return null;
			list = new RegionsList(this.CurrentContentPlacement);
			this.lists.Add(list);
			return list;
		}

		/// <summary>
		/// The regions of the list being edited (an empty list when a header or footer has none).
		/// </summary>
		public List<RegionBase> GetList()
		{
			RegionsList list = this.GetCurrentList(false);
			return list != null ? list.Objects : new List<RegionBase>();
		}

		/// <summary>
		/// Walks the list being edited.
		/// </summary>
		public RegionsEnumerator GetEnumerator()
		{
			RegionsList list = this.GetCurrentList(false);
			if (list == null)
				return new RegionsEnumerator(new List<RegionBase>(), this.CurrentContentPlacement);
			if (list == this.Content)
				return list.GetEnumerator();
			return new RegionsEnumerator(list.Objects, list.Placement, this.Content.GetEnumerator());
		}

		/// <summary>
		/// One enumerator per list, the body first.
		/// </summary>
		public IEnumerable<RegionsEnumerator> GetAllEnumerators()
		{
			foreach (RegionsList list in this.lists)
				yield return list.GetEnumerator();
		}

		/// <summary>
		/// The body answers for None and Content on any page; a header or footer list must apply
		/// to the page.
		/// </summary>
		public bool TryGetList(ContentPlacement placement, int pageIndex, out RegionsList list)
		{
			if (placement == ContentPlacement.None || placement == ContentPlacement.Content)
			{
				list = this.Content;
				return true;
			}
			foreach (RegionsList item in this.lists)
			{
				if (item.Placement == placement && item.IsApplicable(pageIndex))
				{
					list = item;
					return true;
				}
			}
			list = null;
			return false;
		}

		public override bool TryGetEnumerator(ContentPlacement placement, int pageIndex, out ObjectsEnumerator<RegionBase> objects)
		{
			RegionsList list;
			if (this.TryGetList(placement, pageIndex, out list))
			{
				objects = list.GetEnumerator();
				return true;
			}
			objects = null;
			return false;
		}
	}
}
