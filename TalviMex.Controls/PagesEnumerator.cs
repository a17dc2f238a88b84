using System.Drawing;
using TalviMex.Drawing;
using TalviMex.Manager;

namespace TalviMex.Controls
{
	/// <summary>
	/// Lays out the pages of a document and walks them; given a graphics, it paints every page with
	/// its regions as it passes it.
	/// </summary>
	/// <remarks>
	/// Body regions share one flow of coordinates. In the Page and Pages view modes the flow is cut
	/// into pages of the canvas height (page i holds the regions whose top lies in
	/// [i * height, (i + 1) * height)), laid out in ColumnsCount columns with 18 units between them,
	/// and the header and footer lists are drawn in the top and bottom margins. Every other mode
	/// shows one page that grows with the content. A page's LogicalOffset turns coordinates of the
	/// placement being edited into document coordinates.
	/// </remarks>
	public class PagesEnumerator<T> where T : IDocumentObject
	{
		/// <summary>
		/// Space between pages, in document units.
		/// </summary>
		private const int PagesGap = 18;

		private readonly IDocument<T> doc;
		private readonly RectangleF view;
		private readonly IGraphics graphics;

		private bool paged;
		private int pagesCount;
		private int columns;
		private Size pageSize;
		private Size canvasSize;
		private int contentWidth;

		public DocumentPage Current { get; private set; }

		public int CurrentIndex { get; private set; }

		public PagesEnumerator(IDocument<T> doc) : this(doc, RectangleF.Empty, null) { }

		/// <summary>
		/// Pages outside view are reported as not visible.
		/// </summary>
		public PagesEnumerator(IDocument<T> doc, RectangleF view) : this(doc, view, null) { }

		public PagesEnumerator(IDocument<T> doc, IGraphics graphics) : this(doc, RectangleF.Empty, graphics) { }

		private PagesEnumerator(IDocument<T> doc, RectangleF view, IGraphics graphics)
		{
			this.doc = doc;
			this.view = view;
			this.graphics = graphics;
			this.Reset();
		}

		/// <summary>
		/// Measures the content again, stores the page count and the document's content size, and
		/// goes back before the first page.
		/// </summary>
		public void Reset()
		{
			PageModel model = this.doc.PageModel;
			this.paged = model.Mode == PageModelViewMode.Page || model.Mode == PageModelViewMode.Pages;
			this.columns = this.paged && this.doc.ObjectsManager.ColumnsCount > 1 ? this.doc.ObjectsManager.ColumnsCount : 1;
			PageMargins margins = model.Margins;

			int bottom = 0;
			int right = 0;
			ObjectsEnumerator<T> objects;
			if (this.doc.ObjectsManager.TryGetEnumerator(ContentPlacement.Content, 0, out objects))
			{
				objects.FilterInvisible = true;
				while (objects.MoveNext())
				{
					T obj = objects.Current;
					int objBottom = obj.Location.Y - objects.CollapsedHeight + obj.Size.Height;
					if (objBottom > bottom)
						bottom = objBottom;
					if (obj.Location.X + obj.Size.Width > right)
						right = obj.Location.X + obj.Size.Width;
				}
			}
			this.contentWidth = right + margins.Left + margins.Right;

			if (this.paged)
			{
				this.pageSize = model.Size;
				this.canvasSize = model.CanvasSize;
				this.pagesCount = this.canvasSize.Height > 0 ? (bottom + this.canvasSize.Height - 1) / this.canvasSize.Height : 1;
				if (this.pagesCount < 1)
					this.pagesCount = 1;
			}
			else
			{
				// One page as wide as the paper or the content, and as high as the paper or the
				// content plus one more paper height of room below it.
				this.pageSize = new Size(
					System.Math.Max(model.Size.Width, this.contentWidth),
					System.Math.Max(model.Size.Height, bottom + model.Size.Height + margins.Top + margins.Bottom));
				this.canvasSize = new Size(
					this.pageSize.Width - margins.Left - margins.Right,
					this.pageSize.Height - margins.Top - margins.Bottom);
				this.pagesCount = 1;
			}

			this.doc.ObjectsManager.IsChanged(this.pagesCount, this.pageSize.Height, margins.Top + margins.Bottom);
			int rows = (this.pagesCount + this.columns - 1) / this.columns;
			Size content = new Size(
				this.columns * this.pageSize.Width + (this.columns - 1) * PagesGap,
				rows * this.pageSize.Height + (rows - 1) * PagesGap);
			if (this.doc.ContentSize != content)
				this.doc.ContentSize = content;
			if (this.doc.ScrollSize != content)
				this.doc.ScrollSize = content;

			if (this.graphics != null)
				this.ClearPageOffsets();
			this.CurrentIndex = -1;
			this.Current = null;
		}

		/// <summary>
		/// Before painting, every region forgets the pages it was drawn on; painting adds them
		/// again, so a region repaints itself where it is shown.
		/// </summary>
		private void ClearPageOffsets()
		{
			foreach (ContentPlacement placement in new[] { ContentPlacement.Content, ContentPlacement.Header, ContentPlacement.Footer })
			{
				for (int index = 0; index < this.pagesCount; index++)
				{
					ObjectsEnumerator<T> objects;
					if (!this.doc.ObjectsManager.TryGetEnumerator(placement, index, out objects))
						continue;
					while (objects.MoveNext())
					{
						RegionBase region = (object)objects.Current as RegionBase;
						if (region != null)
							region.CurrentPageOffsets = new ParallelList<Point>();
					}
					if (placement == ContentPlacement.Content)
						break;
				}
			}
		}

		/// <summary>
		/// Goes to the next page, making it the document's current page when it has the current
		/// page's index, and paints it when a graphics was given. After the last page Current stays
		/// on that page.
		/// </summary>
		public bool MoveNext()
		{
			if (this.CurrentIndex + 1 >= this.pagesCount)
				return false;
			this.CurrentIndex++;
			this.Current = this.CreatePage(this.CurrentIndex);
			IObjectsManager<T> manager = this.doc.ObjectsManager;
			if (manager.CurrentPage == null || manager.CurrentPage.Index == this.CurrentIndex)
				manager.CurrentPage = this.Current;
			if (this.graphics != null)
				this.Paint(this.graphics);
			return true;
		}

		private DocumentPage CreatePage(int index)
		{
			PageMargins margins = this.doc.PageModel.Margins;
			int column = index % this.columns;
			int row = index / this.columns;
			Rectangle outer = new Rectangle(
				column * (this.pageSize.Width + PagesGap),
				row * (this.pageSize.Height + PagesGap),
				this.pageSize.Width,
				this.pageSize.Height);
			Rectangle inner = new Rectangle(outer.Left + margins.Left, outer.Top + margins.Top, this.canvasSize.Width, this.canvasSize.Height);
			Point origin = this.GetOrigin(index, outer, inner, this.doc.ObjectsManager.CurrentContentPlacement);
			bool visible = this.view.IsEmpty || this.view.IntersectsWith(outer);
			int width = this.paged ? this.contentWidth : outer.Width;
			return new DocumentPage(index, inner, outer, visible, 0, origin, origin, width, this.paged);
		}

		/// <summary>
		/// The document point where coordinates of the placement start on the page: the body flow
		/// (moved up by the pages before), the header band at the page top or the footer band
		/// under the inner bounds.
		/// </summary>
		private Point GetOrigin(int index, Rectangle outer, Rectangle inner, ContentPlacement placement)
		{
			switch (placement)
			{
				case ContentPlacement.Header:
					return new Point(inner.Left, outer.Top);
				case ContentPlacement.Footer:
					return new Point(inner.Left, inner.Bottom);
				default:
					return new Point(inner.Left, inner.Top - (this.paged ? index * this.canvasSize.Height : 0));
			}
		}

		/// <summary>
		/// Gives the objects of the placement being edited on the current page.
		/// </summary>
		public bool TryGetPageObjects(out ObjectsEnumerator<T> objects)
		{
			return this.doc.ObjectsManager.TryGetEnumerator(this.doc.ObjectsManager.CurrentContentPlacement, this.CurrentIndex, out objects);
		}

		/// <summary>
		/// Makes the current page the document's current page and puts the pointer at a point
		/// given relative to the page.
		/// </summary>
		public void SetCurrentContext(Point location)
		{
			this.doc.ObjectsManager.CurrentPage = this.Current;
			this.doc.Pointer.SetLocation(location);
		}

		/// <summary>
		/// As SetCurrentContext, with the point given in document coordinates.
		/// </summary>
		public void SetCurrentContextRaw(Point location)
		{
			location.Offset(-this.Current.LogicalOffset.X, -this.Current.LogicalOffset.Y);
			this.SetCurrentContext(location);
		}

		#region Painting

		private void Paint(IGraphics g)
		{
			DocumentPage page = this.Current;
			g.FillRectangle(new ColorBrush(TalviMexColors.Background), page.OuterBounds.X, page.OuterBounds.Y, page.OuterBounds.Width, page.OuterBounds.Height);
			if (this.paged)
				g.DrawRectangle(ColorPens.Gray, page.OuterBounds.X, page.OuterBounds.Y, page.OuterBounds.Width - 1, page.OuterBounds.Height - 1);
			if (this.doc.DrawGrid)
				this.PaintGrid(g, page.InnerBounds);

			ContextVariables context = new ContextVariables(page.Index + 1, this.pagesCount, this.doc.MetaContext);
			Point body = this.GetOrigin(page.Index, page.OuterBounds, page.InnerBounds, ContentPlacement.Content);
			g.SaveAndClip(page.InnerBounds);
			this.PaintObjects(g, ContentPlacement.Content, body, context);
			g.Restore();
			if (this.paged)
			{
				this.PaintObjects(g, ContentPlacement.Header, this.GetOrigin(page.Index, page.OuterBounds, page.InnerBounds, ContentPlacement.Header), context);
				this.PaintObjects(g, ContentPlacement.Footer, this.GetOrigin(page.Index, page.OuterBounds, page.InnerBounds, ContentPlacement.Footer), context);
			}

			// The pointer is a small cross at its location on the current page.
			if (this.doc.Focused && this.doc.Pointer.IsVisible && this.doc.ObjectsManager.CurrentPage.Index == page.Index)
			{
				float x = this.doc.Pointer.Location.X + page.LogicalOffset.X;
				float y = this.doc.Pointer.Location.Y + page.LogicalOffset.Y;
				g.DrawLine(ColorPens.Red, x + 4, y, x + 4, y + 8);
				g.DrawLine(ColorPens.Red, x, y + 4, x + 8, y + 4);
			}
		}

		/// <summary>
		/// Paints the visible objects of one placement whose top lies on the page, each inside its
		/// inner bounds less the region margins.
		/// </summary>
		private void PaintObjects(IGraphics g, ContentPlacement placement, Point origin, ContextVariables context)
		{
			ObjectsEnumerator<T> objects;
			if (!this.doc.ObjectsManager.TryGetEnumerator(placement, this.Current.Index, out objects))
				return;
			objects.FilterInvisible = true;
			bool body = placement == ContentPlacement.Content;
			int top = body && this.paged ? this.Current.Index * this.canvasSize.Height : int.MinValue;
			int bottom = body && this.paged ? top + this.canvasSize.Height : int.MaxValue;
			while (objects.MoveNext())
			{
				RegionBase region = (object)objects.Current as RegionBase;
				int y = objects.Current.Location.Y - objects.CollapsedHeight;
				if (region == null || y < top || y >= bottom)
					continue;
				region.CurrentMetaContext = context;
				region.CurrentPageOffsets.Add(origin);
				Rectangle bounds = region.InnerBounds;
				bounds.Offset(origin.X, origin.Y - objects.CollapsedHeight);
				region.OnPaint(new PaintEventOptions(g, new RectangleF(
					bounds.X + RegionConstants.HorizontalMargin,
					bounds.Y + RegionConstants.VerticalMargin,
					bounds.Width - 2 * RegionConstants.HorizontalMargin,
					bounds.Height - 2 * RegionConstants.VerticalMargin)));
			}
		}

		/// <summary>
		/// Dots at every grid step of the worksheet (9 units for other documents).
		/// </summary>
		private void PaintGrid(IGraphics g, Rectangle bounds)
		{
			Worksheet worksheet = this.doc as Worksheet;
			int step = worksheet != null ? worksheet.GridSize : 9;
			for (int y = bounds.Top; y < bounds.Bottom; y += step)
			{
				for (int x = bounds.Left; x < bounds.Right; x += step)
					g.FillRectangle(ColorBrushes.LightGray, x, y, 1, 1);
			}
		}

		#endregion
	}
}
