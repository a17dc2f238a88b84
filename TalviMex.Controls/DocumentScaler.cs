using System;
using System.Drawing;
using TalviMex.Drawing;
using TalviMex.Manager;

namespace TalviMex.Controls
{
	/// <summary>
	/// Maps between screen and page coordinates with screen = logic * ScaleFactorFull + OffsetFull,
	/// and paints the pages, selection handles, error box and header/footer hints in screen space
	/// after the page transform is restored.
	/// </summary>
	public class DocumentScaler<T> where T : IDocumentObject
	{
		#region Static Fields

		private static readonly ColorBrush selectionBrush = new ColorBrush(Color.FromArgb(60, Color.FromArgb(0, 120, 200)));
		private static readonly ColorPen selectionColor = new ColorPen(Color.FromArgb(51, 153, 255));

		#endregion

		#region Fields

		private PointF offsetInternal;
		private PointF startPntStore;
		private float scaleFactor;
		private float startScaleFactor;
		private bool isCentered;
		private int autoOffsetX;
		private int autoOffsetY;
		/// <summary>
		/// The base scale passed to the constructor multiplies every user scale, so ScaleFactorFull
		/// = scaleFactor * mostInitialScale. For example, 2 * 1.5 = 3.
		/// </summary>
		private readonly float mostInitialScale;
		private readonly PointF mostInitialOffset;
		private Rectangle objectBounds;
		private Rectangle selectionBounds;
		private string errorText;
		private Point errorLocation;
		private RectangleF selMove;
		private RectangleF selStart;
		private RectangleF selEnd;
		private bool realMove;
		private TouchSelectionType selType;
		private bool avoidMultiplePages;
		private float? width;
		private readonly FontInfo errorFont;
		private readonly FontInfo headerFooterFont;
		private readonly IDocument<T> doc;
		private readonly ColorBrush selPointerBrush = new ColorBrush(Color.FromArgb(180, 200, 10, 10));
		private readonly ColorPen selPointerPen = new ColorPen(Color.FromArgb(180, 200, 10, 10));
		/// <summary>
		/// This is the margin in pixels around pages. Fit modes subtract 4 * gap = 36 from the
		/// control width before computing the scale.
		/// </summary>
		private readonly int gap = 9;

		#endregion

		#region Offset private properties

		/// <summary>
		/// Offset without margins or content position calculations
		/// </summary>
		private PointF Offset
		{
			get => offsetInternal;
			// OffsetFull is recomputed on every assignment, so Offset must be set through this
			// property and never through offsetInternal, or drawing and hit-testing use a stale
			// origin.
			set
			{
				//this kludge is done, hoping, that Point version of this code is measured faster on W10M
				//as they should be processed as single-dimensional data, and everything is happened in the same memory area
				offsetInternal = SessionsManager.Current.Specifics.Platform == PlatformType.WindowsPhone ? (PointF)new Point((int)value.X, (int)value.Y) : value;

				PointF initial = InitialOffset;

				OffsetFull = new PointF(offsetInternal.X + initial.X, offsetInternal.Y + initial.Y);
			}
		}

		private PointF OffsetFull { get; set; }

		//most initial offset, provided by constructor, to calculate content placement at top left corner
		/// <summary>
		/// Most initial offset, provided by constructor, to calculate content placement at top left corner
		/// </summary>
		public PointF InitialOffset
		{
			get
			{
				PointF result = mostInitialOffset;

				// In continuous mode on WindowsPhone, the content origin moves down by one gap.
				if (SessionsManager.Current.Specifics.Platform == PlatformType.WindowsPhone && doc.PageModel.Mode == PageModelViewMode.Continuous)
				{
					result.Y += gap;
				}

				return result;
			}
		}

		#endregion

		#region Public Properties

		public ScaleMode ScaleMode { get; set; }

		public float ScaleFactor
		{
			get => scaleFactor;
			// Setting the scale from outside switches to Manual, so Paint stops overwriting it
			// with a fit-to-width or fit-to-page value.
			set
			{
				this.ScaleMode = ScaleMode.Manual;
				this.SetScaleFactor(value);
			}
		}
		public float ScaleFactorFull
		{
			get;
			private set;
		}

		public float BottomExtraMargin
		{
			get
			{
				// Continuous mode keeps 4 * gap = 36 extra pixels of scroll room below the last
				// page. Move adds this to the content height.
				return this.doc.PageModel.Mode == PageModelViewMode.Continuous ? 4 * this.gap : 0f;
			}
		}

		public bool TouchControlsVisible { get; set; }

		#endregion

		public DocumentScaler(IDocument<T> doc, float initialScale, Point initialOffset)
		{
			this.doc = doc;
			this.mostInitialScale = initialScale;
			this.mostInitialOffset = (PointF)initialOffset;

			this.TouchControlsVisible = true;

			this.headerFooterFont = new FontInfo(TalviMex.Drawing.Graphics.Specifics.GenericSansSerif,
                8.25f * mostInitialScale, FontfaceStyle.Regular);
            this.errorFont = new FontInfo(TalviMex.Drawing.Graphics.Specifics.GenericSerif,
                8.25f * mostInitialScale, FontfaceStyle.Regular);

			// ResetPosition assigns through the properties, so ScaleFactorFull and OffsetFull get
			// values before the first Paint.
			ResetPosition();
		}

		public void ResetPosition()
		{
			this.ScaleFactor = 1f;
			this.startScaleFactor = ScaleFactor;

			this.Offset = PointF.Empty;
			this.startPntStore = this.Offset;

			this.isCentered = true;
		}

		private void SetScaleFactor(float value)
		{
			// The scale is clamped to the range [0.25, 50]. Any value above 50 becomes 20 in
			// ContentWidth mode instead of 50, so a narrow content does not force the maximum
			// zoom.
			if (value > 50f)
			{
				value = this.ScaleMode == ScaleMode.ContentWidth ? 20 : 50;
			}
			else if (value < 0.25f)
			{
				value = 0.25f;
			}

			// An unchanged value returns early. The first call still sets ScaleFactorFull, because
			// scaleFactor starts at 0 and 0 lies outside the clamped range.
			if (scaleFactor == value) return;
			scaleFactor = value;

			this.ScaleFactorFull = scaleFactor * mostInitialScale;
		}

		#region Painting

		/// <summary>
		/// Paint
		/// </summary>
		public void Paint(IGraphics g, RectangleF bounds)
		{
			g.Save();

			switch (this.ScaleMode)
			{
				case ScaleMode.PageWidth:
					// A zero page or content size leaves the previous scale in place, which avoids
					// dividing by zero.
					if (doc.PageModel.Size.Width != 0)
					{
						// The fit scale is divided by mostInitialScale so that ScaleFactorFull,
						// not ScaleFactor, fits the width. For example, a control 1036 wide with a
						// page 500 wide gives (1036 - 36) / 500 = 2.
						this.SetScaleFactor(((doc.Size.Width - 4 * this.gap) / (float)doc.PageModel.Size.Width) / mostInitialScale);
					}
					break;
				case ScaleMode.ContentWidth:
					if (doc.ContentSize.Width != 0)
					{
						this.SetScaleFactor(((doc.Size.Width - 4 * this.gap) / (float)doc.ContentSize.Width) / mostInitialScale);
					}
					break;
				case ScaleMode.FullPage:
					if (doc.PageModel.Size.Width != 0 && doc.PageModel.Size.Height != 0)
					{
						float factorWidth = (doc.Size.Width - 4 * this.gap) / (float)doc.PageModel.Size.Width;
						float factorHeight = (doc.Size.Height - 4 * this.gap) / (float)doc.PageModel.Size.Height;
						// The smaller of the two axis factors is used so the whole page fits both
						// ways.
						this.SetScaleFactor(System.Math.Min(factorWidth, factorHeight) / mostInitialScale);
					}
					break;
			}

			PointF pointAuto = this.Offset;
			if (doc.PageModel.Mode == PageModelViewMode.Continuous)
			{
				float centeringDelta = 0f;
				bool keepAtBottom = false;
				// After a pan or zoom, a change in control width shifts X by half the width
				// change, so the visible centre stays where it was.
				if (this.width != null && !this.isCentered)
				{
					if (doc.Size.Width - this.width != 0)
					{
						keepAtBottom = SessionsManager.Current.Specifics.Platform == PlatformType.WindowsPhone;
					}
					centeringDelta = doc.Size.Width - this.width.Value;
				}
				this.width = doc.Size.Width;
				float xx = this.ScaleFactorFull * doc.ContentSize.Width;
				// Content narrower than the control is centred, with a minimum margin of one gap.
				// Otherwise the user offset is kept, shifted by half the width change.
				if (xx == 0 || !(this.isCentered || keepAtBottom || (doc.Size.Width - xx) > 0))
				{
					pointAuto.X += centeringDelta / 2f;
				}
				else
				{
					pointAuto.X = (doc.Size.Width - xx) / 2f;
					if (pointAuto.X < this.gap)
					{
						pointAuto.X = this.gap;
					}
					// This records the automatic centring offset, so leaving continuous mode can
					// subtract it again.
					autoOffsetX = (int)pointAuto.X;
				}

				if (this.isCentered)
				{
					pointAuto.Y = this.gap;
					if (SessionsManager.Current.Specifics.Platform != PlatformType.WindowsPhone
					    && pointAuto.X <= 0f)
					{
						// On platforms other than WindowsPhone, when the content is not inset
						// horizontally, the top margin scrolls off so the view starts at the page
						// content.
						pointAuto.Y -= doc.PageModel.Margins.Top * this.ScaleFactorFull;
					}
					this.autoOffsetY = (int)pointAuto.Y;
				}
				else if (autoOffsetY == 0)
				{
					this.autoOffsetY = this.gap;
					pointAuto.Y += this.autoOffsetY;
				}
			}
			else
			{
				// The automatic continuous-mode offsets are undone once when another mode is
				// entered, and then cleared so they are not subtracted again.
				if (autoOffsetX != 0 || autoOffsetY != 0)
				{
					pointAuto.X -= this.autoOffsetX;
					pointAuto.Y -= this.autoOffsetY;
					this.autoOffsetX = 0;
					this.autoOffsetY = 0;
				}
			}
			// The offset must be stored before the transform and the later GetScreenPoint calls,
			// because both read OffsetFull.
			Offset = pointAuto;
			// The zoom anchor follows every repaint, because Paint may have moved the offset.
			this.startPntStore = Offset;
			this.startScaleFactor = ScaleFactor;
			g.Translate(OffsetFull.X, OffsetFull.Y);
			g.Scale(ScaleFactorFull);

			RectangleF view = GetLogicBounds(bounds.Left, bounds.Top, bounds.Width, bounds.Height);

			PaintEventOptions ev = new PaintEventOptions(g, view);
			Draw(ev);

			// Tooltips, the error box and touch handles are drawn after Restore, in unscaled
			// screen pixels, so they keep a constant size at any zoom.
			g.Restore();

			if (doc.ObjectsManager.CurrentContentPlacement != ContentPlacement.None)
			{
				PagesEnumerator<T> en = new PagesEnumerator<T>(doc, view);
				while (en.MoveNext())
				{
					if (!en.Current.IsVisible)
					{
						continue;
					}

					DrawHeaderFooterTooltips(en.Current, g,
					                         doc.SessionProfile.CurrentLanguage.StringsGUI[692],
					                         ContentPlacement.Header);
					DrawHeaderFooterTooltips(en.Current, g,
					                         doc.SessionProfile.CurrentLanguage.StringsGUI[693],
					                         ContentPlacement.Footer);
				}
			}

			#region Draw status line

			if (!string.IsNullOrEmpty(errorText))
			{
				DrawError(g, GetScreenPoint(errorLocation.X, errorLocation.Y));
			}

			if (TouchControlsVisible)
			{
				if (selectionBounds.IsEmpty == false)
				{
					DrawSelectionPointer(g, GetScreenPoint(selectionBounds.Left, selectionBounds.Top),
					                     false);
					DrawSelectionPointer(g, GetScreenPoint(selectionBounds.Right, selectionBounds.Bottom),
					                     true);
				}
				else if (objectBounds.IsEmpty == false)
				{
					DrawObjectMover(g, GetScreenPoint(objectBounds.Left, objectBounds.Top));
				}
			}

			#endregion
		}

		private void Draw(PaintEventOptions e)
		{
			// A zero-sized clip area draws nothing and leaves the column count untouched.
			if (e.ClipRectangle.Width == 0f || e.ClipRectangle.Height == 0f) return;

			int firstColumnsCount = doc.ObjectsManager.ColumnsCount;

			bool showMultiplePages = doc.MultiplePages;

			RectangleF visibleBounds = this.GetVisibleDocumentBounds();

			// Each page column is taken to need the page width plus 18 logical units. The result
			// truncates and can be 0.
			int columnsCount = (int)visibleBounds.Width / (doc.PageModel.Size.Width + 18);

			bool isContinuous = doc.PageModel.Mode == PageModelViewMode.Continuous;

			if (avoidMultiplePages || !doc.MultiplePages || !isContinuous)
			{
				doc.ObjectsManager.ColumnsCount = 1;
			}
			else if (!visibleBounds.IsEmpty)
			{
				doc.ObjectsManager.ColumnsCount = columnsCount;

				if (doc.ObjectsManager.ColumnsCount == 0)
				{
					doc.ObjectsManager.ColumnsCount = 1;
				}
			}

			bool needToBreakIntoPages = false;

			PagesEnumerator<T> en = new PagesEnumerator<T>(doc, e.Graphics);
			while (en.MoveNext())
			{
				if (isContinuous)
				{
					if (en.Current.ContentWidth > doc.PageModel.Size.Width)
					{
						needToBreakIntoPages = true;
					}
				}
			}

			// This is remembered for the next Paint. Content wider than a page in continuous
			// multi-page mode forces a single column from then on.
			avoidMultiplePages = !isContinuous || (doc.MultiplePages && needToBreakIntoPages);

			// When the column count changed, the enumerator runs again under the final count, so
			// page layout matches the columns before the selection is drawn.
			if (firstColumnsCount != doc.ObjectsManager.ColumnsCount ||
			    (avoidMultiplePages && doc.ObjectsManager.ColumnsCount != 1 ||
			     !avoidMultiplePages && doc.MultiplePages && (columnsCount > doc.ObjectsManager.ColumnsCount)))
			{
				if (avoidMultiplePages || doc.ObjectsManager.ColumnsCount < 1)
				{
					doc.ObjectsManager.ColumnsCount = 1;
				}
				else if (!avoidMultiplePages && doc.MultiplePages && (columnsCount > doc.ObjectsManager.ColumnsCount))
				{
					doc.ObjectsManager.ColumnsCount = columnsCount;
				}

				en.Reset();
				while (en.MoveNext())
				{
					;
				}
			}

			#region Draw page selection

			if (doc.Focused)
			{
				if (doc.Pointer.CurrentAction == CursorAction.SelectionRectangle)
				{
					Rectangle currentSelectionRectangle = doc.Pointer.GetRectangle();
					// The pointer rectangle is relative to the current page, so that page's
					// logical offset is added. The width and height shrink by 1 so the outline
					// stays inside the area.
					currentSelectionRectangle = new Rectangle(
						currentSelectionRectangle.Left + doc.ObjectsManager.CurrentPage.LogicalOffset.X,
						currentSelectionRectangle.Top + doc.ObjectsManager.CurrentPage.LogicalOffset.Y,
						currentSelectionRectangle.Width - 1, currentSelectionRectangle.Height - 1);
					GraphicsExtensions.FillRectangle(e.Graphics, DocumentScaler<T>.selectionBrush, currentSelectionRectangle);
					GraphicsExtensions.DrawRectangle(e.Graphics, DocumentScaler<T>.selectionColor, currentSelectionRectangle);
				}
				if (doc.Pointer.CurrentAction == CursorAction.Dragging)
				{
					foreach (Rectangle rect in doc.Pointer.selectedBounds)
					{
						Rectangle currentRect = new Rectangle(rect.Left + doc.ObjectsManager.CurrentPage.LogicalOffset.X + 1,
						                                       rect.Top + doc.ObjectsManager.CurrentPage.LogicalOffset.Y + 1,
						                                       rect.Width - 3, rect.Height - 3);

						GraphicsExtensions.DrawRectangle(e.Graphics, DocumentScaler<T>.selectionColor, currentRect);
					}
				}
			}

			#endregion
		}

		private void DrawHeaderFooterTooltips(DocumentPage page, IGraphics g, string text, ContentPlacement placement)
		{
			string tooltip = text;
			SizeF tooltipSize = g.MeasureString(tooltip, this.headerFooterFont);
			SizeF sizeBack = new SizeF(tooltipSize.Width + 10, tooltipSize.Height + 10);
			// The hint is skipped when its pixel width is larger than the page's logical inner
			// width.
			if (sizeBack.Width > page.InnerBounds.Width)
			{
				return;
			}

			// The box size is in screen pixels, so it is divided by the scale to right-align it
			// inside the page in logic units.
			float x = page.InnerBounds.Right - sizeBack.Width / this.ScaleFactorFull;
			float y;
			if (placement == ContentPlacement.Header)
			{
				y = page.InnerBounds.Top;
			}
			else
			{
				y = page.InnerBounds.Bottom - sizeBack.Height / this.ScaleFactorFull;
			}

			PointF p = GetScreenPoint(x, y);

			RectangleF r = new RectangleF(p, sizeBack);

			g.FillRectangle(ColorBrushes.White, r);
			g.DrawRectangle(ColorPens.Gray, r);
			g.DrawString(tooltip, headerFooterFont, ColorBrushes.Black, r.Left + 5, r.Top + 5);
		}

		#endregion

		/// <summary>
		/// Gets document bounds, visible on the screen
		/// </summary>
		/// <returns></returns>
		public RectangleF GetVisibleDocumentBounds()
		{
			return this.GetLogicBounds(0, 0, doc.Size.Width, doc.Size.Height);
		}

		#region Touch support

		/// <summary>
		/// This should handle the StartMove event from the DocumentControl class.
		/// </summary>
		/// <param name="pnt">The point on which the move started.</param>
		public void HandleStartMove(PointF pnt)
		{
			// Hit areas come from the last Paint. The left handle takes priority over the right
			// handle, then the mover.
			if (this.IsSelectionStart(pnt))
			{
				this.selType = TouchSelectionType.LeftSelector;
			}
			else if (this.IsSelectionEnd(pnt))
			{
				this.selType = TouchSelectionType.RightSelector;
			}
			else if (this.IsFocused(pnt))
			{
				this.selType = TouchSelectionType.Move;
			}
			else
			{
				this.selType = TouchSelectionType.None;
			}
		}

		/// <summary>
		/// This should handle the EndMove event from the DocumentControl class.
		/// </summary>
		/// <param name="pnt">The point on which the move ended.</param>
		///<returns>True if the user moved his finger since the start of the full move, false otherwise.</returns>
		public bool HandleEndMove(PointF pnt)
		{
			// The move flag is read before clearing, so each gesture reports only its own
			// movement.
			var ret = this.realMove;
			this.selType = TouchSelectionType.None;
			this.realMove = false;
			return ret;
		}

		/// <summary>
		/// This should handle the Move event from the DocumentControl class.
		/// </summary>
		/// <param name="pnt">The point on which the move has taken place.</param>
		/// <param name="distanceX">The x distance between the start of the move and the pnt.</param>
		/// <param name="distanceY">The y distance between the start of the move and the pnt.</param>
		/// <param name="pnt1">The new point for the first selection point. Only assigned if LeftSelector (SelectionPointer.Type==0).</param>
		/// <param name="pnt2">The new point for the second selection point. Only assigned if RightSelector (SelectionPointer.Type==1).</param>
		/// <returns>The type of touch selection it is.</returns>
		public TouchSelectionType HandleMove(PointF pnt, float distanceX, float distanceY,out Point pnt1, out Point pnt2)
		{
			pnt1 = Point.Empty;
			pnt2 = Point.Empty;

			if (selType == TouchSelectionType.LeftSelector)
			{
				// The finger distance is converted by ScaleFactorFull and truncated to whole
				// units.
				pnt1 = new Point((int)(distanceX / ScaleFactorFull), (int)(distanceY / ScaleFactorFull));
			}
			else if (selType == TouchSelectionType.RightSelector)
			{
				pnt2 = new Point((int)(distanceX / ScaleFactorFull), (int)(distanceY / ScaleFactorFull));
			}
			else if(selType == TouchSelectionType.Move)
			{
				this.realMove = true;
			}

			return this.selType;
		}

		/// <summary>
		/// Checks if the touch support has an active selection.
		/// </summary>
		/// <returns>True if so, false otherwise.</returns>
		public bool HasSelection
		{
			get{ return selectionBounds != Rectangle.Empty; }
		}

		/// <summary>
		/// Sets the document status from the specified document.
		/// This should only be called by the document that has implemented the TouchSupport.
		/// </summary>
		/// <param name="objectBounds"></param>
		/// <param name="selectionBounds"></param>
		/// <param name="errorText"></param>
		/// <param name="errorLocation"></param>
		public void SetDocumentStatus(Rectangle objectBounds, Rectangle selectionBounds, string errorText, Point errorLocation)
		{
			this.objectBounds = objectBounds;
			this.selectionBounds = selectionBounds;
			this.errorText = errorText;
			this.errorLocation = errorLocation;
		}

		public bool IsSelectionStart(PointF pnt)
		{
			return selStart.Contains(pnt);
		}

		public bool IsSelectionEnd(PointF pnt)
		{
			return selEnd.Contains(pnt);
		}

		public bool IsFocused(PointF pnt)
		{
			return selMove.Contains(pnt);
		}

		#endregion

		#region Methods

		private void DrawError(IGraphics g, PointF point)
		{
			SizeF stringSize = g.MeasureString(this.errorText, this.errorFont, GlobalProfile.ToScreenDpi(140), StringOptions.GenericDefault);
			float corr = GlobalProfile.ToScreenDpi(1);
			g.FillRectangle(new ColorBrush(SystemSpecificColors.Info), point.X, point.Y, stringSize.Width + 2f * corr, stringSize.Height + 2f * corr);
			g.DrawRectangle(ColorPens.Black, point.X, point.Y, stringSize.Width + 2f * corr, stringSize.Height + 2f * corr);
			g.DrawString(this.errorText, this.errorFont, ColorBrushes.Black, point.X + corr, point.Y + corr, GlobalProfile.ToScreenDpi(140), StringOptions.GenericDefault);
		}

		private void DrawObjectMover(IGraphics g, PointF point)
		{
			float selSquare = GlobalProfile.ToScreenDpi(8);
			float selSquareHalf = selSquare / 2f;
			float centerHalfPoints = selSquareHalf / 2f;
			// The handle sits to the left of the object's top-left corner and is 1.5 squares wide
			// by 4 squares tall. Its hit area is then inflated by one square on every side for
			// easier touching.
			this.selMove = new RectangleF(point.X - selSquare - selSquareHalf, point.Y,
			                              1.5f * selSquare, 4f * selSquare);

			g.FillRoundedRectangle(this.selPointerBrush, this.selMove.Left, this.selMove.Top, this.selMove.Width, this.selMove.Height, selSquareHalf);

			// Dots repeat every half square down the handle. The top row has two dots and every
			// later row has three.
			for (float i = this.selMove.Top + selSquareHalf; i <= this.selMove.Bottom - selSquareHalf; i += selSquareHalf)
			{
				float x = this.selMove.Left + this.selMove.Width / 2f - centerHalfPoints / 2;
				g.FillEllipse(ColorBrushes.White, x - selSquareHalf / 2, i - centerHalfPoints / 2, centerHalfPoints, centerHalfPoints);
				g.FillEllipse(ColorBrushes.White, x + selSquareHalf / 2, i - centerHalfPoints / 2, centerHalfPoints, centerHalfPoints);
				if (i != this.selMove.Top + selSquareHalf)
				{
					g.FillEllipse(ColorBrushes.White, x,
					              i - centerHalfPoints / 2 - selSquareHalf / 2, centerHalfPoints,
					              centerHalfPoints);
				}
			}

			this.selMove.Inflate(selSquare, selSquare);
		}

		private void DrawSelectionPointer(IGraphics g, PointF point, bool reverse)
		{
			float selSquare = GlobalProfile.ToScreenDpi(8);
			float startAngle, sweepAngle, right, bottom;
			if (reverse)
			{
				startAngle = -30f;
				sweepAngle = 240f;
				right = selSquare;
				bottom = 3 * selSquare;
			}
			else
			{
				startAngle = 30f;
				sweepAngle = -240f;
				right = -3 * selSquare;
				bottom = -selSquare;
			}

			PathStep[] ps = new PathStep[]
				             {
				             	new PathMoveTo(point.X, point.Y),
				             	new PathArcTo(point.X - selSquare, point.Y + right, selSquare - -selSquare, bottom - right,
				             	              startAngle, sweepAngle)
				             };

			RectangleF outline = g.DrawPath(this.selPointerPen, ps, true);
			g.FillPath(this.selPointerBrush, ps);

			if (reverse)
			{
				this.selEnd = outline;
				// The hit area is the drawn outline grown by one square on each side.
				this.selEnd.Inflate(selSquare, selSquare);
			}
			else
			{
				this.selStart = outline;
				this.selStart.Inflate(selSquare, selSquare);
			}
		}

		#endregion

		#region Transformations

		/// <summary>
		/// Converts screen to logic point
		/// </summary>
		/// <param name="x">Horizontal screen coordinate</param>
		/// <param name="y">Vertical screen coordinate</param>
		/// <returns>PointF object</returns>
		public PointF GetLogicPoint(float x, float y)
		{
			// This inverts GetScreenPoint. ScaleFactorFull is never 0, because the scale is
			// clamped to at least 0.25.
			return new PointF((x - OffsetFull.X) / ScaleFactorFull, (y - OffsetFull.Y) / ScaleFactorFull);
		}

		/// <summary>
		/// Converts screen to logic size
		/// </summary>
		/// <param name="width">Width in screen dimensions</param>
		/// <param name="height">Height in screen dimensions</param>
		/// <returns>SizeF object</returns>
		public SizeF GetLogicSize(float width, float height)
		{
			return new SizeF(width / ScaleFactorFull, height / ScaleFactorFull);
		}

		/// <summary>
		/// Converts screen to logic bounds
		/// </summary>
		/// <param name="left">Left value in screen coordinates</param>
		/// <param name="top">Top value in screen coordinates</param>
		/// <param name="width">Width in screen dimensions</param>
		/// <param name="height">Height in screen dimensions</param>
		/// <returns>RectangleF object</returns>
		public RectangleF GetLogicBounds(float left, float top, float width, float height)
		{
			PointF loc = GetLogicPoint(left, top);
			SizeF size = GetLogicSize(width, height);
			return new RectangleF(loc, size);
		}

		/// <summary>
		/// Converts logic to screen point
		/// </summary>
		/// <param name="x">Horizontal logic coordinate</param>
		/// <param name="y">Vertical logic coordinate</param>
		/// <returns>Point object</returns>
		public PointF GetScreenPoint(float x, float y)
		{
			return new PointF(x * ScaleFactorFull + OffsetFull.X, y * ScaleFactorFull + OffsetFull.Y);
		}

		/// <summary>
		/// Converts logic to screen size
		/// </summary>
		/// <param name="width">Width in logic dimensions</param>
		/// <param name="height">Height in logic dimensions</param>
		/// <returns>Size object</returns>
		public SizeF GetScreenSize(float width, float height)
		{
			return new SizeF(width * ScaleFactorFull, height * ScaleFactorFull);
		}

		#endregion

		#region Internal

		/// <summary>
		/// Sets position of the document
		/// </summary>
		public void DoMove(float distanceX, float distanceY, RectangleF viewBounds, RectangleF contentBounds)
		{
			PointF point = this.Move(distanceX, distanceY, viewBounds, contentBounds);

			// Any pan ends automatic centring, and the pan position becomes the anchor for the
			// next zoom.
			isCentered = false;
			this.Offset = point;
			startPntStore = this.Offset;
			startScaleFactor = ScaleFactor;
		}

		private PointF Move(float distanceX, float distanceY, RectangleF viewBounds, RectangleF contentBounds)
		{
			PointF point = this.Offset;
			point.X -= distanceX;
			point.Y -= distanceY;
			if (SessionsManager.Current.Specifics.Platform != PlatformType.WindowsPhone)
			{
				// Content bounds are converted to screen size. The view is reduced by the
				// content's start so the end can be tested against the remaining space.
				SizeF startSize = GetScreenSize(contentBounds.Left, contentBounds.Top);
				SizeF viewSize = new SizeF(viewBounds.Width - startSize.Width, viewBounds.Height - startSize.Height);
				SizeF endSize = GetScreenSize(contentBounds.Right, contentBounds.Bottom);

				if (endSize.Width > viewSize.Width)
				{
					// Panning is clamped so horizontal overflow can never expose more than one gap
					// of blank space at either edge.
					if (point.X > this.gap)
					{
						point.X = this.gap;
					}
					else
						if (point.X + endSize.Width < viewSize.Width - this.gap)
						{
							point.X = viewSize.Width - endSize.Width - this.gap;
						}
				}
				// Content shorter than the view, including the bottom extra margin, is pinned to
				// the top gap.
				if (point.Y > this.gap || (endSize.Height + this.BottomExtraMargin) < viewSize.Height)
				{
					point.Y = this.gap;
				}
				else
				{
					if (point.Y + endSize.Height < viewSize.Height - this.BottomExtraMargin - this.gap)
					{
						point.Y = viewSize.Height - this.BottomExtraMargin - endSize.Height - this.gap;
					}
				}
			}
			return point;
		}

		/// <summary>
		/// Zoomes the document
		/// </summary>
		public void DoZoom(float factor, float focusX, float focusY, RectangleF viewBounds, bool doubleTap)
		{
			isCentered = false;
			this.ScaleFactor *= factor;

			if (doubleTap && ScaleFactor > 8)
			{
				ScaleFactor = 0.5f;
			}

			// The zoom is computed from the anchor and scale stored together at the last pan,
			// double tap or repaint.
			float width = ((viewBounds.Width / startScaleFactor) * ScaleFactor) - viewBounds.Width;
			float height = ((viewBounds.Height / startScaleFactor) * ScaleFactor) - viewBounds.Height;
			// The extra size is spread in proportion to focus / view, which keeps the focus point
			// fixed. A focus of 0 divides by infinity, and the term becomes 0.
			PointF dPoint = new PointF((startPntStore.X / startScaleFactor) * ScaleFactor - width / (viewBounds.Width / focusX),
			                           (startPntStore.Y / startScaleFactor) * ScaleFactor - height / (viewBounds.Height / focusY));

			this.Offset = dPoint;

			// A double tap re-anchors here. Otherwise the anchor is reset by the next pan or
			// repaint.
			if (doubleTap)
			{
				this.startPntStore = this.Offset;
				this.startScaleFactor = ScaleFactor;
			}
		}

		#endregion
	}
}
