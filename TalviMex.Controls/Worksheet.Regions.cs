using System;
using System.Collections.Generic;
using System.Drawing;
using TalviMex.Manager;

namespace TalviMex.Controls
{
	public abstract partial class Worksheet
	{
		private int layoutSuspended;

		#region Regions

		/// <summary>
		/// Puts regions into the list being edited, sorted by place. CorrectWithCursor moves them
		/// together so their top left corner is at the pointer, CorrectOriginal snaps each one to
		/// the grid, PreserveOriginal keeps them where they are. A focused region becomes the
		/// current one; with select the regions come in selected.
		/// </summary>
		public void CreateRegions(IList<RegionBase> regions, bool select, LocationCorrectionMode mode)
		{
			if (regions.Count == 0)
				return;
			this.SuppressLayout();
			try
			{
				if (mode == LocationCorrectionMode.CorrectWithCursor)
				{
					int left = int.MaxValue, top = int.MaxValue;
					foreach (RegionBase region in regions)
					{
						left = System.Math.Min(left, region.Location.X);
						top = System.Math.Min(top, region.Location.Y);
					}
					foreach (RegionBase region in regions)
						region.Location = new Point(
							region.Location.X - left + this.Pointer.Location.X,
							region.Location.Y - top + this.Pointer.Location.Y);
				}
				else if (mode == LocationCorrectionMode.CorrectOriginal)
				{
					foreach (RegionBase region in regions)
						region.Location = new Point(
							this.SnapToGrid(System.Math.Max(0, region.Location.X)),
							this.SnapToGrid(System.Math.Max(0, region.Location.Y)));
				}

				List<RegionBase> list = this.RegionsManager.GetCurrentList(true).Objects;
				RegionBase focused = null;
				foreach (RegionBase region in regions)
				{
					list.Add(region);
					this.AttachRegion(region, true);
					if (select)
						region.Selected = true;
					if (region.Focused)
						focused = region;
				}
				list.Sort(CompareLocations);
				if (focused != null)
				{
					this.UnfocusRegions(focused);
					this.CurrentRegion = focused;
					this.PageStatusManager(true);
				}
			}
			finally
			{
				this.ResumeLayout();
			}
		}

		/// <summary>
		/// Takes a read header or footer list into the worksheet.
		/// </summary>
		internal void AddRegionsList(RegionsList list)
		{
			this.RegionsManager.AddList(list);
			foreach (RegionBase region in list.Objects)
				this.AttachRegion(region, false);
		}

		private void AttachRegion(RegionBase region, bool history)
		{
			region.Parent = this;
			region.FocusChanged += this.Region_FocusChanged;
			region.Resized += this.Region_Resized;
			if (history)
				this.History.RegisterRegion(region, region.Focused);
			if (this.IntelliSense != null)
				this.IntelliSense.AttachEvent(region);
			if (this.LanguageNotifier != null && region is RegionTranslatable)
				this.LanguageNotifier.AttachEvent((RegionTranslatable)region);
		}

		private void DetachRegion(RegionBase region)
		{
			region.FocusChanged -= this.Region_FocusChanged;
			region.Resized -= this.Region_Resized;
			this.History.UnregisterRegion(region);
			if (this.IntelliSense != null)
				this.IntelliSense.DetachEvent(region);
			if (this.LanguageNotifier != null && region is RegionTranslatable)
				this.LanguageNotifier.DetachEvent((RegionTranslatable)region);
		}

		public void RemoveRegions(RegionBase region)
		{
			this.RemoveRegions(new List<RegionBase> { region }, false);
		}

		public void RemoveRegions(List<RegionBase> regions)
		{
			this.RemoveRegions(regions, false);
		}

		/// <summary>
		/// Takes regions out of the worksheet's lists (regions inside a container stay to their
		/// container). With updateCoord the regions below the removed ones move up by the height
		/// they took.
		/// </summary>
		public void RemoveRegions(List<RegionBase> regions, bool updateCoord)
		{
			int top = int.MaxValue, bottom = int.MinValue;
			this.SuppressLayout();
			try
			{
				foreach (RegionBase region in regions)
				{
					if (region.Container != null)
						continue;
					foreach (RegionsList list in this.RegionsManager.Lists)
					{
						if (!list.Objects.Remove(region))
							continue;
						top = System.Math.Min(top, region.Location.Y);
						bottom = System.Math.Max(bottom, region.Location.Y + region.Size.Height);
						this.DetachRegion(region);
						if (region == this.CurrentRegion)
							this.CurrentRegion = null;
						region.Selected = false;
						break;
					}
				}
				if (updateCoord && top < bottom)
				{
					int shift = this.SnapToGrid(bottom - top);
					foreach (RegionBase region in this.RegionsManager.GetList())
					{
						if (region.Location.Y >= bottom)
							region.Location = new Point(region.Location.X, region.Location.Y - shift);
					}
				}
			}
			finally
			{
				this.ResumeLayout();
			}
			this.PageStatusManager(true);
		}

		/// <summary>
		/// Puts every list in reading order (top to bottom, then left to right).
		/// </summary>
		public void SortRegions()
		{
			foreach (RegionsList list in this.RegionsManager.Lists)
				list.Objects.Sort(CompareLocations);
		}

		private static int CompareLocations(RegionBase x, RegionBase y)
		{
			if (x.Location.Y != y.Location.Y)
				return x.Location.Y.CompareTo(y.Location.Y);
			return x.Location.X.CompareTo(y.Location.X);
		}

		/// <summary>
		/// The index of the region in the list being edited, -1 when it is not there.
		/// </summary>
		public int GetRegionIndex(RegionBase region)
		{
			return this.RegionsManager.GetList().IndexOf(region);
		}

		public RegionsEnumerator GetRegionsEnumerator()
		{
			return this.RegionsManager.GetEnumerator();
		}

		#endregion

		#region Focus and selection

		public List<RegionBase> GetSelectedRegions()
		{
			List<RegionBase> result = new List<RegionBase>();
			RegionsEnumerator regions = this.GetRegionsEnumerator();
			regions.FilterNonSelected = true;
			while (regions.MoveNext())
				result.Add(regions.Current);
			return result;
		}

		public bool IsRegionsSelected()
		{
			foreach (RegionBase region in this.RegionsManager.GetList())
			{
				if (region.Selected)
					return true;
			}
			return false;
		}

		/// <summary>
		/// All selects every region of the list being edited, ByRectangle those that meet the
		/// pointer's selection rectangle; any other value clears the selection.
		/// </summary>
		public void SelectRegions(SelectionType type)
		{
			Rectangle rectangle = this.Pointer.GetRectangle();
			RegionsEnumerator regions = this.GetRegionsEnumerator();
			while (regions.MoveNext())
			{
				bool selected = false;
				if (type == SelectionType.All)
					selected = true;
				else if (type == SelectionType.ByRectangle && regions.Visible)
					selected = rectangle.IntersectsWith(new Rectangle(
						regions.Current.Location.X, regions.Current.Location.Y - regions.CollapsedHeight,
						regions.Current.Size.Width, regions.Current.Size.Height));
				if (regions.Current.Selected != selected)
					regions.Current.Selected = selected;
			}
			this.PageStatusManager(false);
			this.Invalidate();
		}

		/// <summary>
		/// Takes the focus from every region but the given one (null for all of them).
		/// </summary>
		public void UnfocusRegions(RegionBase except)
		{
			foreach (RegionsList list in this.RegionsManager.Lists)
			{
				foreach (RegionBase region in list.Objects.ToArray())
				{
					if (region != except && region.Focused)
						region.Focused = false;
				}
			}
		}

		/// <summary>
		/// Starts dragging the selection from a point (relative to the page) on one of its regions:
		/// keeps the grab point and the bounds the drag outlines.
		/// </summary>
		public void PreSelect(RegionBase region, PointF location)
		{
			this.vid1 = new Point((int)location.X - region.Location.X, (int)location.Y - (region.Location.Y - region.CurrentCollapsedHeight));
			this.vid2 = this.vid1;
			List<Rectangle> bounds = new List<Rectangle>();
			RegionsEnumerator regions = this.GetRegionsEnumerator();
			regions.FilterNonSelected = true;
			regions.FilterInvisible = true;
			while (regions.MoveNext())
				bounds.Add(new Rectangle(
					regions.Current.Location.X, regions.Current.Location.Y - regions.CollapsedHeight,
					regions.Current.Size.Width, regions.Current.Size.Height));
			this.Pointer.selectedBounds = bounds;
			this.Invalidate();
		}

		private void Region_FocusChanged(RegionBase sender)
		{
			if (sender.Focused)
			{
				this.CurrentRegion = sender;
				this.UnfocusRegions(sender);
				RegionEvaluable evaluable = sender as RegionEvaluable;
				if (evaluable != null && !string.IsNullOrEmpty(evaluable.ErrorText))
					this.ShowError(evaluable, true);
			}
			else if (sender == this.CurrentRegion)
			{
				// Editing ends: the pointer goes under the region.
				this.CurrentRegion = null;
				this.Pointer.SetLocation(new Point(
					this.SnapToGrid(sender.Location.X),
					this.SnapToGrid(sender.Location.Y - sender.CurrentCollapsedHeight + sender.Size.Height) + this.GridSize));
				this.HideError();
			}
			this.Invalidate();
		}

		private void Region_Resized(RegionBase sender)
		{
			this.RefreshUI();
		}

		#endregion

		#region Mouse

		/// <summary>
		/// A press at a document point: the editor finds the region or page under it and passes
		/// the press on; a press on no region takes the focus from every region.
		/// </summary>
		public void MouseDown(MouseEventOptions e)
		{
			this.Pointer.IsMouseDown = true;
			this.Editor.MouseDown(e);
			if (!this.HasCurrentRegion)
				this.UnfocusRegions(null);
			this.PageStatusManager(true);
		}

		/// <summary>
		/// A release at a document point: ends a drag by moving the dragged regions there (or, for
		/// a quick click on a selected region, focuses it), or lets the current region handle it.
		/// </summary>
		public void MouseUp(MouseEventOptions e)
		{
			this.Pointer.IsMouseDown = false;
			if (this.Pointer.CurrentAction == CursorAction.Dragging)
			{
				this.Pointer.CurrentAction = CursorAction.None;
				if (this.HasCurrentRegion)
					this.EndDragging(new Point((int)e.X - this.CurrentPage.LogicalOffset.X, (int)e.Y - this.CurrentPage.LogicalOffset.Y));
				this.Pointer.selectedBounds = new List<Rectangle>();
				this.Invalidate();
			}
			else if (this.HasCurrentRegion)
				this.Editor.MouseUpRegion(e, this.GetSelectedRegions());
			this.PageStatusManager(true);
		}

		private void EndDragging(Point location)
		{
			RegionBase region = this.CurrentRegion;
			Point target = new Point(
				this.SnapToGrid(System.Math.Max(0, location.X - this.vid1.X)),
				this.SnapToGrid(System.Math.Max(0, location.Y - this.vid1.Y)));
			int dx = target.X - region.Location.X;
			int dy = target.Y - (region.Location.Y - region.CurrentCollapsedHeight);
			if (dx == 0 && dy == 0)
			{
				if (region.Selected && this.select2focusTimer.Enabled)
				{
					this.SelectRegions(SelectionType.None);
					region.Focused = true;
				}
				return;
			}
			List<RegionBase> moved = region.Selected ? this.GetSelectedRegions() : new List<RegionBase> { region };
			using (this.History.CreateTransaction(false))
			{
				this.SuppressLayout();
				try
				{
					foreach (RegionBase item in moved)
						item.Location = new Point(item.Location.X + dx, item.Location.Y + dy);
				}
				finally
				{
					this.ResumeLayout();
				}
			}
		}

		#endregion

		#region Layout, pages and scrolling

		public int SnapToGrid(int value)
		{
			return value - value % this.GridSize;
		}

		/// <summary>
		/// Holds back layout until the matching ResumeLayout.
		/// </summary>
		public void SuppressLayout()
		{
			this.layoutSuspended++;
		}

		public void ResumeLayout()
		{
			if (this.layoutSuspended > 0)
				this.layoutSuspended--;
			if (this.layoutSuspended == 0)
			{
				this.SortRegions();
				this.RefreshUI();
			}
		}

		/// <summary>
		/// Lays the pages out and stores the content and scroll sizes.
		/// </summary>
		public void UpdateScrollBars()
		{
			new PagesEnumerator<RegionBase>(this);
		}

		/// <summary>
		/// The view was resized.
		/// </summary>
		public void Resize(EventArgs e)
		{
			this.UpdateScrollBars();
			this.Invalidate();
		}

		/// <summary>
		/// The collapsed height above a place of the body: how far the regions there are drawn
		/// above their own location.
		/// </summary>
		public int GetCollapsedHeight(int y)
		{
			int result = 0;
			RegionsEnumerator regions = this.GetRegionsEnumerator();
			while (regions.MoveNext())
			{
				if (regions.Current.Location.Y - regions.CollapsedHeight > y)
					break;
				result = regions.CollapsedHeight;
			}
			return result;
		}

		/// <summary>
		/// The bounds, as drawn, of the selected or focused regions (selectedOnly) or of all shown
		/// regions; each region counts with at most maxHeight of its height.
		/// </summary>
		public Rectangle GetRegionsBounds(bool selectedOnly, int maxHeight)
		{
			Rectangle result = Rectangle.Empty;
			RegionsEnumerator regions = this.GetRegionsEnumerator();
			regions.FilterInvisible = true;
			while (regions.MoveNext())
			{
				if (selectedOnly && !regions.Selected && !regions.Current.Focused)
					continue;
				Rectangle bounds = new Rectangle(
					regions.Current.Location.X, regions.Current.Location.Y - regions.CollapsedHeight,
					regions.Current.Size.Width, System.Math.Min(regions.Current.Size.Height, maxHeight));
				result = result.IsEmpty ? bounds : Rectangle.Union(result, bounds);
			}
			return result;
		}

		/// <summary>
		/// Whether a document point lies on the page.
		/// </summary>
		public bool IsRegionInPage(DocumentPage page, Point location)
		{
			return page.OuterBounds.Contains(location);
		}

		/// <summary>
		/// The page the region is drawn on: the page with the given index when the region's top is
		/// on it, else the first page that holds it; null when no page does.
		/// </summary>
		public DocumentPage GetWorksheetPage(RegionBase region, int pageIndex)
		{
			DocumentPage found = null;
			PagesEnumerator<RegionBase> pages = new PagesEnumerator<RegionBase>(this);
			while (pages.MoveNext())
			{
				Point location = new Point(region.Location.X, region.Location.Y - region.CurrentCollapsedHeight);
				location.Offset(pages.Current.LogicalOffset);
				if (!pages.Current.InnerBounds.Contains(new Point(pages.Current.InnerBounds.X, location.Y)))
					continue;
				if (pages.Current.Index == pageIndex)
					return pages.Current;
				if (found == null)
					found = pages.Current;
			}
			return found;
		}

		/// <summary>
		/// Brings a part of the document (document coordinates) into view. The worksheet has no
		/// view of its own, so here it only repaints; a view that scrolls overrides this.
		/// </summary>
		public virtual void Scroll(ScrollBehavior behavior, Rectangle rect)
		{
			this.Invalidate();
		}

		public void ScrollToRegion(RegionBase region, bool reset)
		{
			if (reset)
				this.Scroll(ScrollBehavior.Reset, Rectangle.Empty);
			Rectangle bounds = region.InnerBounds;
			DocumentPage page = this.GetWorksheetPage(region, this.CurrentPage.Index);
			if (page != null)
				bounds.Offset(page.LogicalOffset.X, page.LogicalOffset.Y - region.CurrentCollapsedHeight);
			this.Scroll(ScrollBehavior.RegionCursor, bounds);
		}

		/// <summary>
		/// Brings a part of a region into view; rect is in the region's coordinates and an empty
		/// rect stands for the whole region.
		/// </summary>
		public void ScrollToContent(RegionBase region, RectangleF rect, bool reset)
		{
			if (rect.IsEmpty)
			{
				this.ScrollToRegion(region, reset);
				return;
			}
			if (reset)
				this.Scroll(ScrollBehavior.Reset, Rectangle.Empty);
			Rectangle bounds = Rectangle.Round(rect);
			DocumentPage page = this.GetWorksheetPage(region, this.CurrentPage.Index);
			if (page != null)
				bounds.Offset(page.LogicalOffset.X, page.LogicalOffset.Y - region.CurrentCollapsedHeight);
			this.Scroll(ScrollBehavior.RegionCursor, bounds);
		}

		#endregion

		#region Document

		/// <summary>
		/// Empties the worksheet for a new document: regions, history, parameters (the automatic
		/// evaluation and UI settings stay), metadata, page model and status. It is refused, with
		/// false, while a file is being opened or saved; a running evaluation is stopped.
		/// </summary>
		public bool Clear()
		{
			if (this.Status.Contains(DocumentStatusValue.Opening) || this.Status.Contains(DocumentStatusValue.Saving))
				return false;
			this.StopEvaluation();

			foreach (RegionsList list in this.RegionsManager.Lists)
			{
				foreach (RegionBase region in list.Objects)
				{
					region.FocusChanged -= this.Region_FocusChanged;
					region.Resized -= this.Region_Resized;
				}
			}
			this.RegionsManager.Clear();
			this.CurrentRegion = null;

			WorksheetParams parameters = new WorksheetParams();
			parameters.AutoEvaluation = this.Params.AutoEvaluation;
			parameters.SuppressUI = this.Params.SuppressUI;
			this.Params = parameters;
			this.metaData = new Dictionary<string, WorksheetInfo>();
			this.pagesOptions = new PagesOptions();
			this.PageModel = new PageModel(this.SessionProfile.PageModel);
			this.History = new HistoryManager(this);
			this.Pointer.CurrentAction = CursorAction.None;
			this.Pointer.SetLocation(Point.Empty);
			this.Status.Reset();
			this.Search.Refresh();
			this.UpdateScrollBars();
			this.Invalidate();
			return true;
		}

		/// <summary>
		/// A context for reading or writing the file, with the worksheet's mode, size, status and
		/// UI setting.
		/// </summary>
		public FileContext GetFileContext(string fileName)
		{
			return new FileContext(this.SessionProfile, fileName)
			{
				Mode = this.Mode,
				SuppressUI = this.Params.SuppressUI,
				WorksheetSize = this.Size,
				worksheetStatus = this.Status.Value
			};
		}

		/// <summary>
		/// Tells the language notifier about the translatable part being edited, if any.
		/// </summary>
		public void VerifyLanguageNotifier()
		{
			if (this.LanguageNotifier == null || !this.HasCurrentRegion)
				return;
			RegionTranslatable region = this.CurrentRegion.GetFocusedPart() as RegionTranslatable;
			if (region != null)
				this.LanguageNotifier.Restart(region, false);
		}

		/// <summary>
		/// Takes what a plug-in read into the worksheet. A document brings its identity, metadata,
		/// page model and status along and becomes the saved starting point of the history;
		/// otherwise only the body regions come in, at the pointer and selected.
		/// </summary>
		internal void Load(List<RegionsList> regionsLists, FileContext context, bool document)
		{
			List<RegionBase> body = new List<RegionBase>();
			foreach (RegionsList list in regionsLists)
			{
				if (list.Placement != ContentPlacement.Header && list.Placement != ContentPlacement.Footer)
					body.AddRange(list.Objects);
			}
			if (!document)
			{
				this.SelectRegions(SelectionType.None);
				this.CreateRegions(body, true, LocationCorrectionMode.CorrectWithCursor);
				return;
			}

			this.Params.Id = context.Id;
			this.Params.Revision = context.Revision;
			this.Params.FileName = context.FileName;
			this.Params.Shortcut = context.Shortcut;
			this.Params.GeneratorVersion = context.GeneratorVersion;
			this.metaData = new Dictionary<string, WorksheetInfo>(context.MetaData);
			this.pagesOptions = context.PagesOptions;
			this.PageModel = new PageModel(context.PageModel);
			string title = this.MetaContext.MetaData.Title;
			this.Params.Title = string.IsNullOrEmpty(title) ? System.IO.Path.GetFileName(context.FileName) : title;
			using (this.History.CreateTransaction(true))
			{
				this.SuppressLayout();
				try
				{
					foreach (RegionsList list in regionsLists)
					{
						if (list.Placement == ContentPlacement.Header || list.Placement == ContentPlacement.Footer)
							this.AddRegionsList(list);
					}
					this.CreateRegions(body, false, LocationCorrectionMode.PreserveOriginal);
				}
				finally
				{
					this.ResumeLayout();
				}
			}
			this.History.MarkAsInitial();
			this.History.MarkAsSaved();
			if (context.worksheetStatus != DocumentStatusValue.Editable)
				this.Status.Add(context.worksheetStatus);
		}

		#endregion
	}
}
