using System.Collections.Generic;
using System.Drawing;
using TalviMex.Drawing;
using TalviMex.Manager;

namespace TalviMex.Controls
{
    /// <summary>
    /// Base of every worksheet region: its place and size, focus and selection, colours and font,
    /// the paint, mouse, keyboard and command hooks, clipboard, history steps, storage and the
    /// regions embedded in it.
    /// </summary>
    public abstract class RegionBase : IDocumentObject
    {
        /// <summary>
        /// One named value stored with the region, optionally for one language.
        /// </summary>
        public class RegionMetaData
        {
            public string Language { get; set; }
            public string Name { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Index 0 is the text colour, index 1 the background colour.
        /// </summary>
        protected ColorBrush[] brush;
        protected ColorPen[] pen;
        protected ColorPen penBlack;

        /// <summary>
        /// What the last history step was made for, for example "location" or "size".
        /// </summary>
        public string referer;

        private Worksheet parent;
        private Point location;
        private Size size;
        private bool focused;
        private bool selected;
        private bool border;
        private float fontHeight;
        private string link;
        private List<AssemblyInfo> dependences;

        public event RegionEventHandler Changed;
        public event RegionEventHandler FocusChanged;
        public event RegionEventHandler BeforeLocationChanged;
        public event RegionEventHandler Resized;
        public event RegionEventHandler AvailableTermsListShow;
        public event PaintEventHandler PaintRequested;

        #region Constructors

        public RegionBase(SessionProfile sessionProfile)
        {
            SessionProfile = sessionProfile;
            brush = new ColorBrush[] { new ColorBrush(sessionProfile.Drawing.TextColor), new ColorBrush(sessionProfile.Drawing.BackgroundColor) };
            pen = new ColorPen[] { new ColorPen(sessionProfile.Drawing.TextColor), new ColorPen(sessionProfile.Drawing.BackgroundColor) };
            penBlack = new ColorPen(Color.Black);
            fontHeight = sessionProfile.Drawing.FontSize;
            Font = new FontInfo(sessionProfile.Drawing.FontFamily, sessionProfile.Drawing.FontSize, FontfaceStyle.Regular);
            DrawBase = true;
            Regions = new List<RegionBase>();
            Children = new ChildrenRegionsList(this);
            MetaData = new List<RegionMetaData>();
            dependences = new List<AssemblyInfo>();
            PageBreaks = new ParallelList<int>();
            CurrentPageOffsets = new ParallelList<Point>();
            CurrentMetaContext = ContextVariables.Empty;
        }

        /// <summary>
        /// The copy takes the place, size, look, metadata and embedded regions of value, but not
        /// its focus, selection, worksheet or event handlers.
        /// </summary>
        public RegionBase(RegionBase value)
        {
            SessionProfile = value.SessionProfile;
            brush = new ColorBrush[] { new ColorBrush(value.brush[0].Color), new ColorBrush(value.brush[1].Color) };
            pen = new ColorPen[] { new ColorPen(value.brush[0].Color), new ColorPen(value.brush[1].Color) };
            penBlack = new ColorPen(Color.Black);
            location = value.location;
            size = value.size;
            border = value.border;
            fontHeight = value.fontHeight;
            link = value.link;
            Font = value.Font;
            DrawBase = value.DrawBase;
            Id = value.Id;
            Regions = new List<RegionBase>();
            Children = new ChildrenRegionsList(value.Children, this);
            MetaData = new List<RegionMetaData>(value.MetaData);
            dependences = new List<AssemblyInfo>(value.dependences);
            PageBreaks = new ParallelList<int>();
            CurrentPageOffsets = new ParallelList<Point>();
            CurrentMetaContext = ContextVariables.Empty;
        }

        public abstract RegionBase Clone();

        #endregion Constructors

        #region Owners and children

        public SessionProfile SessionProfile { get; private set; }

        /// <summary>
        /// The worksheet holding the region; the regions embedded in it get the same one.
        /// </summary>
        public Worksheet Parent
        {
            get { return parent; }
            set
            {
                parent = value;
                foreach (ChildrenRegionsList list in GetAllChildren())
                    foreach (RegionBase child in list)
                        child.Parent = value;
            }
        }

        /// <summary>
        /// The region this one is drawn inside, or null for a region placed on the worksheet.
        /// </summary>
        public RegionBase Container { get; set; }

        /// <summary>
        /// The parts a region is built of and draws itself.
        /// </summary>
        public List<RegionBase> Regions { get; private set; }

        /// <summary>
        /// The regions embedded in the region's content; their repaints repaint this region.
        /// </summary>
        public ChildrenRegionsList Children { get; set; }

        public bool IsChildRegion { get; set; }

        /// <summary>
        /// True once the region, or the region it is drawn inside, is on a worksheet; before that,
        /// while it is built or read, changes record no history steps.
        /// </summary>
        public bool IsActivated
        {
            get { return GetWorksheet() != null; }
        }

        public string Id { get; set; }

        public List<RegionMetaData> MetaData { get; set; }

        /// <summary>
        /// Name of whoever edits the region from elsewhere; empty when nobody does.
        /// </summary>
        public string RemoteOwner { get; set; }

        public virtual List<AssemblyInfo> Dependences
        {
            get { return dependences; }
            set { dependences = value; }
        }

        /// <summary>
        /// Every list of embedded regions the region holds, one per stored variant.
        /// </summary>
        protected virtual ChildrenRegionsList[] GetAllChildren()
        {
            return new ChildrenRegionsList[] { Children };
        }

        /// <summary>
        /// An embedded region asked to be repainted, so this region repaints.
        /// </summary>
        protected virtual void ChildRepainting(RegionBase sender, Rectangle e)
        {
            Invalidate();
        }

        internal void AttachChild(RegionBase child)
        {
            child.Container = this;
            child.Parent = Parent;
            child.PaintRequested += ChildRepainting;
        }

        /// <summary>
        /// The embedded region or part that holds the focus, or this region when none does.
        /// </summary>
        public RegionBase GetFocusedPart()
        {
            foreach (RegionBase region in Regions)
                if (region != null && region.Focused)
                    return region.GetFocusedPart();
            RegionBase child = GetFocusedChild();
            if (child != null)
                return child.GetFocusedPart();
            return this;
        }

        private RegionBase GetFocusedChild()
        {
            if (Children == null)
                return null;
            foreach (RegionBase child in Children)
                if (child.Focused)
                    return child;
            return null;
        }

        private Worksheet GetWorksheet()
        {
            RegionBase region = this;
            while (region.Parent == null && region.Container != null)
                region = region.Container;
            return region.Parent;
        }

        #endregion Owners and children

        #region Geometry

        public virtual Point Location
        {
            get { return location; }
            set { ChangeLocation(value, true); }
        }

        /// <summary>
        /// Moves the region; with history the move is announced first and recorded as a
        /// "location" step.
        /// </summary>
        public void ChangeLocation(Point value, bool history)
        {
            if (location == value)
                return;
            if (history && BeforeLocationChanged != null)
                BeforeLocationChanged(this);
            location = value;
            if (history)
                CreateHistoryStep("location");
        }

        /// <summary>
        /// The size including the margins around the content; a change raises Resized.
        /// </summary>
        public virtual Size Size
        {
            get { return size; }
            set
            {
                if (size == value)
                    return;
                size = value;
                if (Resized != null)
                    Resized(this);
            }
        }

        /// <summary>
        /// The size written to storage.
        /// </summary>
        public virtual Size BaseSize
        {
            get { return Size; }
        }

        /// <summary>
        /// The bounds of the region itself, without any parts drawn around it.
        /// </summary>
        public virtual Rectangle InnerBounds
        {
            get { return new Rectangle(Location, Size); }
        }

        public int Bottom
        {
            get { return Location.Y + Size.Height; }
        }

        /// <summary>
        /// The caret or selection in region coordinates; the whole region when there is none.
        /// </summary>
        public virtual Rectangle CurrentCursorLocation
        {
            get { return new Rectangle(Point.Empty, Size); }
        }

        public virtual float MiddleLine
        {
            get { return Size.Height / 2f; }
        }

        internal virtual float GetMiddleLine()
        {
            return MiddleLine;
        }

        /// <summary>
        /// topCorr is the height of the collapsed areas above, by which the region is drawn
        /// higher than its location.
        /// </summary>
        internal virtual bool IsPointInRegion(Point pnt, int topCorr)
        {
            return pnt.X >= Location.X && pnt.X <= Location.X + Size.Width &&
                pnt.Y >= Location.Y - topCorr && pnt.Y <= Location.Y + Size.Height - topCorr;
        }

        /// <summary>
        /// Raises Resized and repaints, for a region whose layout changed without a new size.
        /// </summary>
        public void Resize()
        {
            if (Resized != null)
                Resized(this);
            Invalidate();
        }

        /// <summary>
        /// True when the user may not move or resize parts of the region: its worksheet is
        /// read-only.
        /// </summary>
        public bool FixedLayout
        {
            get
            {
                Worksheet worksheet = GetWorksheet();
                return worksheet != null && worksheet.Status.Contains(DocumentStatusValue.ReadOnly);
            }
        }

        public ContextVariables CurrentMetaContext { get; set; }

        public int CurrentCollapsedHeight { get; set; }

        /// <summary>
        /// Logical offsets of the pages the region was last laid out on.
        /// </summary>
        public ParallelList<Point> CurrentPageOffsets { get; internal set; }

        /// <summary>
        /// Positions inside the region where its content breaks across pages.
        /// </summary>
        public ParallelList<int> PageBreaks { get; internal set; }

        #endregion Geometry

        #region State and look

        public virtual bool Focused
        {
            get { return focused; }
            set
            {
                if (focused == value)
                    return;
                focused = value;
                // Embedded regions lose their focus together with their owner.
                if (!value && Children != null)
                    foreach (RegionBase child in Children)
                        child.Focused = false;
                if (FocusChanged != null)
                    FocusChanged(this);
                Invalidate();
            }
        }

        public bool Selected
        {
            get { return selected; }
            set
            {
                if (selected == value)
                    return;
                selected = value;
                Invalidate();
            }
        }

        public virtual bool TabStop
        {
            get { return true; }
        }

        public virtual string Link
        {
            get { return link; }
            set { link = value; }
        }

        public bool Border
        {
            get { return border; }
            set
            {
                if (border == value)
                    return;
                border = value;
                Invalidate();
            }
        }

        /// <summary>
        /// False for a region drawn as part of another one, which then draws no background or
        /// frame for it.
        /// </summary>
        public bool DrawBase { get; set; }

        public FontInfo Font { get; set; }

        public virtual float FontHeight
        {
            get { return fontHeight; }
            set { fontHeight = value; }
        }

        public virtual Color TextColor
        {
            get { return brush[0].Color; }
            set
            {
                brush[0].Color = value;
                pen[0].Color = value;
                Invalidate();
            }
        }

        public virtual Color BackColor
        {
            get { return brush[1].Color; }
            set
            {
                brush[1].Color = value;
                pen[1].Color = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Sets the colours the region is drawn with, as read from storage, without a history
        /// step.
        /// </summary>
        public void ResetColors(Color textColor, Color backColor)
        {
            brush[0].Color = textColor;
            pen[0].Color = textColor;
            brush[1].Color = backColor;
            pen[1].Color = backColor;
        }

        public virtual bool IsEmpty()
        {
            return false;
        }

        public virtual RegionSelectionStatus GetSelectionStatus()
        {
            return RegionSelectionStatus.None;
        }

        #endregion State and look

        #region Layout and painting

        /// <summary>
        /// First layout of a region placed on a worksheet or inside another region.
        /// </summary>
        public virtual void InitLayout()
        {
            PrePainter();
        }

        /// <summary>
        /// Measures the region again; the base lays out the embedded regions.
        /// </summary>
        public virtual void PrePainter()
        {
            if (Children == null)
                return;
            foreach (RegionBase child in Children)
                child.PrePainter();
        }

        public virtual void PrePainter(IGraphics g)
        {
            PrePainter();
        }

        /// <summary>
        /// Asks the worksheet to repaint the region on every page it was laid out on, or the whole
        /// worksheet when that is not known yet.
        /// </summary>
        public void Invalidate()
        {
            Rectangle bounds = new Rectangle(Location, Size);
            if (PaintRequested != null)
                PaintRequested(this, bounds);
            if (Parent == null || Container != null)
                return;
            Point[] offsets = CurrentPageOffsets.ToArray();
            if (offsets.Length == 0)
            {
                Parent.Invalidate();
                return;
            }
            foreach (Point offset in offsets)
                Parent.Invalidate(new Rectangle(
                    offset.X + bounds.X,
                    offset.Y + bounds.Y - CurrentCollapsedHeight,
                    bounds.Width,
                    bounds.Height));
        }

        /// <summary>
        /// e.ClipRectangle is the content area: the region bounds less the margins. The base draws
        /// a background that differs from the worksheet's, the border and the embedded regions.
        /// </summary>
        public virtual void OnPaint(PaintEventOptions e)
        {
            if (DrawBase)
            {
                if (!BackColor.IsEmpty && BackColor != TalviMexColors.Background)
                    e.Graphics.FillRectangle(brush[1],
                        e.ClipRectangle.X - RegionConstants.HorizontalMargin + 1,
                        e.ClipRectangle.Y - RegionConstants.VerticalMargin + 1,
                        e.ClipRectangle.Width + 2 * RegionConstants.HorizontalMargin - 2,
                        e.ClipRectangle.Height + 2 * RegionConstants.VerticalMargin - 2);
                if (Border)
                    e.Graphics.DrawRectangle(penBlack,
                        e.ClipRectangle.X - RegionConstants.HorizontalMargin + 1,
                        e.ClipRectangle.Y - RegionConstants.VerticalMargin + 1,
                        e.ClipRectangle.Width + 2 * RegionConstants.HorizontalMargin - 2,
                        e.ClipRectangle.Height + 2 * RegionConstants.VerticalMargin - 2);
            }
            if (Children == null)
                return;
            foreach (RegionBase child in Children)
            {
                child.CurrentMetaContext = CurrentMetaContext;
                child.OnPaint(new PaintEventOptions(e.Graphics, new RectangleF(
                    e.ClipRectangle.X + child.Location.X + RegionConstants.HorizontalMargin,
                    e.ClipRectangle.Y + child.Location.Y + RegionConstants.VerticalMargin,
                    child.Size.Width - 2 * RegionConstants.HorizontalMargin,
                    child.Size.Height - 2 * RegionConstants.VerticalMargin)));
            }
        }

        /// <summary>
        /// Draws the region with its top left corner at location.
        /// </summary>
        public void DrawToBitmap(IGraphics g, Point location)
        {
            OnPaint(new PaintEventOptions(g, new RectangleF(
                location.X + RegionConstants.HorizontalMargin,
                location.Y + RegionConstants.VerticalMargin,
                Size.Width - 2 * RegionConstants.HorizontalMargin,
                Size.Height - 2 * RegionConstants.VerticalMargin)));
        }

        /// <summary>
        /// Asks the worksheet to show the terms that can be typed here.
        /// </summary>
        public void ShowAvailableTermsList()
        {
            if (AvailableTermsListShow != null)
                AvailableTermsListShow(this);
        }

        #endregion Layout and painting

        #region Input

        /// <summary>
        /// Mouse coordinates are relative to the content area (see OnPaint).
        /// </summary>
        public virtual void OnMouseDown(MouseEventOptions e)
        {
            if (!Focused)
                Focused = true;
        }

        public virtual void OnMouseMove(MouseEventOptions e)
        {
        }

        public virtual void OnMouseUp(MouseEventOptions e)
        {
        }

        public virtual void OnCommandSend(string value)
        {
        }

        public virtual void OnKeyPress(KeyPressEventOptions e)
        {
            RegionBase child = GetFocusedChild();
            if (child != null)
                child.OnKeyPress(e);
        }

        /// <summary>
        /// A command meant for a focused embedded region goes to it; true when it was handled so.
        /// </summary>
        public bool OnBeforeCommandSend(string value)
        {
            RegionBase child = GetFocusedChild();
            if (child == null)
                return false;
            if (!child.OnBeforeCommandSend(value))
                child.OnCommandSend(value);
            Invalidate();
            return true;
        }

        /// <summary>
        /// A press on an embedded region focuses it and goes to it in its own coordinates; a press
        /// elsewhere takes the focus from the embedded regions. True when an embedded region took
        /// the press.
        /// </summary>
        public bool OnBeforeMouseDown(MouseEventOptions e)
        {
            RegionBase hit = GetChildAt(e);
            if (Children != null)
                foreach (RegionBase child in Children)
                    if (child != hit)
                        child.Focused = false;
            if (hit == null)
                return false;
            MouseEventOptions me = ToChild(hit, e);
            if (!hit.OnBeforeMouseDown(me))
                hit.OnMouseDown(me);
            Invalidate();
            return true;
        }

        /// <summary>
        /// The release goes to the focused embedded region, if there is one.
        /// </summary>
        public bool OnBeforeMouseUp(MouseEventOptions e)
        {
            RegionBase child = GetFocusedChild();
            if (child == null)
                return false;
            MouseEventOptions me = ToChild(child, e);
            if (!child.OnBeforeMouseUp(me))
                child.OnMouseUp(me);
            Invalidate();
            return true;
        }

        /// <summary>
        /// A selection dragged by its handles, in region coordinates: pressed at start and
        /// released at end.
        /// </summary>
        public void OnSelectionUpdate(MouseEventOptions start, MouseEventOptions end)
        {
            if (!OnBeforeMouseDown(start))
                OnMouseDown(start);
            OnMouseMove(end);
            if (!OnBeforeMouseUp(end))
                OnMouseUp(end);
        }

        private RegionBase GetChildAt(MouseEventOptions e)
        {
            if (Children == null)
                return null;
            foreach (RegionBase child in Children)
                if (e.X >= child.Location.X && e.X <= child.Location.X + child.Size.Width &&
                    e.Y >= child.Location.Y && e.Y <= child.Location.Y + child.Size.Height)
                    return child;
            return null;
        }

        private static MouseEventOptions ToChild(RegionBase child, MouseEventOptions e)
        {
            return new MouseEventOptions(e.Button, e.Clicks,
                e.X - child.Location.X - RegionConstants.HorizontalMargin,
                e.Y - child.Location.Y - RegionConstants.VerticalMargin,
                e.Delta);
        }

        #endregion Input

        #region Clipboard

        /// <summary>
        /// Copies the selected part of the content; false when there is nothing to copy, so the
        /// worksheet copies whole regions instead.
        /// </summary>
        public virtual bool Copy(IClipboardManager clipboard)
        {
            RegionBase child = GetFocusedChild();
            return child != null && child.Copy(clipboard);
        }

        /// <summary>
        /// Pastes into the content; false when the clipboard holds nothing the region takes.
        /// </summary>
        public virtual bool Paste(IClipboardManager clipboard)
        {
            RegionBase child = GetFocusedChild();
            return child != null && child.Paste(clipboard);
        }

        public bool BeforeCopy(IClipboardManager clipboard)
        {
            return Copy(clipboard);
        }

        /// <summary>
        /// A paste that changed the region is laid out, recorded and repainted.
        /// </summary>
        public bool BeforePaste(IClipboardManager clipboard)
        {
            if (!Paste(clipboard))
                return false;
            PrePainter();
            CreateHistoryStep("paste");
            Invalidate();
            return true;
        }

        #endregion Clipboard

        #region History and storage

        public virtual HistoryStepBase GetHistoryStep()
        {
            return new HistoryStepBase(this);
        }

        /// <summary>
        /// Tells the history that the region changed; referer says what for.
        /// </summary>
        public void CreateHistoryStep(string referer)
        {
            this.referer = referer;
            if (Changed != null)
                Changed(this);
        }

        /// <summary>
        /// The common attributes are written by the file type; a region writes its own properties
        /// and content.
        /// </summary>
        public virtual void ToXml(StorageWriter storage, FileParsingContext parsingContext)
        {
        }

        /// <summary>
        /// Called after the region read its own content: lays it out again.
        /// </summary>
        public virtual void FromXml(StorageReader storage, FileParsingContext parsingContext)
        {
            if (IsActivated)
                PrePainter();
        }

        #endregion History and storage
    }
}
