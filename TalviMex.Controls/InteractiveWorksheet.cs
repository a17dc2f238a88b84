/*
 * Adapts the shared Worksheet model to a pointer- and touch-driven view, routing input, zoom and
 * pan through a DocumentScaler that maps screen coordinates to logical document coordinates.
 * Pointer events with a zero count are drag gestures handled by the scaler, and other events
 * become logical points passed to the base worksheet. While the current region is dragged, its
 * start location and a fractional running location are kept in fields, so it can snap to the grid
 * as it moves. On release, the move is committed as one history transaction. Selection and caret
 * rectangles are recomputed and pushed to the scaler together with error text. The class also
 * builds the on-screen keypad layouts and opens files asynchronously, resetting the view when
 * loading completes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

using TalviMex.Manager;

namespace TalviMex.Controls
{
	#region InteractiveWorksheet

	/// <summary>
	/// Worksheet bound to a scaled, pannable view: every coordinate that comes from the screen is
	/// converted through drawer before it reaches the base worksheet or a region.
	/// </summary>
	public class InteractiveWorksheet : Worksheet
	{
		#region Instance data

		/// <summary>
		/// Caret selection corners in region-local coordinates. UpdateSelectionBounds captures them
		/// when no gesture is in progress, and Sheet_OnRegionSelectionChangeEvent shifts them by
		/// gesture deltas.
		/// </summary>
		Point selStartUser;
		Point selEndUser;
		/// <summary>
		/// Region location captured at the first move step of a drag. Point.Empty marks that no
		/// drag has started, and MouseUp resets it to that value.
		/// </summary>
		Point startRegionLocation;
		/// <summary>
		/// Unsnapped, fractional location built up from drag deltas, so small moves below one grid
		/// cell add up instead of being lost to integer rounding on each step.
		/// </summary>
		PointF movingRegionLocation;
		/// <summary>
		/// Canvas size given to OpenFile, kept so Ctx_OnActionCompleted can reset the view after
		/// the asynchronous load finishes.
		/// </summary>
		SizeF canvasSizeOnOpen;

        /// <summary>
        /// Cache behind Examples; null until first read.
        /// </summary>
        List<DataFile> examples;

		#endregion

		#region Instance props

		/// <summary>
		/// Loaded lazily on first access from the session's built-in example files, then the same
		/// list is returned on every later call.
		/// </summary>
		public List<DataFile> Examples
        {
            get
            {
                if (examples == null)
                {
					examples = DataFiles.LoadFilesInfo(SessionProfile, SessionsManager.Current.GetFiles(FileTypes.Examples, FileOrigins.BuiltIn), true);
				}

				return this.examples;
            }
        }
		/// <summary>
		/// Always reports focus, whatever the host view's state.
		/// </summary>
		public override bool Focused
		{
			get { return true; }
		}

		#endregion

		/// <summary>
		/// When overlayOnTop is set, the scaler origin is shifted down by 9 logical units. The
		/// constructor subscribes to status changes so clipboard and selection state stay in sync,
		/// and it gives the new document a generated name.
		/// </summary>
		public InteractiveWorksheet(SessionProfile sessionProfile, PresentationMode mode, float initialScale, bool overlayOnTop, bool touchControlsVisible) :
			base(sessionProfile, mode)
		{
			this.drawer = new DocumentScaler<RegionBase>(this, initialScale, new Point(0,overlayOnTop ? 9 : 0));
			this.drawer.TouchControlsVisible = touchControlsVisible;
			this.WorksheetStatusChanged += this.Sheet_WorksheetStatusChanged;
			GenerateFileName();
		}
		void GenerateFileName()
		{
			// Produces NewWorksheet_N.sm with N from 0 to 999. The Random is seeded with the
			// current second (0–59), so calls within the same second give the same N.
			var s = string.Format("NewWorksheet_{0}.sm", new Random(DateTime.Now.Second).Next(1000));
			// Title and file name are set to the same generated string.
			this.Params.Title = s;
			this.Params.FileName = s;
		}
		#region Samples

		#endregion

		#region Help

		/// <summary>
		/// Builds four lines: author, the caller's version string with the three-part assembly
		/// version in brackets, the release date in short format, and a support contact. The labels
		/// are taken from the GUI string table at indices 1, 174, 4 and 2, and the last line has no
		/// trailing newline.
		/// </summary>
		public string GetAboutText(string version)
		{
			var sb = new StringBuilder();
			sb.AppendLine(string.Format("{0}: {1}", this.SessionProfile.CurrentLanguage.StringsGUI[1], GlobalProfile.Info.Author));
			sb.AppendLine(string.Format("{0}: {1} ({2})", this.SessionProfile.CurrentLanguage.StringsGUI[174], version, GlobalProfile.Info.Version.ToString(3)));
			sb.AppendLine(string.Format("{0}: {1}", this.SessionProfile.CurrentLanguage.StringsGUI[4], GlobalProfile.ReleaseDate.ToShortDateString()));
			sb.Append(string.Format("{0}: {1}", this.SessionProfile.CurrentLanguage.StringsGUI[2], "support@vendor.example"));
			return sb.ToString();
		}
		#endregion

		#region Create, Save, Open

		/// <summary>
		/// If Clear refuses (returns false), nothing else changes and the caller must stop.
		/// Otherwise the scaler's selection, caret and error display are cleared and a fresh name
		/// is generated.
		/// </summary>
		public bool Renew()
		{
			if (!this.Clear())
			{
				return false;
			}
			this.drawer.SetDocumentStatus(Rectangle.Empty, Rectangle.Empty, string.Empty, Point.Empty);
			GenerateFileName();
			return true;
		}

		#endregion

		#region Changes to the position

		#region Handle mouse

		/// <summary>
		/// A count of zero starts a drag or pan gesture in the scaler using raw screen coordinates.
		/// Any other count is a click: the point is converted to logical coordinates, truncated to
		/// int, and passed to the base handler with a wheel delta of 0.
		/// </summary>
		public void MouseDown(MouseInputButtons buttons, float x, float y, int count)
		{
			if (count == 0)
			{
				this.drawer.HandleStartMove(new PointF(x, y));
			}
			else
			{
				var pnt = this.drawer.GetLogicPoint(x, y);
				var options = new MouseEventOptions(buttons, count, (int)pnt.X, (int)pnt.Y, 0);
				this.MouseDown(options);
			}
		}

		/// <summary>
		/// A count of zero ends a gesture. The region commit runs only if the scaler reports that a
		/// move happened and a region is current. Other counts are converted and forwarded like
		/// MouseDown.
		/// </summary>
		public void MouseUp(MouseInputButtons buttons, float x, float y, int count)
		{
			if (count == 0)
			{
				if (this.drawer.HandleEndMove(new PointF(x, y)) && this.HasCurrentRegion)
				{
					// The live location is read first, then the region is put back at its drag
					// start. The assignment inside the transaction then records a single change
					// from the original place to the final one, giving one undo step for the whole
					// drag.
					var location = this.CurrentRegion.Location;
					this.CurrentRegion.ChangeLocation(this.startRegionLocation, false);
					// Resetting both markers makes the next drag capture a fresh start location.
					this.startRegionLocation = Point.Empty;
					this.movingRegionLocation = PointF.Empty;
					using (this.History.CreateTransaction(false))
					{
						// Both coordinates are snapped to the grid again on commit, and the
						// selection is redrawn with no caret status.
						this.CurrentRegion.Location = new Point(this.SnapToGrid(location.X), this.SnapToGrid(location.Y));
						this.UpdateSelectionBounds(RegionSelectionStatus.None, true);
						// Evaluable regions ask for re-evaluation after moving, inside the same
						// transaction.
						if (this.CurrentRegion is RegionEvaluable)
                        {
							((RegionEvaluable)this.CurrentRegion).RequestEvaluation(true);
                        }
					}
				}
			}
			else
			{
				var pnt = this.drawer.GetLogicPoint(x, y);
				var options = new MouseEventOptions(buttons, count, (int)pnt.X, (int)pnt.Y, 0);
				this.MouseUp(options);
			}
		}

		/// <summary>
		/// The scaler's position is reset first, so the layout and selection pass that follows uses
		/// the reset mapping.
		/// </summary>
		public void ResetPosition(int width, int height)
		{
			this.drawer.ResetPosition();
			this.LayoutChanged(width, height);
		}

		#endregion

		#region Handle Worksheet settings

		// Enabled/Disabled commands clipboard
		void Sheet_WorksheetStatusChanged(Worksheet sender, WorksheetStatus status)
		{
			// Keeps the clipboard flag in sync, and redraws the selection with the reported status
			// as a finished (not in-progress) update, so the stored selection corners are captured
			// again.
			this.HasClipData = status.ClipboardStatus == ClipboardStatus.HasData;
			this.UpdateSelectionBounds(status.InCtrlSelection, false);
		}

		#endregion

		#region Zoom, Move, Touch

		/// <summary>
		/// The view rectangle comes from the given size and the content rectangle from the scroll
		/// size. After zooming around the focus point, a zero-distance move lets the scaler apply
		/// its move handling to the new scale, and the selection is redrawn with the last status.
		/// </summary>
		public void Zoom(float scaleFactor, float focusX, float focusY, SizeF size, bool doubleTap)
		{
			var view = new RectangleF(0, 0, size.Width, size.Height);
			var content = new RectangleF(PointF.Empty, this.ScrollSize);

			drawer.DoZoom(scaleFactor, focusX, focusY, view, doubleTap);
			drawer.DoMove(0, 0, view, content);
			this.UpdateSelectionBounds(false);
		}

		/// <summary>
		/// Panning happens only when Move returns non-empty bounds, which is the plain-pan case. A
		/// region drag or selection change returns empty bounds, and so does a view or content with
		/// zero width or height, since RectangleF.IsEmpty is then true.
		/// </summary>
		public TouchSelectionType MoveEx(PointF pnt, float distanceX, float distanceY)
		{
			RectangleF viewBounds, contentBounds;
			var result = this.Move(pnt, distanceX, distanceY, out viewBounds, out contentBounds);
			if (!viewBounds.IsEmpty && !contentBounds.IsEmpty)
			{
				drawer.DoMove(distanceX, distanceY, viewBounds, contentBounds);
			}

			return result;
		}

		/// <summary>
		/// The scaler classifies the gesture. A Move with a current region drags the region. Any
		/// other non-None result adjusts the text selection by the deltas in selStartNew and
		/// selEndNew. Otherwise the view and content bounds are returned so the caller can pan.
		/// </summary>
		TouchSelectionType Move(PointF pnt, float distanceX, float distanceY, out RectangleF viewBounds, out RectangleF contentBounds)
		{
			Point selStartNew, selEndNew;
			var result = this.drawer.HandleMove(pnt, distanceX, distanceY, out selStartNew, out selEndNew);

			if (result == TouchSelectionType.Move && this.HasCurrentRegion)
			{
				// The first step of a drag records both the fixed start location (used later by
				// MouseUp) and the fractional running location.
				if (startRegionLocation == Point.Empty)
                {
					startRegionLocation = CurrentRegion.Location;
					movingRegionLocation = CurrentRegion.Location;
				}

				// Screen distances are converted to logical units. They are subtracted, so a delta
				// of −5 logical units in X moves the region 5 units right.
				var ds = this.drawer.GetLogicSize(distanceX, distanceY);
				
				movingRegionLocation.X -= ds.Width;
				movingRegionLocation.Y -= ds.Height;

				// Half a grid cell is added before snapping the truncated running location, and
				// the result is then clamped so the region cannot go above or left of the origin.
				var x = SnapToGrid((int)movingRegionLocation.X + (GridSize/2));
				var y = SnapToGrid((int)movingRegionLocation.Y + (GridSize/2));

				if (x < 0)
					x = 0;
				if (y < 0)
					y = 0;

				// The location is changed on each step outside any history transaction; MouseUp
				// later records the whole drag as a single step.
				this.CurrentRegion.ChangeLocation(new Point(x, y), false);

                // Redrawn as in progress, so the stored selection corners are not overwritten
                // during the drag.
                this.UpdateSelectionBounds(RegionSelectionStatus.None, true);

				viewBounds = RectangleF.Empty;
				contentBounds = RectangleF.Empty;
			}
			else if (result != TouchSelectionType.Move && result != TouchSelectionType.None)
			{
				// Handle-drag gestures move the selection ends by the deltas the scaler reported.
				this.Sheet_OnRegionSelectionChangeEvent(selStartNew, selEndNew);

				viewBounds = RectangleF.Empty;
				contentBounds = RectangleF.Empty;
			}
			else
			{
				// Returning real bounds tells MoveEx to pan the view.
				viewBounds = new RectangleF(0, 0, Size.Width, Size.Height);
				contentBounds = new RectangleF(PointF.Empty, this.ScrollSize);
			}

			return result;
		}
		/// <summary>
		/// Reuses the status from the last call, for callers that only change the view (zoom,
		/// resize).
		/// </summary>
		void UpdateSelectionBounds(bool inProgress)
		{
			UpdateSelectionBounds(this.currentStatus, inProgress);
		}

		/// <summary>
		/// Last selection status passed to UpdateSelectionBounds, kept for the one-argument
		/// overload.
		/// </summary>
		RegionSelectionStatus currentStatus;

		/// <summary>
		/// Always ends by sending the selection rectangle, caret rectangle and error to the scaler.
		/// Both rectangles stay empty when no region is current or its page is not found. The caret
		/// rectangle is filled only when status is not None and the cursor area is smaller than the
		/// whole region.
		/// </summary>
		void UpdateSelectionBounds(RegionSelectionStatus status, bool inProgress)
		{
			this.currentStatus = status;

			var selRectLogic = Rectangle.Empty;
			var selCaretLogic = Rectangle.Empty;
			if (this.HasCurrentRegion)
			{
				// A null page means the region is not placed on a page, so nothing is highlighted.
				var pgInfo = this.GetWorksheetPage(this.CurrentRegion, this.CurrentPage.Index);
				if (pgInfo != null)
				{
					// Updates the selected Region location
					selRectLogic = this.CurrentRegion.InnerBounds;
					// The region's inner bounds are moved into document coordinates: the page
					// offset is added, and the collapsed height is subtracted from Y.
					selRectLogic.Offset(
						pgInfo.LogicalOffset.X,
						pgInfo.LogicalOffset.Y - this.CurrentRegion.CurrentCollapsedHeight);

					if (status != RegionSelectionStatus.None)
					{
						// A cursor rectangle equal to the whole region means there is no partial
						// caret or selection to draw.
						var regionRect = new Rectangle(Point.Empty, this.CurrentRegion.Size);
						var locationRect = this.CurrentRegion.CurrentCursorLocation;
						if (regionRect != locationRect)
						{
							// Updates the selection
							selCaretLogic = locationRect;

							// Corners are captured only outside a gesture. During handle dragging
							// they must stay as the base that the deltas are added to.
							if (!inProgress)
							{
								this.selStartUser = new Point(selCaretLogic.Left, selCaretLogic.Top);
								this.selEndUser = new Point(selCaretLogic.Right, selCaretLogic.Bottom);
							}
							// The cursor area is converted from region-local to document
							// coordinates. For example, local (4, 6), region location (100, 200),
							// page offset (0, 1000) and collapsed height 20 give (104, 1186).
							selCaretLogic.Offset(
								pgInfo.LogicalOffset.X + this.CurrentRegion.Location.X,
								pgInfo.LogicalOffset.Y - this.CurrentRegion.CurrentCollapsedHeight + this.CurrentRegion.Location.Y);
						}
					}
				}
			}

			drawer.SetDocumentStatus(selRectLogic, selCaretLogic, this.ErrorText, this.ErrorLocation);
		}

		/// <summary>
		/// Point.Offset adds the deltas to the stored corners, so movement accumulates across
		/// gesture steps. The new corners are sent to the region as synthetic left-click start and
		/// end events, and the region redraws. The status is then marked InProcess, with inProgress
		/// true, so the corners are not captured again.
		/// </summary>
		void Sheet_OnRegionSelectionChangeEvent(Point pnt1, Point pnt2)
		{
			this.selStartUser.Offset(pnt1);
			this.selEndUser.Offset(pnt2);
			MouseEventOptions start = new MouseEventOptions(MouseInputButtons.LeftKey, 1, this.selStartUser.X, this.selStartUser.Y, 0);
			MouseEventOptions end = new MouseEventOptions(MouseInputButtons.LeftKey, 1, this.selEndUser.X, this.selEndUser.Y, 0);
			if (this.HasCurrentRegion)
			{
				this.CurrentRegion.OnSelectionUpdate(start, end);
				this.CurrentRegion.Invalidate();
			}
			this.UpdateSelectionBounds(RegionSelectionStatus.InProcess, true);
		}


		#endregion

		#region Screen dialogs

		#region Helper functions

		/// <summary>
		/// Scaler that owns the screen-to-logical mapping, gesture state and status overlay for
		/// this worksheet.
		/// </summary>
		public DocumentScaler<RegionBase> drawer;

		/// <summary>
		/// Error text and position set by ShowError and cleared by HideError; UpdateSelectionBounds
		/// sends them to the scaler on every call.
		/// </summary>
		protected string ErrorText;
		protected Point ErrorLocation;

		/// <summary>
		/// Set from worksheet status changes; true when the clipboard status reports data.
		/// </summary>
		public bool HasClipData;

		/// <summary>
		/// Host callbacks for redraw. When they are unset, the Invalidate overrides do nothing.
		/// </summary>
		public InvalidateRequestedDelegate OnInvalidateRequested;
		public InvalidateRectRequestedDelegate OnInvalidateRectRequested;
		#endregion

		#region InteractiveWorksheet events

		/// <summary>
		/// The size is stored first. A width or height below 1 stops there, before any selection
		/// update or Resize, for example while the host view is still being laid out.
		/// </summary>
		public void LayoutChanged(int width, int height)
		{
			this.Size = new Size(width, height);
			if (this.Size.Width < 1 || this.Size.Height < 1)
			{
				return;
			}
			this.UpdateSelectionBounds(false);
			this.Resize(new EventArgs());
		}

		#endregion

		#region Worksheet events

		/// <summary>
		/// Places the error marker just inside the region's bottom-left corner: 2 units right of
		/// its left edge and 1 unit above its bottom. It applies the current page's offset and
		/// subtracts the collapsed height, matching how selection rectangles are placed.
		/// </summary>
		public override void ShowError(RegionEvaluable region, bool v)
		{
			this.ErrorText = region.ErrorText;
			this.ErrorLocation = new Point(
				region.InnerBounds.Left + 2 + this.CurrentPage.LogicalOffset.X,
				region.InnerBounds.Bottom - 1 + this.CurrentPage.LogicalOffset.Y - region.CurrentCollapsedHeight);
			this.PageStatusManager(true);
		}

		public override void HideError()
		{
			this.ErrorText = string.Empty;
			this.PageStatusManager(true);
		}

		#endregion

		#region Commands

		/// <summary>
		/// A full redraw is passed to the host only when a handler is attached.
		/// </summary>
		public override void Invalidate()
		{
			if (this.OnInvalidateRequested != null)
			{
				this.OnInvalidateRequested();
			}
		}

		/// <summary>
		/// The logical rectangle is converted to screen space and its size is padded by 2 pixels to
		/// cover the truncation to int. For example, a scaled width of 10.7 becomes 10 + 2 = 12.
		/// </summary>
		public override void Invalidate(Rectangle rect)
		{
			if (this.OnInvalidateRectRequested != null)
			{
				var pntScr = this.drawer.GetScreenPoint(rect.Left, rect.Top);
				var szScr = this.drawer.GetScreenSize(rect.Width, rect.Height);
				var r = new Rectangle((int)pntScr.X, (int)pntScr.Y, (int)szScr.Width + 2, (int)szScr.Height + 2);
				this.OnInvalidateRectRequested(r);
			}
		}

		/// <summary>
		/// Gives the function name converted to the session's naming type, followed by "(" and one
		/// argument separator for each argument after the first. With a comma separator and an
		/// unchanged name, nthroot with 2 arguments gives "nthroot(,".
		/// </summary>
		string ButtonAction(string name, int argsCount)
		{
			var tempTerm = new Term(name, TermType.FunctionWithArgs, argsCount);
			TermInfo.ChangeTermByNamingType(SessionProfile, tempTerm, SessionProfile.NamingType, true);
			return tempTerm.Text + "(" + (argsCount > 1 ? new string(SessionProfile.ArgumentsSeparator, argsCount - 1) : string.Empty);
		}

		/// <summary>
		/// Only the converted function name, used as a button caption.
		/// </summary>
		string ButtonText(string name, int argsCount)
		{
			var tempTerm = new Term(name, TermType.FunctionWithArgs, argsCount);
			TermInfo.ChangeTermByNamingType(SessionProfile, tempTerm, SessionProfile.NamingType, true);
			return tempTerm.Text;
		}

		/// <summary>
		/// A mode name returns that keypad layout, and any other text is inserted into the
		/// worksheet with null returned. Each layout starts with an empty slot, three mode buttons,
		/// another empty slot and five editing keys. Entries built with two strings pair the
		/// caption with a different second string, such as "( )" with "(".
		/// </summary>
		public ToolboxItemInfo[] HandleButtonCommand(string text)
		{
			switch (text)
			{
				// Digits keypad. The argument separator and decimal symbol are taken from the
				// session profile so they follow its settings, and the root buttons are built
				// through ButtonText and ButtonAction.
				case "0-9":
					return new ToolboxItemInfo[] {
						new ToolboxItemInfo(),                                     //RightButton_100,
						new ToolboxItemInfo("0-9", ToolboxItemType.RightMode),     //RightButton_0,
						new ToolboxItemInfo("a-z", ToolboxItemType.RightMode),     //RightButton_1,
						new ToolboxItemInfo("units", ToolboxItemType.RightMode),   //RightButton_2,
						new ToolboxItemInfo(),                                     //RightButton_200,
						new ToolboxItemInfo("Enter", "ENTER", ToolboxItemType.RightUnit),    //RightButton_3,
						new ToolboxItemInfo("<",     "LEFT",  ToolboxItemType.RightUnit),    //RightButton_4,
						new ToolboxItemInfo("_",     " ",     ToolboxItemType.RightUnit),    //RightButton_5,
						new ToolboxItemInfo(">",     "RIGHT", ToolboxItemType.RightUnit),    //RightButton_6,
						new ToolboxItemInfo("Del",   "BACK",  ToolboxItemType.RightUnit),    //RightButton_7,
						new ToolboxItemInfo("7", ToolboxItemType.RightItem),         //RightButton_8,
						new ToolboxItemInfo("8", ToolboxItemType.RightItem),         //RightButton_9,
						new ToolboxItemInfo("9", ToolboxItemType.RightItem),         //RightButton_10,
						new ToolboxItemInfo("+", ToolboxItemType.RightFunc),         //RightButton_11,
						new ToolboxItemInfo("^", ToolboxItemType.RightFunc),         //RightButton_12,
						new ToolboxItemInfo("4", ToolboxItemType.RightItem),         //RightButton_13,
						new ToolboxItemInfo("5", ToolboxItemType.RightItem),         //RightButton_14,
						new ToolboxItemInfo("6", ToolboxItemType.RightItem),         //RightButton_15,
						new ToolboxItemInfo("-", ToolboxItemType.RightFunc),         //RightButton_16,
						new ToolboxItemInfo("( )", "(", ToolboxItemType.RightFunc),  //RightButton_17,
						new ToolboxItemInfo("1", ToolboxItemType.RightItem),         //RightButton_18,
						new ToolboxItemInfo("2", ToolboxItemType.RightItem),         //RightButton_19,
						new ToolboxItemInfo("3", ToolboxItemType.RightItem),         //RightButton_20,
						new ToolboxItemInfo("*", ToolboxItemType.RightFunc),         //RightButton_21,
						new ToolboxItemInfo(this.SessionProfile.ArgumentsSeparator.ToString(), ToolboxItemType.RightFunc),     //RightButton_22,
						new ToolboxItemInfo(this.SessionProfile.DecimalSymbol.ToString(), ToolboxItemType.RightItem),          //RightButton_23,
						new ToolboxItemInfo("0", ToolboxItemType.RightItem),         //RightButton_24,
						new ToolboxItemInfo("!", ToolboxItemType.RightFunc),         //RightButton_25,
						new ToolboxItemInfo("/", ToolboxItemType.RightFunc),         //RightButton_26,
						new ToolboxItemInfo("->", "==", ToolboxItemType.RightFunc),  //RightButton_27,
						new ToolboxItemInfo(this.ButtonText("sqrt",     1), this.ButtonAction("sqrt",     1), ToolboxItemType.RightFunc),  //RightButton_28,
						new ToolboxItemInfo(this.ButtonText("nthrt",    2), this.ButtonAction("nthroot",  2), ToolboxItemType.RightFunc), //RightButton_29,	
						new ToolboxItemInfo("∞", ToolboxItemType.RightItem),         //RightButton_30,
						new ToolboxItemInfo(":=", ":", ToolboxItemType.RightFunc),   //RightButton_31,
						new ToolboxItemInfo("=", ToolboxItemType.RightFunc),         //RightButton_32,
					};
				// Latin letters. Here the second mode button switches to Greek in place of a-z,
				// and empty items pad out rows.
				case "a-z":
					return new ToolboxItemInfo[]{
						new ToolboxItemInfo(),                                     // RightButton_500,
						new ToolboxItemInfo("0-9", ToolboxItemType.RightMode),     //RightButton_0,
						new ToolboxItemInfo("α-ω", ToolboxItemType.RightMode),     //RightButton_1,
						new ToolboxItemInfo("units", ToolboxItemType.RightMode),   //RightButton_2,
						new ToolboxItemInfo(),                                     //RightButton_600,
						new ToolboxItemInfo("Enter", "ENTER", ToolboxItemType.RightUnit),    //RightButton_3,
						new ToolboxItemInfo("<",     "LEFT",  ToolboxItemType.RightUnit),    //RightButton_4,
						new ToolboxItemInfo("_",     " ",     ToolboxItemType.RightUnit),    //RightButton_5,
						new ToolboxItemInfo(">",     "RIGHT", ToolboxItemType.RightUnit),    //RightButton_6,
						new ToolboxItemInfo("Del",   "BACK",  ToolboxItemType.RightUnit),    //RightButton_7,
						new ToolboxItemInfo("a",  ToolboxItemType.RightItem),     //RightButton_8,
						new ToolboxItemInfo("b",  ToolboxItemType.RightItem),     //RightButton_9,
						new ToolboxItemInfo("c",  ToolboxItemType.RightItem),     //RightButton_10,
						new ToolboxItemInfo("d",  ToolboxItemType.RightItem),     //RightButton_11,
						new ToolboxItemInfo("e",  ToolboxItemType.RightFunc),     //RightButton_12,
						new ToolboxItemInfo("f",  ToolboxItemType.RightItem),     //RightButton_13,
						new ToolboxItemInfo("g",  ToolboxItemType.RightItem),     //RightButton_14,
						new ToolboxItemInfo("h",  ToolboxItemType.RightItem),     //RightButton_15,
						new ToolboxItemInfo("i",  ToolboxItemType.RightFunc),     //RightButton_16,
						new ToolboxItemInfo("j",  ToolboxItemType.RightItem),     //RightButton_17,
						new ToolboxItemInfo("k",  ToolboxItemType.RightItem),     //RightButton_18,
						new ToolboxItemInfo("l",  ToolboxItemType.RightItem),     //RightButton_19,
						new ToolboxItemInfo("m",  ToolboxItemType.RightItem),     //RightButton_20,
						new ToolboxItemInfo("n",  ToolboxItemType.RightItem),     //RightButton_21,
						new ToolboxItemInfo("o",  ToolboxItemType.RightItem),     //RightButton_22,
						new ToolboxItemInfo("p",  ToolboxItemType.RightItem),     //RightButton_23,
						new ToolboxItemInfo("q",  ToolboxItemType.RightItem),     //RightButton_24,
						new ToolboxItemInfo("r",  ToolboxItemType.RightItem),     //RightButton_25,
						new ToolboxItemInfo("s",  ToolboxItemType.RightItem),     //RightButton_26,
						new ToolboxItemInfo("t",  ToolboxItemType.RightItem),     //RightButton_27,
						new ToolboxItemInfo("u",  ToolboxItemType.RightItem),     //RightButton_28,
						new ToolboxItemInfo("v",  ToolboxItemType.RightItem),     //RightButton_29,	
						new ToolboxItemInfo("w",  ToolboxItemType.RightItem),     //RightButton_30,
						new ToolboxItemInfo("x",  ToolboxItemType.RightItem),     //RightButton_31,
						new ToolboxItemInfo("y",  ToolboxItemType.RightItem),     //RightButton_32,
						new ToolboxItemInfo("z",  ToolboxItemType.RightItem),     //RightButton_33,
						new ToolboxItemInfo(),               //RightButton_34,
						new ToolboxItemInfo(),               //RightButton_35,
						new ToolboxItemInfo(),               //RightButton_36,
						new ToolboxItemInfo(),               //RightButton_37,
						new ToolboxItemInfo("A",  ToolboxItemType.RightFunc),     //RightButton_38,
						new ToolboxItemInfo("B",  ToolboxItemType.RightFunc),     //RightButton_39,
						new ToolboxItemInfo("C",  ToolboxItemType.RightFunc),     //RightButton_40,
						new ToolboxItemInfo("D",  ToolboxItemType.RightFunc),     //RightButton_41,
						new ToolboxItemInfo("E",  ToolboxItemType.RightFunc),     //RightButton_42,
						new ToolboxItemInfo("F",  ToolboxItemType.RightFunc),     //RightButton_43,
						new ToolboxItemInfo("G",  ToolboxItemType.RightFunc),     //RightButton_44,
						new ToolboxItemInfo("H",  ToolboxItemType.RightFunc),     //RightButton_45,
						new ToolboxItemInfo("I",  ToolboxItemType.RightFunc),     //RightButton_46,
						new ToolboxItemInfo("J",  ToolboxItemType.RightFunc),     //RightButton_47,
						new ToolboxItemInfo("K",  ToolboxItemType.RightFunc),     //RightButton_48,
						new ToolboxItemInfo("L",  ToolboxItemType.RightFunc),     //RightButton_49,
						new ToolboxItemInfo("M",  ToolboxItemType.RightFunc),     //RightButton_50,
						new ToolboxItemInfo("N",  ToolboxItemType.RightFunc),     //RightButton_51,
						new ToolboxItemInfo("O",  ToolboxItemType.RightFunc),     //RightButton_52,
						new ToolboxItemInfo("P",  ToolboxItemType.RightFunc),     //RightButton_53,
						new ToolboxItemInfo("Q",  ToolboxItemType.RightFunc),     //RightButton_54,
						new ToolboxItemInfo("R",  ToolboxItemType.RightFunc),     //RightButton_55,
						new ToolboxItemInfo("S",  ToolboxItemType.RightFunc),     //RightButton_56,
						new ToolboxItemInfo("T",  ToolboxItemType.RightFunc),     //RightButton_57,
						new ToolboxItemInfo("U",  ToolboxItemType.RightFunc),     //RightButton_58,
						new ToolboxItemInfo("V",  ToolboxItemType.RightFunc),     //RightButton_59,
						new ToolboxItemInfo("W",  ToolboxItemType.RightFunc),     //RightButton_60,
						new ToolboxItemInfo("X",  ToolboxItemType.RightFunc),     //RightButton_61,
						new ToolboxItemInfo("Y",  ToolboxItemType.RightFunc),     //RightButton_62,
						new ToolboxItemInfo("Z",  ToolboxItemType.RightFunc),     //RightButton_63,
						new ToolboxItemInfo(),          //RightButton_64,
						new ToolboxItemInfo(),          //RightButton_65,
						new ToolboxItemInfo(),          //RightButton_66,
						new ToolboxItemInfo(),          //RightButton_67,
					};
				// Greek letters, with the second mode button switching back to Latin.
				case "α-ω":
					return new ToolboxItemInfo[]{
						new ToolboxItemInfo(),                                     //RightButton_800,
						new ToolboxItemInfo("0-9", ToolboxItemType.RightMode),     //RightButton_0,
						new ToolboxItemInfo("a-z", ToolboxItemType.RightMode),     //RightButton_1,
						new ToolboxItemInfo("units", ToolboxItemType.RightMode),   //RightButton_2,
						new ToolboxItemInfo(),                                     //RightButton_900,
						new ToolboxItemInfo("Enter", "ENTER", ToolboxItemType.RightUnit),    //RightButton_3,
						new ToolboxItemInfo("<",     "LEFT",  ToolboxItemType.RightUnit),    //RightButton_4,
						new ToolboxItemInfo("_",     " ",     ToolboxItemType.RightUnit),    //RightButton_5,
						new ToolboxItemInfo(">",     "RIGHT", ToolboxItemType.RightUnit),    //RightButton_6,
						new ToolboxItemInfo("Del",   "BACK",  ToolboxItemType.RightUnit),    //RightButton_7,
						new ToolboxItemInfo("α", ToolboxItemType.RightItem),       //RightButton_8,
						new ToolboxItemInfo("β", ToolboxItemType.RightItem),       //RightButton_9,
						new ToolboxItemInfo("γ", ToolboxItemType.RightItem),       //RightButton_10,
						new ToolboxItemInfo("δ", ToolboxItemType.RightItem),       //RightButton_11,
						new ToolboxItemInfo("ε", ToolboxItemType.RightItem),       //RightButton_12,
						new ToolboxItemInfo("ζ", ToolboxItemType.RightItem),       //RightButton_13,
						new ToolboxItemInfo("η", ToolboxItemType.RightItem),       //RightButton_14,
						new ToolboxItemInfo("θ", ToolboxItemType.RightItem),       //RightButton_15,
						new ToolboxItemInfo("ι", ToolboxItemType.RightItem),       //RightButton_16,
						new ToolboxItemInfo("κ", ToolboxItemType.RightItem),       //RightButton_17,
						new ToolboxItemInfo("λ", ToolboxItemType.RightItem),       //RightButton_18,
						new ToolboxItemInfo("μ", ToolboxItemType.RightItem),       //RightButton_19,
						new ToolboxItemInfo("ν", ToolboxItemType.RightItem),       //RightButton_20,
						new ToolboxItemInfo("ξ", ToolboxItemType.RightItem),       //RightButton_21,
						new ToolboxItemInfo("ο", ToolboxItemType.RightItem),       //RightButton_22,
						new ToolboxItemInfo("π", ToolboxItemType.RightFunc),       //RightButton_23,
						new ToolboxItemInfo("ρ", ToolboxItemType.RightItem),       //RightButton_24,
						new ToolboxItemInfo("σ", ToolboxItemType.RightItem),       //RightButton_25,
						new ToolboxItemInfo("τ", ToolboxItemType.RightItem),       //RightButton_26,
						new ToolboxItemInfo("υ", ToolboxItemType.RightItem),       //RightButton_27,
						new ToolboxItemInfo("φ", ToolboxItemType.RightItem),       //RightButton_28,
						new ToolboxItemInfo("χ", ToolboxItemType.RightItem),       //RightButton_29,	
						new ToolboxItemInfo("ψ", ToolboxItemType.RightItem),       //RightButton_30,
						new ToolboxItemInfo("ω", ToolboxItemType.RightItem),       //RightButton_31,
						new ToolboxItemInfo(),          //RightButton_32,
						new ToolboxItemInfo("Α", ToolboxItemType.RightFunc),       //RightButton_33,
						new ToolboxItemInfo("Β", ToolboxItemType.RightFunc),       //RightButton_34,
						new ToolboxItemInfo("Γ", ToolboxItemType.RightFunc),       //RightButton_35,
						new ToolboxItemInfo("Δ", ToolboxItemType.RightFunc),       //RightButton_36,
						new ToolboxItemInfo("Ε", ToolboxItemType.RightFunc),       //RightButton_37,
						new ToolboxItemInfo("Ζ", ToolboxItemType.RightFunc),       //RightButton_38,
						new ToolboxItemInfo("Η", ToolboxItemType.RightFunc),       //RightButton_39,
						new ToolboxItemInfo("Θ", ToolboxItemType.RightFunc),       //RightButton_40,
						new ToolboxItemInfo("Ι", ToolboxItemType.RightFunc),       //RightButton_41,
						new ToolboxItemInfo("Κ", ToolboxItemType.RightFunc),       //RightButton_42,
						new ToolboxItemInfo("Λ", ToolboxItemType.RightFunc),       //RightButton_43,
						new ToolboxItemInfo("Μ", ToolboxItemType.RightFunc),       //RightButton_44,
						new ToolboxItemInfo("Ν", ToolboxItemType.RightFunc),       //RightButton_45,
						new ToolboxItemInfo("Ξ", ToolboxItemType.RightFunc),       //RightButton_46,
						new ToolboxItemInfo("Ο", ToolboxItemType.RightFunc),       //RightButton_47,
						new ToolboxItemInfo("Π", ToolboxItemType.RightFunc),       //RightButton_48,
						new ToolboxItemInfo("Ρ", ToolboxItemType.RightFunc),       //RightButton_49,
						new ToolboxItemInfo("Σ", ToolboxItemType.RightFunc),       //RightButton_50,
						new ToolboxItemInfo("Τ", ToolboxItemType.RightFunc),       //RightButton_51,
						new ToolboxItemInfo("Υ", ToolboxItemType.RightFunc),       //RightButton_52,
						new ToolboxItemInfo("Φ", ToolboxItemType.RightFunc),       //RightButton_53,
						new ToolboxItemInfo("Χ", ToolboxItemType.RightFunc),       //RightButton_54,
						new ToolboxItemInfo("Ψ", ToolboxItemType.RightFunc),       //RightButton_55,
						new ToolboxItemInfo("Ω", ToolboxItemType.RightFunc),       //RightButton_56,
						new ToolboxItemInfo(),          //RightButton_57,
					};
				// Units: each second string is the unit symbol preceded by an apostrophe, and a
				// few captions differ from it, such as year with 'yr.
				case "units":
					return new ToolboxItemInfo[]{
						new ToolboxItemInfo(),                                     //RightButton_1100,
						new ToolboxItemInfo("0-9", ToolboxItemType.RightMode),     //RightButton_0,
						new ToolboxItemInfo("a-z", ToolboxItemType.RightMode),     //RightButton_1,
						new ToolboxItemInfo("units", ToolboxItemType.RightMode),   //RightButton_2,
						new ToolboxItemInfo(),                                     //RightButton_1200,
						new ToolboxItemInfo("Enter", "ENTER", ToolboxItemType.RightUnit),    //RightButton_3,
						new ToolboxItemInfo("<",     "LEFT",  ToolboxItemType.RightUnit),    //RightButton_4,
						new ToolboxItemInfo("_",     " ",     ToolboxItemType.RightUnit),    //RightButton_5,
						new ToolboxItemInfo(">",     "RIGHT", ToolboxItemType.RightUnit),    //RightButton_6,
						new ToolboxItemInfo("Del",   "BACK",  ToolboxItemType.RightUnit),    //RightButton_7,
						new ToolboxItemInfo("kg",   "'kg", ToolboxItemType.RightFunc),     //RightButton_8,
						new ToolboxItemInfo("g",    "'g", ToolboxItemType.RightItem),      //RightButton_9,
						new ToolboxItemInfo("t",    "'t", ToolboxItemType.RightItem),      //RightButton_10,
						new ToolboxItemInfo("lb",   "'lb", ToolboxItemType.RightItem),     //RightButton_11,
						new ToolboxItemInfo("oz",   "'oz", ToolboxItemType.RightItem),     //RightButton_12,
						new ToolboxItemInfo("m",    "'m", ToolboxItemType.RightFunc),        //RightButton_13,
						new ToolboxItemInfo("cm",   "'cm", ToolboxItemType.RightItem),     //RightButton_14,
						new ToolboxItemInfo("mm",   "'mm", ToolboxItemType.RightItem),     //RightButton_15,
						new ToolboxItemInfo("in",   "'in", ToolboxItemType.RightItem),     //RightButton_16,
						new ToolboxItemInfo("ft",   "'ft", ToolboxItemType.RightItem),     //RightButton_17,
						new ToolboxItemInfo("s",    "'s", ToolboxItemType.RightFunc),      //RightButton_18,
						new ToolboxItemInfo("min",  "'min", ToolboxItemType.RightItem),    //RightButton_19,
						new ToolboxItemInfo("hr",   "'hr", ToolboxItemType.RightItem),     //RightButton_20,
						new ToolboxItemInfo("day",  "'day", ToolboxItemType.RightItem),    //RightButton_21,
						new ToolboxItemInfo("year", "'yr", ToolboxItemType.RightItem),    //RightButton_22,
						new ToolboxItemInfo("K",    "'K", ToolboxItemType.RightFunc),      //RightButton_23,
						new ToolboxItemInfo("°C",   "'°C", ToolboxItemType.RightItem),     //RightButton_24,
						new ToolboxItemInfo("°F",   "'°F", ToolboxItemType.RightItem),     //RightButton_25,
						new ToolboxItemInfo("°Ra",  "'°Ra", ToolboxItemType.RightItem),    //RightButton_26,
						new ToolboxItemInfo("°Re",  "'°Re", ToolboxItemType.RightItem),    //RightButton_27,
						new ToolboxItemInfo("W",    "'W", ToolboxItemType.RightFunc),      //RightButton_28,
						new ToolboxItemInfo("mW",   "'mW", ToolboxItemType.RightItem),     //RightButton_29,	
						new ToolboxItemInfo("kW",   "'kW", ToolboxItemType.RightItem),     //RightButton_30,
						new ToolboxItemInfo("MW",   "'MW", ToolboxItemType.RightItem),     //RightButton_31,
						new ToolboxItemInfo("GW",   "'GW", ToolboxItemType.RightItem),     //RightButton_32,
						new ToolboxItemInfo("N",    "'N", ToolboxItemType.RightFunc),      //RightButton_33,
						new ToolboxItemInfo("mN",   "'mN", ToolboxItemType.RightItem),     //RightButton_34,
						new ToolboxItemInfo("kN",   "'kN", ToolboxItemType.RightItem),     //RightButton_35,
						new ToolboxItemInfo("MN",   "'MN", ToolboxItemType.RightItem),     //RightButton_36,
						new ToolboxItemInfo("kip",  "'kip", ToolboxItemType.RightItem),    //RightButton_37,
						new ToolboxItemInfo("J",    "'J", ToolboxItemType.RightFunc),      //RightButton_38,
						new ToolboxItemInfo("mJ",   "'mJ", ToolboxItemType.RightItem),     //RightButton_39,
						new ToolboxItemInfo("kJ",   "'kJ", ToolboxItemType.RightItem),     //RightButton_40,
						new ToolboxItemInfo("BTU",  "'BTU", ToolboxItemType.RightItem),    //RightButton_41,
						new ToolboxItemInfo("erg",  "'erg", ToolboxItemType.RightItem),    //RightButton_42,
						new ToolboxItemInfo("C",    "'C", ToolboxItemType.RightFunc),      //RightButton_43,
						new ToolboxItemInfo("mC",   "'mC", ToolboxItemType.RightItem),     //RightButton_44,
						new ToolboxItemInfo("nC",   "'nC", ToolboxItemType.RightItem),     //RightButton_45,
						new ToolboxItemInfo("Fd",   "'Fd", ToolboxItemType.RightItem),     //RightButton_46,
						new ToolboxItemInfo("statC","'statC", ToolboxItemType.RightItem),  //RightButton_47,
						new ToolboxItemInfo("A",    "'A", ToolboxItemType.RightFunc),      //RightButton_48,
						new ToolboxItemInfo("mA",   "'mA", ToolboxItemType.RightItem),     //RightButton_49,
						new ToolboxItemInfo("ohm",  "'ohm", ToolboxItemType.RightFunc),    //RightButton_50,
						new ToolboxItemInfo("kohm", "'kohm", ToolboxItemType.RightItem),    //RightButton_51,
						new ToolboxItemInfo("V",    "'V", ToolboxItemType.RightFunc),      //RightButton_52
					};

				// Text that is not a mode name, such as a key's second string, is inserted as
				// typed.
				default:
					this.Insert(text);
					return null;
			}
		}
		#endregion

		#region Load from stream

		/// <summary>
		/// Opens the path read-only and passes the stream to the stream overload.
		/// </summary>
		public void OpenFile(string fileName, SizeF canvasSize)
		{
			var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
			this.OpenFile(stream, fileName, canvasSize);
		}

		/// <summary>
		/// The canvas size is stored for the completion handler. A context is created with UI
		/// suppressed and loading asynchronous, and its error, plug-in and completion handlers are
		/// attached. The sheet is then renewed and the view reset before loading.
		/// </summary>
		public void OpenFile(Stream stream, string fileName, SizeF canvasSize)
		{
			this.canvasSizeOnOpen = canvasSize;
			var ctx = new FileContext(this.SessionProfile, fileName)
			{
				SuppressUI = true,
				Async = true
			};
			ctx.ErrorOccured += this.Ctx_ErrorOccured;
			ctx.PluginsRequested += this.Ctx_PluginsRequested;
			ctx.OnActionCompleted += this.Ctx_OnActionCompleted;
			// If Clear refuses, the load is abandoned and the prepared context is never used.
			if (!this.Renew())
			{
				return;
			}
			// The view is reset for the empty document before loading and reset again by
			// Ctx_OnActionCompleted after it.
			this.ResetPosition((int)canvasSize.Width, (int)canvasSize.Height);
			try
			{
				// Exceptions thrown by this call are shown as an alert. Failures reported through
				// the context arrive at the handlers below.
				DataFiles.OpenFileType(stream, this, ctx);
			}
			catch (Exception e)
			{
				SessionsManager.Current.Specifics.ShowAlert(e.Message, GlobalProfile.Info.PrettyTitle);
			}
		}

		/// <summary>
		/// After warning about missing plug-ins, Cancel is set to false so loading goes on.
		/// </summary>
		void Ctx_PluginsRequested(ActionContext context)
		{
			SessionsManager.Current.Specifics.ShowAlert("Some plug-ins are missing", GlobalProfile.Info.PrettyTitle);
			context.Cancel = false;
		}

		/// <summary>
		/// Shows the message, then sets Cancel to false so the load is not stopped by the error.
		/// </summary>
		void Ctx_ErrorOccured(ActionContext context, string message)
		{
			SessionsManager.Current.Specifics.ShowAlert(message, GlobalProfile.Info.PrettyTitle);
			context.Cancel = false;
		}

		/// <summary>
		/// Alerts only on failure, but resets the view with the stored canvas size and redraws
		/// whether or not the load succeeded.
		/// </summary>
		void Ctx_OnActionCompleted(Worksheet sheet, bool success)
		{
			if(!success)
				SessionsManager.Current.Specifics.ShowAlert("Error occured while opening a file", GlobalProfile.Info.PrettyTitle);

			this.ResetPosition((int)this.canvasSizeOnOpen.Width, (int)this.canvasSizeOnOpen.Height);

			this.Invalidate();
		}
		#endregion
		#endregion
		#endregion
	}
	#endregion
}
