/*
 * Combines a canvas region of type T with an evaluable formula region into one worksheet region,
 * with the formula row placed 3 pixels below the canvas. Most state setters (terms, colors, font
 * height, errors, dependences) are forwarded to the formula child, while the holder's size comes
 * from the canvas. Init wires the child events back to the holder, so a child resize moves the
 * formula row and recomputes the holder size, and a child's evaluation request goes through
 * RequestEvaluation. Mouse input is tested against the canvas first, including three resize
 * handles, then against the formula row, and is forwarded in child-relative coordinates. A
 * finished resize is recorded as a history step.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using TalviMex.Drawing;
using TalviMex.Manager;
using TalviMex.Math;

namespace TalviMex.Controls
{
	public abstract class RegionHolder<T> : RegionEvaluable, IRegionWithEditableText, IRegionWithInputData, IRegionWithExtendedSearch where T : RegionEvaluable
	{
		/// <summary>
		/// Pointer position of the last press, relative to the child that was hit.
		/// </summary>
		private PointF lastMouseCoordinates;
		private bool sizeChanging;
		/// <summary>
		/// Pointer position from which the current resize delta is measured; SetSize moves it to
		/// the latest pointer position, so each move adds only the change since the previous one.
		/// </summary>
		private PointF sizeStart;
		/// <summary>
		/// Which canvas edges a drag resizes; set on a press over a handle and reset to None on
		/// release.
		/// </summary>
		private SizeChangeDirection sizeDirection;

		#region Properties

		public Size MinimumSize { get; set; }
		/// <summary>
		/// Reads come from the formula child, giving an empty array when there is none; writes go
		/// to the child and are also kept in the inherited terms field.
		/// </summary>
		public override Term[] Terms
		{
			get
			{
				if (math != null) return math.Terms;
				else return new Term[0];
			}
			set
			{
				if (math != null) math.Terms = value;
				terms = value;
			}
		}
		public override Size BaseSize
		{
			// Canvas size plus a 10-pixel horizontal and 8-pixel vertical margin, so a 200x100
			// canvas gives 210x108; FromXml subtracts the same margins.
			get { return new Size(canv.Size.Width + 10, canv.Size.Height + 8); }
		}
		public override Size Size
		{
			get { return base.Size; }
			set
			{
				base.Size = value;
				// Redraws the canvas unless this is a desktop document that is still opening and
				// the region is unfocused, which avoids repainting during load.
				if (GlobalProfile.IsWebApplication || Focused || Parent == null || !Parent.Status.Contains(DocumentStatusValue.Opening))
				{
					canv.Invalidate();
				}
			}
		}
		public override int[] CurrentTermIndexes
		{
			get { return math.CurrentTermIndexes; }
			set
			{
				if (math == null) return;

				math.CurrentTermIndexes = value;
			}
		}
		public override int[] SelectedTermsIndexes
		{
			get { return math.SelectedTermsIndexes; }
			set
			{
				if (math == null) return;

				math.SelectedTermsIndexes = value;
			}
		}
		public override string ErrorText
		{
			get { return base.ErrorText; }
			set
			{
				// Only clearing the error is passed to the formula child; a non-empty error text
				// stays on the holder.
				if (string.IsNullOrEmpty(value) && math != null)
				{
					math.ErrorText = value;
				}
				base.ErrorText = value;
			}
		}
		public override Color TextColor
		{
			get { return base.TextColor; }
			set
			{
				if (math != null) math.TextColor = value;
				base.TextColor = value;
			}
		}
		public override Color BackColor
		{
			get { return base.BackColor; }
			set
			{
				if (math != null) math.BackColor = value;
				base.BackColor = value;
			}
		}
		public override float FontHeight
		{
			get { return base.FontHeight; }
			set
			{
				if (math != null) math.FontHeight = value;
				base.FontHeight = value;
			}
		}
		public override bool Focused
		{
			get
			{
				return base.Focused;
			}
			// Losing focus unfocuses both children. Gaining focus, when the description is not
			// focused and neither the holder nor a child has focus yet, puts focus on the formula
			// row if it is visible and on the canvas otherwise. The holder repaints only when its
			// own focus really changes.
			set
			{
				if (!value)
				{
					math.Focused = value;
					canv.Focused = value;
				}
				else if (Description == null || !Description.Focused)
				{
					if (!math.Focused && !canv.Focused && !Focused)
					{
						if (inputDataVisibility)
						{
							math.Focused = value;
						}
						else
						{
							canv.Focused = value;
						}
					}
				}

				if (base.Focused != value)
				{
					base.Focused = value;
					Invalidate();
				}
			}
		}
		public override List<AssemblyInfo> Dependences
		{
			get
			{
				if (math != null) return math.Dependences;
				return new List<AssemblyInfo>();
			}
			set
			{
				if (math != null) math.Dependences = value;
			}
		}
		public override int ErrorTerm
		{
			get
			{
				if (math != null) return math.ErrorTerm;
				else return 0;
			}
			set
			{
				if (math != null)
				{
					math.ErrorTerm = value;
				}
			}
		}
		public override Rectangle CurrentCursorLocation
		{
			get
			{
				// The formula child reports its cursor in its own coordinates; it is shifted down
				// by the canvas bottom plus the same 3-pixel gap used to place the row, and X is
				// unchanged because the row sits at X 0.
				if (InputDataVisibility && math.Focused)
				{
					Rectangle cursorLocation = math.CurrentCursorLocation;
					if (cursorLocation != Rectangle.Empty)
					{
						return new Rectangle(new Point(cursorLocation.Location.X, cursorLocation.Location.Y + canv.Bottom + 3), cursorLocation.Size);
					}
				}
				return base.CurrentCursorLocation;
			}
		}
		public override float MiddleLine
		{
			get
			{
				// Vertical centre of the canvas plus 4 pixels; a canvas at Y 1 with height 100
				// gives 55.
				return canv.Location.Y + canv.Size.Height / 2.0f + 4.0f;
			}
		}
		/// <summary>
		/// Area whose bottom-right corner, bottom middle and right middle hold the resize handles
		/// used by OnMouseDown and OnPaint; derived classes can override it.
		/// </summary>
		protected virtual Rectangle ResizeBounds
		{
			get
			{
				return new Rectangle(canv.Location.X, canv.Location.Y, canv.Size.Width, canv.Size.Height);
			}
		}
		/// <summary>
		/// When true, RequestEvaluation turns a deferred request into an immediate one while the
		/// canvas has focus; Init sets it.
		/// </summary>
		protected bool ImmediateEvaluationOnCanvasRequest { get; set; }
		protected RegionEvaluable math { get; private set; }
		protected T canv { get; private set; }

		#endregion Properties

		#region Constructor

		const string RegionMathTag = "math";

		public RegionHolder(SessionProfile sessionProfile) : base(sessionProfile)
		{
			MinimumSize = new Size(15, 15); inputDataVisibility = true;
			// The formula child is the worksheet's region registered under the math tag; the
			// canvas is built through the T constructor that takes a session profile.
			if (Worksheet.TryGetRegionByTagName(sessionProfile, RegionMathTag, out var region) && region is RegionEvaluable regionEvaluable)
			{
				math = regionEvaluable;
			}
			canv = (Activator.CreateInstance(typeof(T), sessionProfile) as T);
			canv.Border = true;
			Init();
		}
		public RegionHolder(RegionHolder<T> value) : base(value)
		{
			MinimumSize = value.MinimumSize; inputDataVisibility = value.inputDataVisibility;
			// Both children are cloned before Init wires them to this holder.
			math = (RegionEvaluable)value.math.Clone();
			canv = (T)value.canv.Clone();
			Init();
		}
		/// <summary>
		/// Registers both children with this holder and subscribes to their events; it must run
		/// after math and canv are assigned, because every step uses them.
		/// </summary>
		void Init()
		{
			Regions.Add(math);
			math.IsChildRegion = true;
			math.Container = this;

			Regions.Add(canv);
			canv.IsChildRegion = true;
			canv.Container = this;

			ImmediateEvaluationOnCanvasRequest = true;
			sizeDirection = SizeChangeDirection.Both;
			sizeStart = new Point(0, 0);
			sizeChanging = false;
			penBlack = new ColorPen(Color.Black);
			lastMouseCoordinates = new Point(0, 0);
			// The canvas sits at (1, 1) inside the border and the formula row starts 3 pixels
			// below the canvas bottom; ResizeInternal repeats this placement whenever the canvas
			// changes size.
			canv.Location = new Point(1, 1);

			// Both children route evaluation requests and focus changes to the same handlers, so
			// either child can trigger evaluation of the whole holder.
			canv.EvaluationRequest += Math_CalculateMe;
			canv.FocusChanged += Math_onRegionFocusChanged;
			canv.Resized += Canv_ResizeOccured;
			math.Location = new Point(0, canv.Location.Y + canv.Size.Height + 3);
			math.FocusChanged += Math_onRegionFocusChanged;
			math.EvaluationRequest += Math_CalculateMe;
			math.Resized += Math_OnResize;
			math.EvaluationStateChanged += Math_SetEvaluationState;
			math.AvailableTermsListShow += ShowDynamicAssistance;
		}

		private void Canv_ResizeOccured(RegionBase sender)
		{
			ResizeInternal();
		}

		private void ShowDynamicAssistance(RegionBase sender)
		{
			ShowAvailableTermsList();
		}
		#endregion Constructor

		#region Events

		/// <summary>
		/// When either child reports a focus change, the other child is unfocused, and a child that
		/// gained focus also focuses the holder.
		/// </summary>
		private void Math_onRegionFocusChanged(RegionBase sender)
		{
			if (sender.Focused)
				Focused = sender.Focused;

			if (sender == math)
				canv.Focused = false;

			if (sender == canv)
				math.Focused = false;
		}
		public T GetCanvas()
		{
			return canv;
		}
		void Math_SetEvaluationState(RegionBase sender, bool state)
		{
			SetEvaluationState(state);
		}

		void ResizeInternal()
		{
			math.Location = new Point(0, canv.Location.Y + canv.Size.Height + 3);
		}
		public override RegionEvaluable GetcurrentTermsContainer()
		{
			return math;
		}
		/// <summary>
		/// Children are prepared first so that their sizes are current when Math_OnResize
		/// recomputes the holder size.
		/// </summary>
		public override void PrePainter()
		{
			if (math != null)
			{
				math.PrePainter();
			}
			if (canv != null)
			{
				canv.PrePainter();
			}
			Math_OnResize(this);
			base.PrePainter();
		}

		void SetSize()
		{
			// Width is the wider of the bordered canvas and the visible formula row; height runs
			// to the bottom of the formula row, or 6 pixels past its top when the row is hidden. A
			// 200x100 canvas at Y 1 with a 150x20 row at Y 104 gives 210x124, or 210x110 when the
			// row is hidden.
			Size = new Size(System.Math.Max(canv.Size.Width + 10, inputDataVisibility ? math.Size.Width : 0), math.Location.Y + (inputDataVisibility ? math.Size.Height : 6));
		}

		void Math_OnResize(RegionBase sender)
		{
			SetSize();
			base.Resize();
		}
		void Math_CalculateMe(RegionEvaluable sender, bool immediate)
		{
			RequestEvaluation(immediate);
		}
		#endregion Events

		#region EventHandlers
		/// <summary>
		/// Sends the command to whichever child has focus, then moves the formula row in case the
		/// canvas changed size, and copies the formula error when the holder is not up to date.
		/// </summary>
		public override void OnCommandSend(string value)
		{
			base.OnCommandSend(value);

			if (math.Focused)
				math.OnCommandSend(value);
			else if (canv.Focused)
				canv.OnCommandSend(value);
			ResizeInternal();
			if (!InDate) ErrorText = math.ErrorText;

			Invalidate();
		}
		public override void OnCommandSend(Term[] value)
		{
			// Term arrays go to the formula child before the base handler.
			math.OnCommandSend(value);
			base.OnCommandSend(value);
		}
		public override void OnMouseDown(MouseEventOptions e)
		{
			// Presses are ignored during evaluation. The canvas test uses strict bounds, so a
			// point on its edge is not a hit.
			if (InEvaluation) return;

			if (e.X > canv.Location.X)
			{
				if (e.X < canv.Location.X + canv.Size.Width)
				{
					if (e.Y > canv.Location.Y)
					{
						if (e.Y < canv.Location.Y + canv.Size.Height)
						{
							canv.Focused = true;
							math.Focused = false;
							// Handle hit areas are 8x8 squares inside the resize bounds, checked
							// as corner, bottom middle, then right middle; the first match wins
							// and the press is not forwarded to the canvas.
							if (!FixedLayout) if (new RectangleF(ResizeBounds.Right - 8, ResizeBounds.Bottom - 8, 8, 8).Contains(e.Location))
								{
									sizeChanging = true;
									sizeStart = new PointF(e.X, e.Y);
									sizeDirection = SizeChangeDirection.Both;
									return;
								}
							if (!FixedLayout) if (new RectangleF(ResizeBounds.X + ResizeBounds.Width / 2 - 4, ResizeBounds.Bottom - 8, 8, 8).Contains(e.Location))
								{
									sizeChanging = true;
									sizeStart = new PointF(e.X, e.Y);
									sizeDirection = SizeChangeDirection.Vertical;
									return;
								}
							if (!FixedLayout) if (new RectangleF(ResizeBounds.Right - 8, ResizeBounds.Y + ResizeBounds.Height / 2 - 4, 8, 8).Contains(e.Location))
								{
									sizeChanging = true;
									sizeStart = new PointF(e.X, e.Y);
									sizeDirection = SizeChangeDirection.Horizontal;
									return;
								}

							// Child events use coordinates relative to the child's location.
							lastMouseCoordinates = new PointF(e.X - canv.Location.X, e.Y - canv.Location.Y);
							if (!InEvaluation)
								canv.OnMouseDown(new MouseEventOptions(e.Button, 1,
									lastMouseCoordinates.X,
									lastMouseCoordinates.Y));
							base.OnMouseDown(e);
							return;
						}
					}
				}
			}

			if (e.X > math.Location.X)
			{
				if (e.X < math.Location.X + math.Size.Width)
				{
					if (e.Y > math.Location.Y)
					{
						if (e.Y < math.Location.Y + math.Size.Height)
						{
							lastMouseCoordinates = new PointF(e.X - math.Location.X, e.Y - math.Location.Y); math.Focused = true;
							math.OnMouseDown(new MouseEventOptions(e.Button, 1,
								lastMouseCoordinates.X,
								lastMouseCoordinates.Y));
							base.OnMouseDown(e);
							return;
						}
					}
				}
			}

			// A press outside both children clears the formula cursor by setting both term indexes
			// to -1.
			math.CurrentTermIndexes = new int[2] { -1, -1 };
			base.OnMouseDown(e);
		}
		public override void OnMouseMove(MouseEventOptions e)
		{
			if (InEvaluation) return;

			if (e.X != lastMouseCoordinates.X ||
				e.Y != lastMouseCoordinates.Y)
			{
				if (sizeChanging)
				{
					Size tempSize = new Size();
					// The drag delta is added to the current canvas size: with width 200,
					// sizeStart.X 50 and pointer X 60 the width becomes 210, and SetSize then
					// moves sizeStart to 60 so the next move adds only further movement.
					if (sizeDirection == SizeChangeDirection.Both)
						tempSize = new Size(canv.Size.Width + (int)(e.X - sizeStart.X), canv.Size.Height + (int)(e.Y - sizeStart.Y));
					else if (sizeDirection == SizeChangeDirection.Vertical)
						tempSize = new Size(canv.Size.Width, canv.Size.Height + (int)(e.Y - sizeStart.Y));
					else if (sizeDirection == SizeChangeDirection.Horizontal)
						tempSize = new Size(canv.Size.Width + (int)(e.X - sizeStart.X), canv.Size.Height);
					SetSize(tempSize, e);
					Invalidate();
				}
				else if (canv.Focused)
				{
					canv.OnMouseMove(new MouseEventOptions(e.Button, 1,
						e.X - canv.Location.X,
						e.Y - canv.Location.Y));
					
				}
				else if (math.Focused)
				{
					math.OnMouseMove(new MouseEventOptions(e.Button, 1,
						e.X - math.Location.X,
						e.Y - math.Location.Y));
				}

				// In the web application, an out-of-date canvas requests a deferred evaluation
				// while the pointer moves.
				if (!canv.InDate && GlobalProfile.IsWebApplication)
				{
					RequestEvaluation(false);
				}
			}
			base.OnMouseMove(e);
		}
		public void SetSize(Size tempSize, MouseEventOptions e = null)
		{
			// Clamps each dimension to MinimumSize (15x15 by default), so a requested 10x40
			// becomes 15x40. Derived classes then react through OnSizeChanged before the formula
			// row and the holder size are recomputed. Passing e also moves the resize start point
			// to the pointer.
			canv.Size = new Size((tempSize.Width >= MinimumSize.Width) ? tempSize.Width : MinimumSize.Width, (tempSize.Height >= MinimumSize.Height) ? tempSize.Height : MinimumSize.Height);
			if (e != null) sizeStart = new PointF(e.X, e.Y);
			OnSizeChanged(e);
			ResizeInternal();
			Math_OnResize(this);
		}
		public override void OnMouseUp(MouseEventOptions e)
		{
			if (sizeChanging)
			{
				// Ending a drag stores one history step for the whole resize, not one step per
				// move.
				CreateHistoryStep("size");
				sizeChanging = false;
				sizeDirection = SizeChangeDirection.None;
			}
			else if (canv.Focused)
			{
				canv.OnMouseUp(new MouseEventOptions(e.Button, 1,
					e.X - canv.Location.X,
					e.Y - canv.Location.Y));
			}
			else if (math.Focused)
			{
				math.OnMouseUp(new MouseEventOptions(e.Button, 1,
					e.X - math.Location.X,
					e.Y - math.Location.Y));
			}
			// After any release, an out-of-date canvas asks for a deferred evaluation;
			// RequestEvaluation may still make it immediate.
			if (!canv.InDate)
			{
				RequestEvaluation(false);
			}
			base.OnMouseUp(e);
		}
		protected virtual void OnSizeChanged(MouseEventOptions e) { }
		public override void OnPaint(PaintEventOptions e)
		{
			base.OnPaint(e);
			// The formula row is painted only while visible, with its area reduced by 8 pixels in
			// each dimension.
			if (inputDataVisibility)
				math.OnPaint(new PaintEventOptions(e.Graphics,
					new RectangleF(e.ClipRectangle.X + math.Location.X,
						e.ClipRectangle.Y + math.Location.Y,
						math.Size.Width - 8,
						math.Size.Height - 8)));

			var canvBounds = new RectangleF(e.ClipRectangle.X + canv.Location.X,
				e.ClipRectangle.Y + canv.Location.Y,
				canv.Size.Width,
				canv.Size.Height);

			// The canvas is painted under a clip of its own bounds, saved and restored around the
			// call so the clip does not apply to the border and handles drawn afterwards.
			e.Graphics.SaveAndClip(canvBounds);
			canv.OnPaint(new PaintEventOptions(e.Graphics,
				new RectangleF(e.ClipRectangle.X + canv.Location.X,
					e.ClipRectangle.Y + canv.Location.Y,
					canv.Size.Width,
					canv.Size.Height)));
			e.Graphics.Restore();

			if (canv.Border)

				e.Graphics.DrawRectangle(penBlack, e.ClipRectangle.X + 0, e.ClipRectangle.Y + 0, canv.Size.Width + 1, canv.Size.Height + 1);

			// Resize handles are not drawn in a fixed layout or on Silverlight.
			if (FixedLayout || GlobalProfile.Platform == PlatformType.Silverlight) return;

			if (Focused)
			{
				// Handles are drawn as 6x6 squares at the same three places that the press test
				// checks with 8x8 areas.
				e.Graphics.FillRectangle(brush[0],
					e.ClipRectangle.X + ResizeBounds.Right - 5, e.ClipRectangle.Y + ResizeBounds.Bottom - 5,
					6, 6);
				e.Graphics.FillRectangle(brush[0],
					e.ClipRectangle.X + ResizeBounds.Right - 5, e.ClipRectangle.Y + ResizeBounds.Y + ResizeBounds.Height / 2 - 3,
					6, 6);
				e.Graphics.FillRectangle(brush[0],
					e.ClipRectangle.X + ResizeBounds.X + ResizeBounds.Width / 2 - 3, e.ClipRectangle.Y + ResizeBounds.Bottom - 5,
					6, 6);
			}
		}
		public override string ToString()
		{
			if (math.Terms != null && math.Terms.Length > 0)
			{
				return TermsConverter.ToString(math.Terms);
			}
			return base.ToString();
		}
		public override void RequestEvaluation(bool immediate = false)
		{
			// A deferred request becomes immediate when canvas-driven immediacy is on, the owning
			// document evaluates automatically and the canvas has focus.
			if (ImmediateEvaluationOnCanvasRequest
				&& Parent != null
				&& Parent.Params.AutoEvaluation
				&& !immediate
				&& canv != null
				&& canv.Focused
			)
			{
				immediate = true;
			}
			base.RequestEvaluation(immediate);
		}
		public override void OnEvaluation(Store store)
		{
			// The formula row is prepared and repainted again only when the store's graph differs
			// from the one it last saw; the canvas is repainted on every evaluation.
			if (store.IsGraphChanged(((IRegionWithMath)math).LastStore))
			{
				((IRegionWithMath)math).LastStore = store;
				math.PrePainter();
				math.Invalidate();
			}
			canv.Invalidate();
		}
		#endregion EventHandlers

		#region CopyPaste
		public override void ToXml(StorageWriter storage, FileParsingContext parsingContext)
		{
			base.ToXml(storage, parsingContext);
		}
		public override void FromXml(StorageReader storage, FileParsingContext parsingContext)
		{
			// The canvas size comes from the inner bounds minus the BaseSize margins, and the
			// holder layout is rebuilt before the base reads the rest of the stored data.
			canv.Size = new Size(InnerBounds.Width - 10, InnerBounds.Height - 8);
			ResizeInternal();
			SetSize();
			base.FromXml(storage, parsingContext);
		}
		public override bool Copy(IClipboardManager clipboard)
		{
			// The formula child gets the first chance; the holder's own copy, or paste below, runs
			// only if the child returns false.
			return math.Copy(clipboard) || base.Copy(clipboard);
		}
		public override bool Paste(IClipboardManager clipboard)
		{
			return math.Paste(clipboard) || base.Paste(clipboard);
		}
		public override RegionSelectionStatus GetSelectionStatus()
		{
			return math.GetSelectionStatus();
		}
		enum SizeChangeDirection
		{
			None = 0,
			Horizontal = 1,
			Vertical = 2,
			Both = 3
		}

		#endregion CopyPaste
		/// <summary>
		/// Lets CheckEvaluability refuse only the first check of an empty formula.
		/// </summary>
		bool firstEvaluationCheck = true;

		public override bool CheckEvaluability()
		{
			// A non-empty formula row is evaluable. With an empty row the first call returns false
			// and later calls use the base rule; the first call is used up either way.
			bool tmp = firstEvaluationCheck;
			firstEvaluationCheck = false;

			if (!math.IsEmpty())
			{
				return true;
			}

			if (tmp)
			{
				return false;
			}
			return base.CheckEvaluability();
		}

		public override bool IsEmpty()
		{
			// Empty when either child is missing, otherwise only when both children are empty.
			if (math == null || canv == null)
			{
				return true;
			}
			return math.IsEmpty() && canv.IsEmpty();
		}

		#region IRegionWithEditableText Members
		/// <summary>
		/// Text editing members pass through to the formula child's IRegionWithEditableText
		/// implementation.
		/// </summary>
		string IRegionWithEditableText.SerializedValue
		{
			get { return (math as IRegionWithEditableText).SerializedValue; }
		}

		bool IRegionWithEditableText.TryGetPreviousChar(out char letter)
		{
			return (math as IRegionWithEditableText).TryGetPreviousChar(out letter);
		}

		bool IRegionWithEditableText.SetPreviousChar(char letter)
		{
			return (math as IRegionWithEditableText).SetPreviousChar(letter);
		}
		#endregion IRegionWithEditableText Members
		/// <summary>
		/// Whether the formula row is shown; it affects size, focus, painting and cursor placement.
		/// </summary>
		private bool inputDataVisibility;
		/// <summary>
		/// Видимость строки с формулой (ввода данных)
		/// </summary>
		public bool InputDataVisibility
		{
			get
			{
				return inputDataVisibility;
			}
			set
			{
				// Changing visibility recomputes the holder size, since a hidden row leaves only a
				// 6-pixel strip below the canvas.
				if (inputDataVisibility != value)
				{
					inputDataVisibility = value;
					Math_OnResize(this);
				}
			}
		}

		#region IRegionWithExtendedSearch Members
		public bool TrySearch(string value, MatchingOptions options, out List<ExtendedSearchEntry> entries)
		{
			IRegionWithExtendedSearch regionWithExtendedSearch = math as IRegionWithExtendedSearch;
			if (regionWithExtendedSearch != null)
			{
				if (regionWithExtendedSearch.TrySearch(value, options, out entries))
				{
					// Matches come back in formula-row coordinates and are offset by the row's
					// location into holder coordinates.
					for (int i = 0; i < entries.Count; i++)
					{
						RectangleF cursorRectangle = entries[i].Bounds;
						cursorRectangle.Offset(math.Location);
						entries[i] = new ExtendedSearchEntry(entries[i].CursorPosition, cursorRectangle);
					}
					return true;
				}
			}
			// When the child cannot search or finds nothing, an empty list is returned with false.
			entries = new List<ExtendedSearchEntry>();
			return false;
		}
		#endregion
		public override HistoryStepBase GetHistoryStep()
		{
			return new HistoryStepRegionHolder(this);
		}
		/// <summary>
		/// Stores the canvas size along with the evaluable state, so undo and redo restore canvas
		/// resizes.
		/// </summary>
		private class HistoryStepRegionHolder : HistoryStepEvaluable
		{
			public Size Size;
			public HistoryStepRegionHolder(RegionHolder<T> region)
				: base(region)
			{
				Size = region.GetCanvas().Size;
			}
			public override void Apply(RegionBase region)
			{
				// Resizes and evaluates again only when the stored size differs from the current
				// canvas size, then applies the base state.
				if (region is RegionHolder<T>)
				{
					RegionHolder<T> region1 = region as RegionHolder<T>;
					if (region1.GetCanvas().Size != Size)
					{
						region1.SetSize(Size);
						region1.RequestEvaluation(false);
					}
				}
				base.Apply(region);
			}

			public override bool Equals(object obj)
			{
				// Two steps differ when their canvas sizes differ; otherwise the base comparison
				// decides.
				if ((obj as RegionHolder<T>.HistoryStepRegionHolder).Size != this.Size)
					return false;
				return base.Equals(obj);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
		}
	}
}
