/*
 * A worksheet marker region that bounds an area: an opening marker with a collapse box, a closing
 * marker, or a single marker that stands alone. Each marker may hold a title taken from the "text"
 * region plug-in. It forwards keys, mouse hits in the title zone, clipboard calls and focus to
 * that title, and repaints when the title asks. Collapsing goes through Collapse, which asks
 * listeners of CollapsedChanged for the password when a protected area is being expanded. Changes
 * to collapse, password or label are recorded as history steps, and Apply replays the collapsed
 * flag through Collapse.
 */
using System;
using System.Drawing;
using TalviMex.Drawing;
using TalviMex.Manager;
using TalviMex.Controls;

namespace TalviMex.Controls
{
	public partial class AreaRegion : RegionBase, ISeparatorObject, IDocumentObject, IEvaluable
	{
		// Opening marker of a paired area; false for its closing marker and for a single area.
		private bool top;
		// A stand-alone marker with no closing partner.
		private bool single;
		/// <summary>
		/// Whether the area's contents are hidden. Constructors and Single write it directly; other
		/// code goes through the Collapsed setter so that a history step is made.
		/// </summary>
		private bool collapsed;
		// Empty when the area is not protected.
		private string password;
		// Whether the regions inside the area take part in evaluation.
		private bool evaluable;

		/// <summary>
		/// The area's title: a translatable text region drawn in the marker line, or null when
		/// no text region plug-in is loaded.
		/// </summary>
		public RegionTranslatable LabelRegion { get; private set; }

		public bool Top
		{
			get 
			{
				// A marker placed inside a container always reports that it is not an opening
				// marker, whatever top holds.
				if (Container != null)
					return false;
				return this.top;
			}
			set {
				this.top = value;
			}
		}

		public bool Single
		{
			get 
			{
				return this.single;
			}
			set {
				this.single = value;
				// A single marker starts collapsed; setting this to false leaves collapsed as it
				// is.
				if (value)
					this.collapsed = true;
			}
		}

		public override Point Location
		{
			get
			{
				return base.Location;
			}
			set
			{
				// A move that keeps Y goes through ChangeLocation with true, and does nothing when
				// X is also unchanged; only a vertical move uses the base setter.
				if (value.Y == base.Location.Y)
				{
					if (value.X != base.Location.X)
						base.ChangeLocation(value, true);
				}
				else
					base.Location = value;
			}
		}

        public bool Collapsed
        {
            get
            {
                return this.collapsed;
            }
            private set {
            	// A history step is recorded only on a real change; outside the class, changes
            	// arrive through Collapse.
            	if (this.collapsed != value) {
            		this.collapsed = value;
                    this.CreateHistoryStep("collapsed");
            	}
            }
        }

		public string Password
		{
			get { return this.password; }
			set {
				if (this.password != value) {
					// A non-empty password collapses the area first, which records its own history
					// step before the password step.
					if (!string.IsNullOrEmpty(value))
						this.Collapsed = true;
					this.password = value;
					this.Invalidate();
                    this.CreateHistoryStep("password");
				}
			}
		}

		public bool Evaluable
		{
			get { return this.evaluable; }
			set {
				// Only repaints; this flag records no history step.
				if (this.evaluable != value) {
					this.evaluable = value;
					this.Invalidate();
				}
			}
		}

		public override bool Focused
		{
			get
			{
				return base.Focused;
			}
			set
			{
				// A hidden single marker in presentation mode never takes focus, and the title's
				// focus is left untouched.
				if (this.IsInvisible)
				{
					base.Focused = false;
					return;
				}
				if (this.LabelRegion != null) {
					this.LabelRegion.Focused = value;
				}
				base.Focused = value;
			}
		}

		public event AreaCollapseChangedEventHandler CollapsedChanged;

		public string Label
		{
			// Empty when no title region exists.
			get { return this.LabelRegion != null? this.LabelRegion.ToString() : string.Empty; }
			set {
				// The text becomes the translation value and is then made current; redraw and
				// history happen only when the text differs.
				if (this.LabelRegion.ToString() != value) {
					this.LabelRegion.SetTranslationValue(value);
					this.LabelRegion.SetCurrentValue();
					this.Invalidate();
					this.CreateHistoryStep("label");
				}
			}
		}

		public AreaRegion(SessionProfile sessionProfile) : base(sessionProfile)
		{
			this.password = string.Empty;
			this.evaluable = true;
			this.Top = false;
			this.collapsed = false;
			// Single false leaves collapsed at false, so a new marker starts expanded and as a
			// closing marker.
			this.Single = false;
			this.CreateLabel();
		}

		public AreaRegion(AreaRegion value) : base(value)
		{
			// Copies the flags, then clones the title and binds the clone's container and events
			// to this region, so the copy repaints itself instead of the source.
			password = value.password;
			evaluable = value.evaluable;
			this.Top = value.Top;
			this.collapsed = value.collapsed;
			this.Single = value.Single;
			if (value.LabelRegion != null) {
				this.LabelRegion = (RegionTranslatable)value.LabelRegion.Clone();
				this.LabelRegion.Container = this;
				this.LabelRegion.PaintRequested += this.Region_repainting;
				this.LabelRegion.Resized += this.Region_OnResize;
				this.LabelRegion.SetCurrentValue();
			}
		}

		private void CreateLabel()
		{
			RegionBase region;
			// When no "text" region exists or it is not translatable, LabelRegion stays null and
			// the marker draws without a title. Otherwise the title gets an 8-point size with the
			// marker's font name and style, no base drawing, and the generic monospace font when
			// it is formattable.
			if (Worksheet.TryGetRegionByTagName(SessionProfile, "text", out region) && region is RegionTranslatable) {
				this.LabelRegion = (RegionTranslatable)region;
				region.Container = this;
				region.Font = new FontInfo(this.Font.Name, 8, this.Font.Style);
				region.PaintRequested += this.Region_repainting;
				region.Resized += this.Region_OnResize;
				region.DrawBase = false;
				region.FontHeight = 8;
				IRegionFormatable formatable = region as IRegionFormatable;
				if (formatable != null) {
					formatable.FontName = Drawing.Graphics.Specifics.GenericMonospace.Name;
				}
			}
		}

		private void Region_OnResize(RegionBase sender)
		{
			this.LabelRegion.PrePainter();
		}

		private void Region_repainting(RegionBase sender, Rectangle e)
		{
			this.Invalidate();
		}

		public override void InitLayout()
		{
			// Markers are 17 high and fill the width: 8 less than the container (a 200-wide
			// container gives 192), the canvas width in single-canvas mode, or the parent width. A
			// parent-hosted marker is snapped to X 0.
			if (Container != null)
			{
				this.Size = new Size(Container.Size.Width - 8, 17);
			}
			else if (Parent != null)
			{
				if (this.Parent.PageModel.Mode == PageModelViewMode.SingleCanvas)
					this.Size = new Size(Parent.PageModel.CanvasSize.Width, 17);
				else
					this.Size = new Size(Parent.Size.Width, 17);
				this.Location = new Point(0, this.Location.Y);
			}
			base.InitLayout();
		}

		public override void OnCommandSend(string value)
		{
			if (this.Top)
			{
				// On an opening marker, Ctrl or Shift with Enter toggles collapse instead of
				// reaching the title. Other input goes to the focused title, or else to the base.
				if ((GlobalProfile.IsCtrlKeyPressed || GlobalProfile.IsShiftKeyPressed) && (value == "\r" || value == "ENTER"))
				{
					this.Collapse(!collapsed);
					return;
				}
			}
			if (this.LabelRegion != null && LabelRegion.Focused)
			{
				this.LabelRegion.OnCommandSend(value);
			}
			else
			{
				base.OnCommandSend(value);
			}
		}

		public override void OnMouseDown(MouseEventOptions e)
		{
			if (!this.Focused)
			{
				if (this.LabelRegion != null) {
					this.LabelRegion.Focused = true;
				}
				this.Focused = true;
				this.Invalidate();
			}
			if (this.Top || this.Single)
			{
				if (this.LabelRegion != null) {
					// The title's hit zone starts 20 units right of the marker's left edge, and
					// events are shifted by 20 into title coordinates: a press at X 35 arrives as
					// X 15.
					if ((e.X > 20) && (e.X < (20 + LabelRegion.Size.Width))) {
						this.LabelRegion.OnMouseDown(GenerateMEAForTitle(e));
					}
				}
			}
		}
		
		public override void OnMouseMove(MouseEventOptions e)
		{
			if (this.Top || this.Single)
			{
				if (this.LabelRegion != null) {
					if ((e.X > 20) && (e.X < (20 + LabelRegion.Size.Width))) {
						this.LabelRegion.OnMouseMove(GenerateMEAForTitle(e));
					}
				}
			}
			base.OnMouseMove(e);
		}

		public override void OnMouseUp(MouseEventOptions e)
		{
			if (this.Top || this.Single)
			{
				// On an opening marker, a release with X between 1 and 10 (exclusive) hits the
				// collapse box and toggles, instead of reaching the title.
				if (this.Top && e.X > 1 && e.X < 10)
				{
					this.Collapse(!collapsed);
				}
				else if (this.LabelRegion != null) {
					if ((e.X > 20) && (e.X < (20 + LabelRegion.Size.Width))) {
						this.LabelRegion.OnMouseUp(GenerateMEAForTitle(e));
					}
				}
			}
			base.OnMouseUp(e);
		}

		private static MouseEventOptions GenerateMEAForTitle(MouseEventOptions e) {
			return new MouseEventOptions(e.Button, e.Clicks, e.X - 20, e.Y, e.Delta);
		}

		private bool IsInvisible
		{
			// Only single markers that are not openings vanish, and only in presentation mode.
			get { return !Top && Single && Parent != null && this.Parent.Mode == PresentationMode.Presentation; }
		}

		public override void OnPaint(PaintEventOptions e)
		{
			base.OnPaint(e);
			if (this.IsInvisible) {
				return;
			}
			// After a password fills the box, the sign is drawn with the second pen instead of the
			// first.
			int penIndex = 0;
			if (this.Top)
			{
				// An 8 by 8 box holds a horizontal stroke, and a vertical stroke is added when
				// collapsed to make a plus.
				e.Graphics.DrawRectangle(pen[penIndex], e.ClipRectangle.X, e.ClipRectangle.Y, 8, 8);
				if (!string.IsNullOrEmpty(password))
				{
					e.Graphics.FillRectangle(brush[penIndex], e.ClipRectangle.X + 1, e.ClipRectangle.Y + 1, 7, 7);
					penIndex = 1;
				}
				if (collapsed)
					e.Graphics.DrawLine(pen[penIndex], e.ClipRectangle.X + 4, e.ClipRectangle.Y + 2, e.ClipRectangle.X + 4, e.ClipRectangle.Y + 6);
				e.Graphics.DrawLine(pen[penIndex], e.ClipRectangle.X + 2, e.ClipRectangle.Y + 4, e.ClipRectangle.X + 6, e.ClipRectangle.Y + 4);
			}
			else
			{
				e.Graphics.DrawLine(pen[penIndex], e.ClipRectangle.X + 2, e.ClipRectangle.Y + 4, e.ClipRectangle.X + 10, e.ClipRectangle.Y + 4);
			}
			if ((this.Top || this.Single)) {
				// The title is painted only when it has text or the marker is focused. The rule is
				// then split around it: X 10 to 20, then from the title end (20 + width - 8) to 10
				// before the right edge. For marker width 100 and title width 40 that second piece
				// runs from 52 to 90, and it is drawn only when it has positive length.
				if ((this.LabelRegion != null) && (!string.IsNullOrEmpty(this.LabelRegion.ToString()) || Focused)) {
					RectangleF bounds = this.LabelBounds;
					bounds.Offset(e.ClipRectangle.Location);
					PaintEventOptions e2 = new PaintEventOptions(e.Graphics, bounds);
					this.LabelRegion.CurrentMetaContext = this.CurrentMetaContext;
					this.LabelRegion.OnPaint(e2);
					e.Graphics.DrawLine(pen[0], e.ClipRectangle.X + 10, e.ClipRectangle.Y + 4, e.ClipRectangle.Left + 20, e.ClipRectangle.Y + 4);
					if ((e.ClipRectangle.X + Size.Width - 10) > (e.ClipRectangle.Left + 20 + LabelRegion.Size.Width - 8))
						e.Graphics.DrawLine(pen[0], e.ClipRectangle.Left + 20 + LabelRegion.Size.Width - 8, e.ClipRectangle.Y + 4, e.ClipRectangle.X + Size.Width - 10, e.ClipRectangle.Y + 4);
				} else {
					e.Graphics.DrawLine(pen[0], e.ClipRectangle.X + 10, e.ClipRectangle.Y + 4, e.ClipRectangle.X + Size.Width - 10, e.ClipRectangle.Y + 4);
				}
			} else {
				e.Graphics.DrawLine(pen[0], e.ClipRectangle.X + 10, e.ClipRectangle.Y + 4, e.ClipRectangle.X + Size.Width - 10, e.ClipRectangle.Y + 4);
			}
		}

		public RectangleF LabelBounds
		{
			// X 20 matches the mouse hit zone; the box sits 2 above the marker, 9 narrower and 5
			// shorter than the title region.
			get { return this.LabelRegion != null? new RectangleF(20, -2, this.LabelRegion.Size.Width - 6 - 3 , this.LabelRegion.Size.Height - 5) : RectangleF.Empty; }
		}

		public void Collapse(bool collapsed)
		{
			// Without a parent the flag changes directly. With a parent, selection is cleared, and
			// expanding a protected area needs a CollapsedChanged handler to write the matching
			// password into the ref argument. A wrong non-empty answer shows an error; an empty
			// one, including when no handler exists, cancels silently.
			if (this.Collapsed != collapsed)
			{
				if (this.Parent == null)
				{
					this.Collapsed = collapsed;
				}
				else
				{
					this.Parent.SelectRegions(SelectionType.None);
					if (this.Collapsed && !string.IsNullOrEmpty(this.Password))
					{
						string password = string.Empty;
						if (this.CollapsedChanged != null)
							this.CollapsedChanged(this, ref password);
						if (this.Password != password)
						{
							if (!string.IsNullOrEmpty(password))
							{
								AlertBox.Show(base.SessionProfile.CurrentLanguage.StringsErrors[91]);
							}
							return;
						}
					}
					this.Collapsed = collapsed;
					// The parent refreshes its UI so the change is shown.
					this.Parent.RefreshUI();
				}
			}
		}

		public override HistoryStepBase GetHistoryStep()
		{
			return new HistoryStepAreaRegion(this);
		}
		
		public override RegionBase Clone()
		{
			return new AreaRegion(this);
		}
		
		public IDocumentObject CloneProtected()
		{
			// A protected copy is always a collapsed single marker carrying a fixed non-empty
			// password, with this marker's location and title.
			AreaRegion result = new AreaRegion(this) { Top = false, password = "TalviMex.Protection.AccessDenied.FakePass", Single = true, collapsed = true };
			result.Location = this.Location;
			return result;
		}
		
		public override bool Copy(IClipboardManager clipboard)
		{
			// Clipboard calls go to the title whenever one exists, even when it is not focused.
			if (this.LabelRegion != null) {
				return this.LabelRegion.Copy(clipboard);
			}
			return base.Copy(clipboard);
		}

		public override bool Paste(IClipboardManager clipboard)
		{
			if (this.LabelRegion != null) {
				return this.LabelRegion.Paste(clipboard);
			}
			return base.Paste(clipboard);
		}

		public override RegionSelectionStatus GetSelectionStatus()
		{
			return RegionSelectionStatus.None;
		}

		private partial class HistoryStepAreaRegion : HistoryStepBase
		{
			private bool collapsed;

			public HistoryStepAreaRegion(AreaRegion region) : base(region)
			{
				// Besides the base state, the step keeps only the collapsed flag. Apply passes it
				// through Collapse, so replaying the expansion of a protected area asks for the
				// password again.
				this.collapsed = region.collapsed;
			}

			public override void Apply(RegionBase region)
			{
				((AreaRegion)region).Collapse(collapsed);
				base.Apply(region);
			}

			public override bool Equals(object obj)
			{
				AreaRegion.HistoryStepAreaRegion other = obj as AreaRegion.HistoryStepAreaRegion;
				// Steps whose collapsed flags differ are never equal; otherwise the base
				// comparison decides.
				if (other == null || other.collapsed != collapsed) {
					return false;
				}
				return base.Equals(obj);
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
		}
	}
}
