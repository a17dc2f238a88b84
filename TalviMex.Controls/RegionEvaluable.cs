/*
 * Provides the base for worksheet regions that hold an evaluable math expression, kept as a Term
 * sequence in which operators follow their operands, together with its evaluation state, error
 * marking and an optional attached note. Evaluation starts with RequestEvaluation, which marks the
 * region and its evaluable children out of date and raises EvaluationRequest; SetEvaluationState
 * then clears old values, and InEvaluation drives a delayed green frame. The note is a
 * RegionTranslatable taken from the worksheet and placed above, left of or right of the
 * expression. The Size setter keeps the expression's own size in realSize while base.Size also
 * covers the note, and the cursor, hit-test, mouse and paint code all translate between the two.
 * ReadMath and WriteMath convert the terms to and from input, result and contract XML elements,
 * while the property methods persist the optimization mode and error state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Timers;
using TalviMex.Drawing;
using TalviMex.Manager;
using TalviMex.Math;
using TalviMex.Math.Symbolic;
using System.Xml;
using Expression = TalviMex.Manager.Expression;

namespace TalviMex.Controls
{
    public abstract class RegionEvaluable: RegionBase, IDocumentObject, IEvaluable
    {
        /// <summary>
        /// Shared by every instance as the key comparer of its DebugTerms dictionary.
        /// </summary>
        internal static TermsReferencesComparer TermsByRefComparer = new TermsReferencesComparer();

        /// <summary>
        /// Subclasses perform their own evaluation against the given store.
        /// </summary>
        public abstract void OnEvaluation(Math.Store store);

        /// <summary>
        /// Vertical centre of the note, shifted 3 pixels down, used to line the note up with the
        /// expression's MiddleLine when the note sits left or right.
        /// </summary>
        private float DescriptionMiddleLine => this.Description.MiddleLine + 3f;

        /// <summary>
        /// Starts at -1 in Init; no shown code changes it, so ActiveDebugTermIndex reports -1
        /// unless a subclass assigns the field.
        /// </summary>
        private int activeDebugTermIndex;

        // The index of the term that is being evaluated (-1 if no one is being evaluated).
        public int ActiveDebugTermIndex {
            get { return this.activeDebugTermIndex; }
        }
        // The results of the debug evaluation is stored separately in this dictionary.
        // When evaluation finishes, the values are returned into the Values property and corresponding
        // render regions are notified about it.
        public Dictionary<Term, PointF> DebugTerms { get; set; }

        /// <summary>
        /// Set in Init to the error-entry colour.
        /// </summary>
        private Color warningColor;

        private bool inDate;
        /// <summary>
        /// The region counts as up to date only when its own flag is set and every nested
        /// RegionEvaluable is up to date as well; the check recurses through children.
        /// </summary>
        public virtual bool InDate {
            get {
                foreach (RegionBase region in this.Regions)
                {
                    // One stale child is enough to make the whole region stale.
                    if (region is RegionEvaluable && !((RegionEvaluable)region).InDate)
                    {
                        return false;
                    }
                }
                return this.inDate;
            }
            set {
                // Marking the region stale drops its error text, which also resets ErrorId through
                // the ErrorText setter, and its error term, so old errors are not shown after the
                // next evaluation.
                if (!value) {
                    this.ErrorText = string.Empty;
                    this.ErrorTerm = -1;
                }

                this.inDate = value;

                // The new state is pushed down to every nested evaluable child, so clearing it
                // here also clears their errors.
                foreach (RegionBase region in this.Regions) {
                    if (region is RegionEvaluable) {
                        ((RegionEvaluable)region).InDate = value;
                    }
                }
            }
        }

        private Errors errorId;
        /// <summary>
        /// Plain storage; the ErrorText setter resets it to None whenever the text becomes empty.
        /// </summary>
        public virtual Errors ErrorId {
            get { return this.errorId; }
            set { this.errorId = value; }
        }

        private string errorText;
        public virtual string ErrorText {
            get { return this.errorText; }
            set {
                // Clearing the text also clears the error code, so callers that set both must set
                // ErrorId after a non-empty text.
                if (string.IsNullOrEmpty(value))
                {
                    this.ErrorId = Errors.None;
                }
                this.errorText = value;
            }
        }

        internal bool evaluable;
        /// <summary>
        /// Only real changes are handled; setting the current value again records no history step
        /// and causes no repaint.
        /// </summary>
        public virtual bool Evaluable {
            get { return this.evaluable; }
            set {
                if (this.evaluable == value) {
                    return;
                }

                // A region switched off loses its error text and stored results, so nothing stale
                // is shown while it is disabled.
                if (!value) {
                    this.ErrorText = string.Empty;
                    this.Values.Clear();
                }

                this.evaluable = value;

                // History and repaint happen only for a region that is activated; during
                // construction or loading only the field changes.
                if (this.IsActivated) {
                    this.CreateHistoryStep("evaluate");
                    Invalidate();
                }
            }
        }

        internal bool layoutInitiated;

        internal OptimizationType optimization;
        /// <summary>
        /// Get or set OptimizationType of Region, 
        /// determining calculation mode
        /// (symbolic, optimized, numeric)
        /// <seealso cref="TalviMex.Manager.OptimizationType"/>
        /// </summary>
        public OptimizationType Optimization
        {
            get
            {
                return this.optimization;
            }
            set
            {
                // A history step named "optimize" is recorded only when the mode actually changes,
                // which includes assignments made while reading a document.
                if (this.optimization != value)
                {
                    this.optimization = value;
                    this.CreateHistoryStep("optimize");
                }
            }
        }

        /// <summary>
        /// A 200 ms one-shot delay set up in Init before the evaluating frame appears, so an
        /// evaluation that finishes sooner never flashes the green frame.
        /// </summary>
        private Timer inEvaluationTimer;
        private bool inEvaluation;
        public virtual bool InEvaluation {
            // Reports true as soon as evaluation starts, even while the visible flag is still
            // waiting for the timer.
            get { return this.inEvaluation || this.inEvaluationTimer.Enabled; }
            set {
                // Starting only arms the timer; InEvaluationTimerTick later sets the flag and
                // repaints.
                if (value) {
                    this.inEvaluationTimer.Enabled = value;
                } else if (this.inEvaluationTimer.Enabled) {
                    this.inEvaluationTimer.Enabled = false;
                } else {
                    // Ending after the timer fired clears the flag and repaints so the green frame
                    // is removed.
                    this.inEvaluation = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Losing focus also takes focus from the note, so keystrokes are not sent to a note on an
        /// unfocused region.
        /// </summary>
        public override bool Focused {
            get {
                return base.Focused;
            }
            set {
                if (!value)
                {
                    if (this.Description != null)
                    {
                        this.Description.Focused = value;
                    }
                }
                base.Focused = value;
            }
        }
        /// <summary>
        /// Backing value of ShowDescription; the public setter adds note creation, layout and
        /// history, while this one is assigned directly.
        /// </summary>
        internal bool showDescription { get; set; }
        /// <summary>
        /// Get or set the visibility of description for Region
        /// </summary>
        public bool ShowDescription {
            get {
                return this.showDescription;
            }
            // The flag is set first so that UpdateDescription, which reads ShowDescription,
            // measures the note as visible.
            set {
                this.showDescription = value;
                if (value) {
                    this.CreateDescription();
                    // No note could be created, so the flag is reverted and no history step is
                    // recorded.
                    if (this.Description == null) {
                        this.showDescription = false;
                        return;
                    }

                    // for display description top only
                    // focus only the description
                    foreach (var item in this.Regions) {
                        item.Focused = false;
                    }

                    // Showing the note moves editing into it: child regions lose focus and, for an
                    // activated region, the current term index is cleared and the note takes over
                    // the region's focus.
                    this.Description.SetCurrentValue();
                    this.UpdateDescription(!string.IsNullOrEmpty(this.DescriptionText));
                    if (this.IsActivated) {
                        if (this.CurrentTermIndexes != null) {
                            this.CurrentTermIndexes[0] = -1;
                        }

                        this.Description.Focused = this.Focused;
                    }

                    // The region grows as for a note on top: width is the larger of the two and
                    // heights add up. For example, 120x40 with a 70x18 note gives 120x58. The next
                    // Size assignment lays out the chosen position again.
                    base.Size = new Size(
                        System.Math.Max(base.Size.Width, this.DescriptionSize.Width),
                        base.Size.Height + this.DescriptionSize.Height);
                }
                // Recorded both when showing and when hiding; hiding only clears the flag here.
                this.CreateHistoryStep("");
            }
        }

        /// <summary>
        /// Measured note size plus padding, set by UpdateDescription; empty when there is no note
        /// text and the note is hidden.
        /// </summary>
        private Size DescriptionSize { get; set; }

        /// <summary>
        /// Text of the integrated Description
        /// </summary>
        public string DescriptionText {
            get {
                // Empty when no note exists; otherwise the note's own text form.
                return this.Description == null ? string.Empty : this.Description.ToString();
            }
        }

        /// <summary>
        /// Public field written by MakeDescription; can be null when the worksheet offers no text
        /// region.
        /// </summary>
        public RegionTranslatable Description;

        /// <summary>
        /// Measures the note and stores its padded size. A note is created only when there is text
        /// for it, and the host is laid out again if it is activated.
        /// </summary>
        private void UpdateDescription(bool hasValue) {
            if (hasValue) {
                this.CreateDescription();
            }

            if (this.Description == null) {
                return;
            }

            // The note must be laid out before its Size is read.
            this.Description.PrePainter();
            if (hasValue || this.ShowDescription) {
                var size = this.Description.Size;
                // Padding of 6 by 2 pixels around the note, so a 80x16 note gives a
                // DescriptionSize of 86x18.
                this.DescriptionSize = new Size(size.Width + 6, size.Height + 2);
            } else {
                // A hidden note with no text takes up no space in the layout.
                this.DescriptionSize = System.Drawing.Size.Empty;
            }

            if (this.IsActivated) {
                this.PrePainter();
            }
        }

        /// <summary>
        /// While the note is shown, the cursor reported is the note's cursor, moved from note
        /// coordinates into region coordinates.
        /// </summary>
        public override Rectangle CurrentCursorLocation {
            get {
                if (this.ShowDescription) {
                    var res = this.Description.CurrentCursorLocation;
                    // A note on top lies above the expression, so its cursor moves up by the
                    // note's full height.
                    if (this.DescriptionLocation == ElementPosition.Top)
                    {
                        res.Offset(0, -this.DescriptionSize.Height);
                    }
                    else
                    {
                        // Side notes are centred on the expression: the offset is the difference
                        // between the two middle lines.
                        int offset = (int)(this.MiddleLine - this.DescriptionMiddleLine);
                        if (this.DescriptionLocation == ElementPosition.Right)
                        {
                            // The note on the right starts where the expression ends.
                            res.Offset(this.realSize.Width, offset);
                        }
                        else if (this.DescriptionLocation == ElementPosition.Left)
                        {
                            // A left note ends 6 pixels before the expression, matching the
                            // horizontal padding added in UpdateDescription.
                            res.Offset(-this.Description.Size.Width - 6, offset);
                        }
                        else
                        {
                            throw new NotImplementedException();
                        }
                    }
                    return res;
                }
                return base.CurrentCursorLocation;
            }
        }

        // cached size for description positioning
        Size realSize;

        /// <summary>
        /// The value assigned is the expression's own size; base.Size is widened or heightened for
        /// the note, and the raw value is kept in realSize.
        /// </summary>
        public override Size Size {
            get {
                return base.Size;
            }
            set {
                if (this.ShowDescription)
                {
                    // Side layout: widths add up and the height covers both items centred on the
                    // same line. MiddleLine here still reads the previous realSize, since realSize
                    // is set only after base.Size. With previous height 40 (middle 20), note
                    // middle 10, note size 60x20 and value 100x40, the result is 160 by 20 +
                    // max(20, 14) = 40.
                    if (this.DescriptionLocation == ElementPosition.Right
                        || this.DescriptionLocation == ElementPosition.Left)
                    {
                        base.Size = new System.Drawing.Size(
                            value.Width + this.DescriptionSize.Width,
                            (int)(System.Math.Max(this.MiddleLine, this.DescriptionMiddleLine)
                                + System.Math.Max(value.Height - this.MiddleLine, this.DescriptionSize.Height - this.DescriptionMiddleLine + 4f)));
                    }
                    else if (this.DescriptionLocation == ElementPosition.Top)
                    {
                        // Top layout: the note sits above the expression, so heights add up and
                        // the width is the larger one.
                        base.Size = new System.Drawing.Size(
                            System.Math.Max(value.Width, this.DescriptionSize.Width),
                            value.Height + this.DescriptionSize.Height);
                    }
                }
                else {
                    base.Size = value;
                }

                // Cached after base.Size so later layout code can tell the expression's own size
                // from the size that includes the note.
                this.realSize = value;
            }
        }
        public override float MiddleLine {
            get {
                // Centre of the expression alone, not of the note area; the integer division
                // truncates, so a height of 41 gives 20.
                return this.realSize.Height / 2;
            }
        }

        /// <summary>
        /// default MiddleLine without Description
        /// used for this Definition (like Axial variable) with DescriptionLocation Left or Right
        /// </summary>
        internal override float GetMiddleLine() {
            // When the note is on top the expression starts below it, so its centre moves down by
            // the note's height.
            float mid = this.MiddleLine;
            if (this.ShowDescription && this.DescriptionLocation == ElementPosition.Top)
            {
                mid += this.DescriptionSize.Height;
            }
            return mid;
        }
        /// <summary>
        /// gets or sets the "stored values" of the current rendering region. 
        /// Used only internally in the solver (substituing instance). 
        /// </summary>
        public virtual List<Definition> Values { get; internal set; }

        /// <summary>
        /// Created empty by both constructors; the copy constructor does not copy it.
        /// </summary>
        public virtual List<IPrimitive> DeletedValues { get; internal set; }

        /// <summary>
        /// Init sets both entries to -1; ShowDescription resets the first entry to -1 when the note
        /// takes focus.
        /// </summary>
        public virtual int[] CurrentTermIndexes { get; set; }
        public virtual int[] SelectedTermsIndexes { get; set; }

        /// <summary>
        /// Never empty after construction: both constructors and the fallbacks in InitLayout and
        /// ReadMath put in at least the single "#" term.
        /// </summary>
        protected Term[] terms;
        public virtual Term[] Terms {
            get {
                return this.terms;
            }
            set {
                this.terms = value;
            }
        }

        private int errorTerm;
        /// <summary>
        /// Holds -1 when the error is not tied to one term; OnPaint then frames the whole region in
        /// red. A repaint is requested only when the index changes.
        /// </summary>
        public virtual int ErrorTerm {
            get { return this.errorTerm; }
            set {
                if (this.errorTerm != value) {
                    Invalidate();
                }
                this.errorTerm = value;
            }
        }

        /// <summary>
        /// Raised by SetEvaluationState with the new state.
        /// </summary>
        public event RegionEvaluationStateEventHandler EvaluationStateChanged;
        /// <summary>
        /// Raised by RequestEvaluation with the immediate flag.
        /// </summary>
        public event EvaluateActionEventHandler EvaluationRequest;
        /// <summary>
        /// Raised by RequestEntryInfo with the chosen unit and dimension.
        /// </summary>
        public event EntryInfoRequestedEventHandler OnEntryInfoRequested;

        /// <summary>
        /// Raised by ShowError before it rethrows.
        /// </summary>
        private ErrorOccuredEventHandler ErrorOccured;

        /// <summary>
        /// Init runs first because the later setters use what it prepares; ShowDescription is set
        /// to false explicitly, so no note is created here.
        /// </summary>
        public RegionEvaluable(SessionProfile sessionProfile)
            : base(sessionProfile) {
            this.startPnt = PointF.Empty;

            this.infoBrush = SystemColorBrushes.Info;
            this.blackPen = new ColorPen(Color.Black);

            // Sets the fields that both constructors need before any property setter runs.
            this.Init();

            this.DescriptionLocation = ElementPosition.Top;
            this.ShowDescription = false;
            this.evaluable = true;
            this.ErrorId = Errors.None;
            // New regions take their calculation mode from the global profile; the field is
            // written directly, so no history step is recorded.
            this.optimization = GlobalProfile.DefinitionOptimization;

            // Default content is the single "#" term.
            this.terms = new Term[] { new Term("#", TermType.Number, 0) };
            this.Values = new List<Definition>();
            this.DeletedValues = new List<IPrimitive>();
        }

        /// <summary>
        /// The copy gets its own Term objects and note but starts with empty Values and
        /// DeletedValues, so results of the source are not shared.
        /// </summary>
        public RegionEvaluable(RegionEvaluable value)
            : base(value) {
            this.startPnt = PointF.Empty;
            this.infoBrush = SystemColorBrushes.Info;

            this.blackPen = new ColorPen(Color.Black);

            this.Init();

            this.DescriptionLocation = value.DescriptionLocation;
            // If the source shows its note, this setter may already create a note from the
            // worksheet; the clone below then replaces it.
            this.ShowDescription = value.ShowDescription;
            // The note is cloned whenever the source has one in use, shown or not, so hidden note
            // text survives the copy.
            if (value.ShowDescription || !string.IsNullOrEmpty(value.DescriptionText))
            {
                this.MakeDescription((RegionTranslatable)(value.Description.Clone()));
            }
            this.UpdateDescription(!string.IsNullOrEmpty(value.DescriptionText));

            this.evaluable = value.Evaluable;
            this.ErrorId = value.ErrorId;
            this.optimization = value.Optimization;

            this.terms = new Term[value.terms.Length];
            // Each Term is copied with its copy constructor; the loop direction does not matter.
            for (int i = this.terms.Length - 1; i >= 0; i--) {
                this.terms[i] = new Term(value.terms[i]);
            }
            this.Values = new List<Definition>();
            this.DeletedValues = new List<IPrimitive>();
        }

        /// <summary>
        /// Shared setup for both constructors: debug state, empty note size, term indexes, error
        /// state and the evaluation timer.
        /// </summary>
        private void Init() {

            this.activeDebugTermIndex = -1;
            this.DebugTerms = new Dictionary<Term, PointF>(TermsByRefComparer);

            this.DescriptionSize = Size.Empty;

            layoutInitiated = false;

            // Two entries, matching the two-element CurrentTermIndexes.
            this.SelectedTermsIndexes = new int[2];
            this.CurrentTermIndexes = new int[] { -1, -1 };

            this.errorTerm = -1;
            this.errorText = string.Empty;

            this.inDate = false;

            this.warningColor = TalviMexColors.ErrorEntry;

            this.inEvaluation = false;
            this.inEvaluationTimer = new Timer();
            this.inEvaluationTimer.Enabled = false;
            // Interval in milliseconds; Enabled starts false so nothing fires until InEvaluation
            // is set.
            this.inEvaluationTimer.Interval = 200;
            this.inEvaluationTimer.Elapsed += new ElapsedEventHandler(this.InEvaluationTimerTick);
        }

        /// <summary>
        /// Does nothing once a note exists. Otherwise it asks the worksheet for the region
        /// registered as "text" and uses it only if it is a RegionTranslatable, so Description can
        /// stay null.
        /// </summary>
        public void CreateDescription() {
            if (this.Description != null) {
                return;
            }

            if (Worksheet.TryGetRegionByTagName(this.SessionProfile, "text", out RegionBase region)
                && region is RegionTranslatable) {
                this.MakeDescription((RegionTranslatable)region);
            }
        }

        /// <summary>
        /// Styles the note as borderless 9 pt monospace black text and attaches it, so the note's
        /// repaints and resizes come back to this region.
        /// </summary>
        private void MakeDescription(RegionTranslatable region) {
            region.Container = this;
            region.Font = new FontInfo(TalviMex.Drawing.Graphics.Specifics.GenericMonospace, 9f, FontfaceStyle.Regular);
            // Note repaints become repaints of the whole host region.
            region.PaintRequested += new PaintEventHandler(Region_repainting);
            // Note resizes trigger UpdateDescription, so the padded size and host layout follow
            // edits in the note.
            region.Resized += new RegionEventHandler(this.Region_OnResize);
            region.DrawBase = false;
            region.FontHeight = 9f;
            region.TextColor = Color.Black;
            // The font name is also set through IRegionFormatable where supported, so both font
            // settings agree.
            var formatableRegion = region as IRegionFormatable;
            if (formatableRegion != null) {
                formatableRegion.FontName = TalviMex.Drawing.Graphics.Specifics.GenericMonospace.Name;
            }

            this.Description = region;
        }

        /// <summary>
        /// Base behaviour: the region holds its own terms; subclasses can return another container.
        /// </summary>
        public virtual RegionEvaluable GetcurrentTermsContainer() {
            return this;
        }

        /// <summary>
        /// Re-measures with the current text so an empty note collapses to no space unless it is
        /// shown.
        /// </summary>
        private void Region_OnResize(RegionBase sender) {
            this.UpdateDescription(!string.IsNullOrEmpty(this.DescriptionText));
        }

        private void Region_repainting(RegionBase sender, Rectangle e) {
            Invalidate();
        }

        /// <summary>
        /// Fires once: the timer disables itself and raises the visible evaluating flag only if it
        /// is not already set.
        /// </summary>
        private void InEvaluationTimerTick(object sender, ElapsedEventArgs e) {
            this.inEvaluationTimer.Enabled = false;
            if (!this.inEvaluation) {
                this.inEvaluation = true;
                Invalidate();
            }
        }

        protected override void ChildRepainting(RegionBase sender, Rectangle e) {
            base.ChildRepainting(sender, e);
        }

        /// <summary>
        /// A region can be evaluated only when it is enabled and has either content or stored
        /// results.
        /// </summary>
        public virtual bool CheckEvaluability() {
            return this.Evaluable && (!this.IsEmpty() || this.Values.Count > 0);
        }

        public override void OnCommandSend(string value) {
            // Commands go to the note while it has focus, otherwise to the expression.
            if (this.Description != null && this.Description.Focused) {
                this.Description.OnCommandSend(value);
            } else {
                base.OnCommandSend(value);
            }
        }

        public virtual void OnCommandSend(Term[] value) {
        }

        /// <summary>
        /// Marking the region stale first clears old errors in it and its children; with no
        /// subscriber the request goes nowhere.
        /// </summary>
        public virtual void RequestEvaluation(bool immediate = false) {
            if (this.InDate) {
                this.InDate = false;
            }
            if (this.EvaluationRequest != null) {
                this.EvaluationRequest(this, immediate);
            }
        }

        /// <summary>
        /// Subscribers hear the change first; on start the stored results and error text are
        /// dropped so the new run begins clean.
        /// </summary>
        public void SetEvaluationState(bool state) {
            if (this.EvaluationStateChanged != null) {
                this.EvaluationStateChanged(this, state);
            }
            if (state) {
                this.Values.Clear();
                this.ErrorText = string.Empty;
            }
        }

        public virtual void InitLayout(Math.Store store) {
        }

        /// <summary>
        /// Any exception in the base layout replaces the content with the "#" term and a syntax
        /// error, so the region still paints.
        /// </summary>
        public override void InitLayout() {
            try {
                base.InitLayout();
            } catch {
                this.Terms = new Term[] { new Term("#", TermType.Number, 0) };
                this.ErrorId = Errors.Syntax;
                this.PrePainter();
            }

            // The note is laid out only when visible.
            if (this.Description != null && this.ShowDescription) {
                this.Description.PrePainter();
            }
        }

        /// <summary>
        /// displays error with the highlighted term which caused it
        /// </summary>
        /// <param name="value">problem term</param>
        public virtual void ShowError(Exception e, Term value) {
            this.ShowError(e, (IPrimitive)value);
        }

        /// <summary>
        /// Reports through ErrorOccured with -1 as the index and always rethrows the exception, so
        /// callers never continue past this call.
        /// </summary>
        public virtual void ShowError(Exception e, IPrimitive value) {
            if (this.ErrorOccured != null)
            {
                this.ErrorOccured(e, -1, value, this);
            }

            throw e;
        }

        public override HistoryStepBase GetHistoryStep() {
            return new HistoryStepEvaluable(this);
        }

        /// <summary>
        /// A focused note gets the first chance to copy; if it copies nothing the expression is
        /// copied.
        /// </summary>
        public override bool Copy(IClipboardManager clipboard) {
            if (this.Description != null && this.Description.Focused && this.Description.Copy(clipboard))
                return true;
            return base.Copy(clipboard);
        }

        public override bool Paste(IClipboardManager clipboard) {
            // A successful paste into the note changes its size, so the host is laid out and
            // repainted.
            if (this.Description != null && this.Description.Focused && this.Description.Paste(clipboard)) {
                this.PrePainter();
                Invalidate();
                return true;
            }
            return base.Paste(clipboard);
        }

        /// <summary>
        /// Each assignment records a history step, even when the value is unchanged; writing
        /// DescriptionPosition directly records none.
        /// </summary>
        public ElementPosition DescriptionLocation {
            get {
                return this.DescriptionPosition;
            }
            set {
                this.DescriptionPosition = value;
                this.CreateHistoryStep("");
            }
        }

        public ElementPosition DescriptionPosition;

        /// <summary>
        /// With a note shown this is the expression area alone, as given by InnerBounds.
        /// </summary>
        public override Size BaseSize {
            get { return this.InnerBounds.Size; }
        }

        /// <summary>
        /// Returns where the expression itself lies inside the region, in the same coordinates as
        /// Location.
        /// </summary>
        public override Rectangle InnerBounds {
            get {
                if (this.ShowDescription)
                {
                    if (this.DescriptionLocation == ElementPosition.Right)
                    {
                        int middle;
                        // When the expression's middle line is higher than the note's, the
                        // expression is pushed down by the difference; otherwise it stays at the
                        // top.
                        if (this.MiddleLine > this.DescriptionMiddleLine)
                        {
                            middle = 0;
                        }
                        else
                        {
                            // Zero or negative here, so subtracting it moves Y down: MiddleLine 5
                            // and note middle 10 give middle -5 and Y + 5.
                            middle = (int)(this.MiddleLine - this.DescriptionMiddleLine);
                        }
                        return new Rectangle(this.Location.X, this.Location.Y - middle, this.realSize.Width, this.realSize.Height);
                    }
                    else if (this.DescriptionLocation == ElementPosition.Left)
                    {
                        int middle;
                        if (this.MiddleLine > this.DescriptionMiddleLine)
                        {
                            middle = 0;
                        }
                        else
                        {
                            middle = (int)(this.MiddleLine - this.DescriptionMiddleLine);
                        }
                        // The expression starts after the note's width plus the 6-pixel padding.
                        return new Rectangle(this.Location.X + this.Description.Size.Width + 6, this.Location.Y - middle, this.realSize.Width, this.realSize.Height);
                    }
                    else if (this.DescriptionLocation == ElementPosition.Top)
                    {
                        // The expression lies right below the padded note.
                        return new Rectangle(this.Location.X, this.Location.Y + this.DescriptionSize.Height, this.realSize.Width, this.realSize.Height);
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }
                }
                else
                {
                    return base.InnerBounds;
                }
            }
        }

        /// <summary>
        /// Hit-tests the expression first, then the note's rectangle, worked out relative to
        /// Location.
        /// </summary>
        internal override bool IsPointInRegion(Point pnt, int topCorr) {
            if (base.IsPointInRegion(pnt, topCorr))
                return true;
            if (this.ShowDescription) {
                Rectangle rect;
                int middle = 0;
                // When the expression's centre is lower, the note is moved down by the difference
                // so both centres line up.
                if (this.MiddleLine > this.DescriptionMiddleLine) {
                    middle = (int)(this.MiddleLine - this.DescriptionMiddleLine);
                }
                if (this.DescriptionLocation == ElementPosition.Right) {
                    rect = new Rectangle(
                        this.realSize.Width,
                        middle,
                        this.Description.Size.Width,
                        this.Description.Size.Height);
                } else if (this.DescriptionLocation == ElementPosition.Left) {
                    rect = new Rectangle(
                        0,
                        middle,
                        this.Description.Size.Width,
                        this.Description.Size.Height);
                } else if (this.DescriptionLocation == ElementPosition.Top) {
                    rect = new Rectangle(
                        0,
                        0,
                        this.Description.Size.Width,
                        this.Description.Size.Height);
                } else {
                    throw new NotImplementedException();
                }
                // Both point coordinates are made relative to Location; the vertical test also
                // applies the caller's topCorr shift.
                if (pnt.X - this.Location.X >= rect.X && pnt.X - this.Location.X <= rect.Right)
                    if (pnt.Y - this.Location.Y >= rect.Y - topCorr && pnt.Y - this.Location.Y <= rect.Bottom - topCorr)
                        return true;
            }
            return false;
        }


        /// <summary>
        /// Set when a press lands on the note's grip; the next mouse move changes the note's
        /// position and clears it.
        /// </summary>
        private bool isDescMove;
        private PointF startPnt;
        private ColorBrush infoBrush;
        private ColorPen blackPen;

        /// <summary>
        /// Presses outside the expression area belong to the note. A press within 3 pixels of the
        /// note's left edge, on the grip drawn by OnPaint, starts a move instead of editing.
        /// </summary>
        public override void OnMouseDown(MouseEventOptions e) {
            if (!this.FixedLayout && this.Focused && this.ShowDescription)
            {
                if (e.Y < 0 || e.X < 0 || e.X > this.realSize.Width - 2)
                {
                    MouseEventOptions _e = this.GenerateMEAForDescription(e);
                    // Half-open range: -3 counts as grip, 3 does not.
                    if (_e.X >= -3 && _e.X < 3)
                    {
                        // move description
                        this.Description.Focused = true;
                        foreach (var item in this.Regions) {
                            item.Focused = false;
                        }

                        this.isDescMove = true;
                        this.startPnt = e.Location;
                        return;
                    }
                }
            }

            // Other presses outside the expression go to the note in note coordinates and take
            // focus from the child regions; presses on the expression unfocus the note.
            if (this.ShowDescription
                && (e.Y < 0 || e.X < 0 || e.X > this.realSize.Width)) {
                this.Description.OnMouseDown(this.GenerateMEAForDescription(e));

                foreach (var item in this.Regions) {
                    item.Focused = false;
                }
            } else if (this.Description != null) {
                this.Description.Focused = false;
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// While a move is pending, any motion switches the note position once and ends the move:
        /// from top it goes left or right by the drag direction, and from either side back to top.
        /// </summary>
        public override void OnMouseMove(MouseEventOptions e) {
            if (this.isDescMove)
            {
                // change position for description
                if (this.DescriptionLocation == ElementPosition.Top)
                {
                    // The direction is taken from the horizontal movement since the press.
                    if (e.Location.X - this.startPnt.X < 0)
                    {
                        this.DescriptionLocation = ElementPosition.Left;
                    }
                    else
                    {
                        this.DescriptionLocation = ElementPosition.Right;
                    }
                    this.PrePainter();
                }
                else if (this.DescriptionLocation == ElementPosition.Right || this.DescriptionLocation == ElementPosition.Left)
                {
                    this.DescriptionLocation = ElementPosition.Top;
                    this.PrePainter();
                }

                this.isDescMove = false;
            } else {
                // Motion outside the expression is also passed to the note, and the expression
                // still receives it.
                if (this.ShowDescription && (e.Y < 0 || e.X < 0 || e.X > this.realSize.Width)) {
                    this.Description.OnMouseMove(this.GenerateMEAForDescription(e));
                }
                base.OnMouseMove(e);
            }
        }

        public override void OnMouseUp(MouseEventOptions e) {
            // Any release ends a pending move, even one that never got a motion event.
            this.isDescMove = false;

            if (this.ShowDescription
                && (e.Y < 0 || e.X < 0 || e.X > this.realSize.Width)) {
                this.Description.OnMouseUp(this.GenerateMEAForDescription(e));
            }

            base.OnMouseUp(e);
        }

        /// <summary>
        /// Converts region coordinates to note coordinates. A note on top lies at negative Y, so
        /// the padded height is added: with height 20, a press at Y -15 becomes 5. Side notes are
        /// shifted by the middle-line difference.
        /// </summary>
        private MouseEventOptions GenerateMEAForDescription(MouseEventOptions e) {
            MouseEventOptions options;
            if (this.DescriptionLocation == ElementPosition.Right) {
                options = new MouseEventOptions(
                    e.Button, e.Clicks,
                    e.X - this.realSize.Width,
                    e.Y - (this.MiddleLine - this.DescriptionMiddleLine),
                    e.Delta);
            } else if (this.DescriptionLocation == ElementPosition.Left) {
                // A left note lies at negative X, so its padded width is added.
                options = new MouseEventOptions(
                    e.Button, e.Clicks,
                    e.X + this.DescriptionSize.Width,
                    e.Y - (this.MiddleLine - this.DescriptionMiddleLine),
                    e.Delta);
            } else if (this.DescriptionLocation == ElementPosition.Top) {
                options = new MouseEventOptions(
                    e.Button, e.Clicks,
                    e.X,
                    e.Y + this.DescriptionSize.Height,
                    e.Delta);
            } else {
                throw new NotImplementedException();
            }
            return options;
        }

        /// <summary>
        /// Draws the note's background and border as a rounded box with a 4-pixel radius.
        /// </summary>
        private void DrawDescContainer(PaintEventOptions e, float x, float y, float width, float height) {
            e.Graphics.FillRoundedRectangle(this.infoBrush, x, y, width, height, 4);
            e.Graphics.DrawRoundedRectangle(this.blackPen, x, y, width, height, 4);
        }

        /// <summary>
        /// Returns false when nobody listens. Otherwise it finds the best unit name and dimension
        /// for the given unit terms and raises the event with the name as a "#"-style number term.
        /// </summary>
        public bool RequestEntryInfo(Term[] units) {
            if (this.OnEntryInfoRequested == null)
                return false;

            string unitName;
            int dim = GetBestDimension(SessionProfile, units, out unitName);

            OnEntryInfoRequested(this, new Term(unitName, TermType.Number, 0), dim);
            return true;
        }

        /// <summary>
        /// Searches the current units for one matching the given unit terms. Null or empty input
        /// gives -1 and "1". Non-linear units are added to the search first.
        /// </summary>
        protected static int GetBestDimension(SessionProfile sessionProfile, Term[] term, out string unitName) {
            int dim = -1;
            unitName = "1";
            if (term == null || term.Length == 0)
                return dim;
            Dictionary<bool, Dictionary<string, UnitInfo>> allUnits = new Dictionary<bool, Dictionary<string, UnitInfo>>();
            allUnits.Add(false, sessionProfile.CurrentUnits.NonLinearUnitsCurrent);
            allUnits.Add(true, sessionProfile.CurrentUnits.LinearUnitsCurrent);

            var context = new TalviMex.Math.EvaluationContext(sessionProfile);
            var store = new TalviMex.Math.Store(context);

            // After each group ends, the search stops if a unit name has been chosen.
            foreach (KeyValuePair<bool, Dictionary<string, UnitInfo>> group in allUnits) {
                foreach (KeyValuePair<string, UnitInfo> unit in group.Value) {
                    string unitDNfromUnitsList = unit.Key;
                    // Unit keys are converted to display names unless the unit language is "ENG",
                    // so comparisons use the names shown to the user.
                    if ("ENG" != sessionProfile.CurrentUnitsLanguage)
                        unitDNfromUnitsList = UnitsManager.GetCurrentUnitName(sessionProfile, unitDNfromUnitsList, false);

                    if (group.Key) {
                        // A linear unit matches when dividing it by the terms numerically leaves
                        // no units, meaning both have the same dimension; a failed calculation
                        // just skips the unit.
                        try {
                            var src = TalviMex.Math.Computation.NumericCalculation(
                                new Entry(
                                    "/",
                                    TermType.Operator,
                                    new Entry(unitDNfromUnitsList),
                                    Entry.Create(term)),
                                store).obj.Units;

                            if (src != (MItem)1.0)
                                continue;
                        } catch {
                            continue;
                        }
                    } else if (unitDNfromUnitsList != term[0].Text)
                        continue;

                    // A single named term keeps its own name rather than the matched unit's name.
                    if (term.Length == 1 && term[0].Text != "#")
                        unitName = term[0].Text;
                    // A non-base match is remembered but the search goes on; a base unit returns
                    // its dimension at once.
                    if (unit.Value.IsBaseUnit == false) {
                        dim = unit.Value.DimensionId;
                        if (unitName == "1")
                            unitName = unitDNfromUnitsList;
                    } else {
                        if (unitName == "1")
                            unitName = unitDNfromUnitsList;
                        return unit.Value.DimensionId;
                    }
                }

                if (unitName != "1")
                    break;
            }
            // A plain "1" always reports "1" as its name, whatever unit matched.
            if (term.Length == 1 && term[0].Text == "1")
                unitName = "1";
            return dim;
        }

        /// <summary>
        /// For each built-in dimension, divides the units by that dimension's preferred unit and
        /// keeps the division that simplifies the expression most. A fully unitless quotient wins
        /// at once, and -1 means no dimension fitted.
        /// </summary>
        protected static int GetBestDimension(
            MItem units,
            List<MItem> variables,
            bool acceptUnits,
            string unitsSystem,
            out MItem unitResult,
            out string unitName) {
            int dim = -1;
            unitName = string.Empty;
            unitResult = units;

            foreach (var item in UnitsManager.BuiltInDimensions) {
                var ui = item.Value.FindBestUnitBySystem(unitsSystem);
                // Units with an offset are not handled by plain division and are skipped.
                if (ui.Offset != null) {
                    continue;
                }

                var relation = ui.GetRelationByUnitSystem(unitsSystem, false);
                if (relation == null) {
                    continue;
                }

                var res = units / Converter.ToMItem(relation);
                // When acceptUnits is set, quotients that still contain one of the given variables
                // are rejected.
                if (acceptUnits && res.ContainsVariable(variables)) {
                    continue;
                }

                var resTerm = res.ToTermsList();
                var srcTerm = unitResult.ToTermsList();
                // The first choice must shorten the term list by at least three; later ones only
                // by one. For example, with 5 original terms, a 2-term quotient is taken because 2
                // + 2 < 5, and after that only quotients shorter than 2 terms replace it.
                int extraTerm = string.IsNullOrEmpty(unitName) ? 2 : 0;
                bool isUnitless = resTerm.Count == 1
                    && resTerm[0].Type == TermType.Number && resTerm[0].Text == "1";

                // unitResult becomes the new baseline, so each later candidate is compared with
                // the best quotient so far, not with the original units.
                if (resTerm.Count + extraTerm < srcTerm.Count || isUnitless) {
                    unitName = ui.Text;
                    unitResult = res;
                    dim = item.Key;
                    if (isUnitless) {
                        break;
                    }
                }
            }

            return dim;
        }

        /// <summary>
        /// The note's drawing rectangle relative to the expression origin, inside the padding. For
        /// a note on top sized 66x22 it is (3, -20, 57, 17); it is empty when the note is hidden.
        /// </summary>
        public RectangleF DescriptionBounds {
            get {
                if (!this.ShowDescription)
                {
                    return Rectangle.Empty;
                }

                var location = PointF.Empty;
                switch (this.DescriptionLocation)
                {
                    case ElementPosition.Right:
                        location.X += this.realSize.Width;
                        location.Y += this.MiddleLine - this.DescriptionMiddleLine;
                        break;
                    case ElementPosition.Left:
                        location.X += -this.DescriptionSize.Width;
                        location.Y += this.MiddleLine - this.DescriptionMiddleLine;
                        break;
                    case ElementPosition.Top:
                        location.X += 0;
                        location.Y += -this.DescriptionSize.Height;
                        break;
                }
                return new RectangleF(
                    location.X + 3,
                    location.Y + 2,
                    this.DescriptionSize.Width - 9,
                    this.DescriptionSize.Height - 5);
            }
        }

        /// <summary>
        /// Paints the note box and, for an editable focused region, its drag grip, then the
        /// expression, followed by the focus, evaluating or error frame.
        /// </summary>
        public override void OnPaint(PaintEventOptions e) {
            if (this.ShowDescription) {
                this.Description.CurrentMetaContext = this.CurrentMetaContext;
                RectangleF bounds = this.DescriptionBounds;
                // Moves the note rectangle from region coordinates into the paint area's
                // coordinates.
                bounds.Offset(e.ClipRectangle.Location);
                float height;
                switch (this.DescriptionLocation)
                {
                    case ElementPosition.Right:
                    case ElementPosition.Left:
                        height = this.realSize.Height - 8;
                        break;
                    case ElementPosition.Top:
                        height = e.ClipRectangle.Height - this.DescriptionSize.Height;
                        break;
                    default:
                        throw new Exception("Description position is not supported.");
                }
                // From here on the paint area is limited to the expression itself, so the base
                // paint and frames fit the expression and not the note.
                e = new PaintEventOptions(e.Graphics, new RectangleF(
                    e.ClipRectangle.Left,
                    e.ClipRectangle.Top,
                    this.realSize.Width - 8,
                    height));
                this.DrawDescContainer(e, bounds.X - 3, bounds.Y - 2, bounds.Width, bounds.Height);

                // The grip is a strip of dots every 5 pixels just left of the note; OnMouseDown
                // looks for presses on it.
                if (!this.FixedLayout && this.Focused) {
                    e.Graphics.FillRectangle(this.infoBrush, bounds.X - 5, bounds.Y, 3, this.DescriptionSize.Height - 8);
                    for (int i = 4; i < this.DescriptionSize.Height - 8; i += 5)
                        e.Graphics.FillEllipse(ColorBrushes.Black, bounds.X - 5, bounds.Y - 2 + i, 3, 3);
                }

                PaintEventOptions descOptions = new PaintEventOptions(e.Graphics, bounds);
                this.Description.OnPaint(descOptions);
            }

            // Regions that do not draw their base stop after the note.
            if (!this.DrawBase)
                return;

            base.OnPaint(e);

            // The grey focus frame is shown only on top-level regions that are not up to date.
            if (base.Focused && !this.IsChildRegion && !this.inDate) {
                e.Graphics.DrawRectangle(
                    ColorPens.Gray,
                    e.ClipRectangle.X - 2,
                    e.ClipRectangle.Y - 2,
                    e.ClipRectangle.Width + 3,
                    e.ClipRectangle.Height + 3);
            }

            // Evaluating takes priority over errors; red appears only for errors not tied to a
            // specific term.
            if (this.inEvaluation) {
                e.Graphics.DrawRectangle(
                    ColorPens.LightGreen,
                    e.ClipRectangle.X - 2,
                    e.ClipRectangle.Y - 2,
                    e.ClipRectangle.Width + 3,
                    e.ClipRectangle.Height + 3);
            } else if (!string.IsNullOrEmpty(this.ErrorText) && this.ErrorTerm == -1) {
                e.Graphics.DrawRectangle(
                    ColorPens.Red,
                    e.ClipRectangle.X - 2,
                    e.ClipRectangle.Y - 2,
                    e.ClipRectangle.Width + 3,
                    e.ClipRectangle.Height + 3);
            }
        }

        /// <summary>
        /// The optimization mode is written only for expressions without an "=" operator and when
        /// it is not symbolic. Error code and location are written only when set.
        /// </summary>
        public void WriteXmlProperties(PropertiesWriter props) {
            if (Expression.IndexOf(this.Terms, new Term[] { new Term("=", TermType.Operator, 2) }) == -1
                && this.Optimization != OptimizationType.Symbolic)
            {
                props.SetInt32("optimize", (int)this.Optimization);
            }
            if (this.ErrorId != Errors.None)
            {
                props.SetInt32("error", (int)this.ErrorId);
            }
            if (this.ErrorTerm != -1)
            {
                props.SetInt32("errorLocation", this.ErrorTerm);
            }
        }

        public void ReadXmlProperties(PropertiesReader props) {
            string value;
            // A missing value or "true" both map to 1 and "false" to 0; any other text must be an
            // integer or Convert.ToInt32 throws.
            if (!props.TryGetValue("optimize", out value) || value.ToLower() == "true")
                value = "1";
            else if (value.ToLower() == "false")
                value = "0";
            this.Optimization = (OptimizationType)Convert.ToInt32(value);

            string errorValue;
            if (props.TryGetValue("error", out errorValue)) {
                // The code is set before the text; if GetErrorText returns an empty text the
                // ErrorText setter resets the code to None.
                this.ErrorId = (Errors)Convert.ToInt32(errorValue);
                this.ErrorText = GeneralException.GetErrorText(this.SessionProfile, this.ErrorId);
                this.ErrorTerm = props.GetInt32("errorLocation", -1);
            }
        }

        /// <summary>
        /// Collects the parts of an expression stored as separate input, contract and result
        /// elements while it is being read.
        /// </summary>
        private class MathExpressionData {

            private OptimizationType calculateType;
            /// <summary>
            /// Tells ReadMath whether an operator or result element chose a mode; otherwise the
            /// region keeps its current mode.
            /// </summary>
            public bool IsCalculateTypeSet;
            public OptimizationType CalculateType {
                get { return this.calculateType; }
                set {
                    this.calculateType = value;
                    this.IsCalculateTypeSet = true;
                }
            }

            public List<Term> Input = new List<Term>();
            public List<Term> Contract = new List<Term>();
            public List<Term> Result = new List<Term>();
            public string DescriptionText = string.Empty;
        }

        /// <summary>
        /// Reads the expression; when it was stored as input, result and contract elements, these
        /// are joined back into one term sequence, the reverse of WriteMath.
        /// </summary>
        public void ReadMath(
            XmlReader reader,
            string tagName,
            bool skipEncoding,
            FileRequestType requestType,
            FileParsingContext parsingContext) {
            MathExpressionData mathData = new MathExpressionData();
            List<Term> terms = ReadMathExpressionFromXML(
                reader,
                tagName,
                skipEncoding,
                ref mathData,
                this,
                requestType, parsingContext);
            if (terms.Count == 0) {
                // Joined as input, result, "=", then the contract or a "#" placeholder, then "@".
                // With no result the input is used alone.
                terms = mathData.Input;
                if (mathData.Result.Count > 0) {
                    terms.AddRange(mathData.Result);
                    terms.Add(new Term("=", TermType.Operator, 2));
                    if (mathData.Contract.Count > 0) {
                        terms.AddRange(mathData.Contract);
                    } else {
                        terms.Add(new Term("#", TermType.Number, 0));
                    }
                    terms.Add(new Term("@", TermType.Operator, 2));
                }
            } else if (terms.Count > 2 && terms[terms.Count - 1].Text == "="
                && terms[terms.Count - 1].Type == TermType.Operator) {
                terms.Add(new Term("#", TermType.Number, 0));
                terms.Add(new Term("@", TermType.Operator, 2));
            }

            if (mathData.IsCalculateTypeSet) {
                // Set through the property, so a change records an "optimize" history step.
                this.Optimization = mathData.CalculateType;
            }

            // An empty expression falls back to the single "#" term.
            this.Terms = terms.Count > 0 ? terms.ToArray() : new Term[] { new Term("#", TermType.Number, 0) };
        }

        /// <summary>
        /// Turns stored text into term text: strings are quoted and encoded, units get a "'"
        /// prefix, and non-strings lose ";" and ",".
        /// </summary>
        private string GetNormilizedName(
            string value,
            bool str,
            bool unit,
            bool skipEncoding,
            FileRequestType requestType,
            FileParsingContext parsingContext) {
            string res = value;
            if (!str) {
                // Previously ',' and ';' were allowed as number decimal separators
                // but not any more.
                res = res.Replace(";", string.Empty).Replace(",", string.Empty);
            }
            // skipEncoding stores the text as read, without TermsConverter encoding.
            if (str) {
                res = "\"" + (skipEncoding ? res : TermsConverter.EncodeText(res)) + "\"";
            } else if (unit) {
                // Only for whole documents: unit names from documents older than the versions
                // checked are renamed before use.
                if (requestType == FileRequestType.Document) {
                    if (parsingContext.Version < new Version(0, 97, 5190)) {
                        if (res == "gm") {
                            res = "g";
                        } else if (res == "g") {
                            res = "g.e";
                        } else if (res == "R") {
                            res = "R.m";
                        } else if (res == "hectare") {
                            res = "ha";
                        }
                    }
                    if (parsingContext.Version < new Version(0, 99, 6612) && res == "m.u") {
                        res = "u";
                    }
                }
                //for case of variable like "unit" (unit2 for example)
                res = "'" + res;
            }
            // A trailing decimal symbol is dropped from any name that does not start with a digit;
            // a quoted string ends with a quote, so it is unaffected.
            if (res.Length > 0) {
                if (!MathMethods.IsNumber(res[0].ToString()) && res.EndsWith(GlobalProfile.DecimalSymbolStandard.ToString()))
                    res = res.TrimEnd(GlobalProfile.DecimalSymbolStandard);
            }
            return res;
        }

        /// <summary>
        /// Reads terms until the end of the given tag or of an input, contract or result element.
        /// Nested parts are read by recursive calls into mathData, so only terms directly inside
        /// the current element are returned.
        /// </summary>
        private List<Term> ReadMathExpressionFromXML(
            XmlReader reader,
            string tagName,
            bool skipEncoding,
            ref MathExpressionData mathData,
            RegionEvaluable region,
            FileRequestType requestType,
            FileParsingContext parsingContext) {
            List<Term> terms = new List<Term>();
            do {
                reader.MoveToContent();
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "e") {
                    string type = reader.GetAttribute("type");
                    int args;
                    // A missing or non-numeric args attribute leaves args at 0.
                    int.TryParse(reader.GetAttribute("args"), out args);
                    bool isString = reader.GetAttribute("style") == "string";
                    bool isUnit = reader.GetAttribute("style") == "unit";
                    string value = "";
                    // The element's text is read only when the element is not empty; the reader
                    // then rests on that text node.
                    if (!reader.IsEmptyElement && reader.Read())
                        value = reader.Value;
                    switch (type) {
                        case "operand":
                            string str = GetNormilizedName(value, isString, isUnit, skipEncoding, requestType, parsingContext);
                            terms.Add(new Term(str, TermType.Number, 0));
                            break;
                        case "operator":
                            //optimization matters:
                            string str2 = value;
                            // A plain "=" marks numeric mode and "—" marks symbolic mode while
                            // becoming "="; later settings in the same expression overwrite
                            // earlier ones.
                            if (value == "=") {
                                mathData.CalculateType = OptimizationType.Unoptimized;
                            } else if (value == "—") {
                                mathData.CalculateType = OptimizationType.Symbolic;
                                str2 = "=";
                            } else if (value == "←") {
                                str2 = ":";
                            } else if (value == "~") {//used for symbolic inverse toggle
                                str2 = "¬";
                            }
                            //for compatibility with talviMex E and below 1.0 of talviMex
                            else if (value == "%" && parsingContext.Version <= new Version(0, 97, 5582)) {
                                str2 = "∓";
                            }

                            terms.Add(new Term(str2, TermType.Operator, args));
                            break;
                        case "function":
                            Term term = new Term(
                                GetNormilizedName(value, isString, isUnit, skipEncoding, requestType, parsingContext),
                                TermType.Function,
                                args);
                            terms.Add(term);
                            break;
                        case "bracket":
                            terms.Add(new Term("(", TermType.Bracket, 1));
                            break;
                        // Unknown element types add no term.
                        default:
                            break;
                    }
                } else if (reader.NodeType == XmlNodeType.Element && reader.Name == "input") {
                    // The reader is moved past the start element before the recursive call reads
                    // the part's content.
                    reader.Read();
                    mathData.Input = ReadMathExpressionFromXML(
                        reader, tagName, skipEncoding, ref mathData, region, requestType, parsingContext);
                } else if (reader.NodeType == XmlNodeType.Element && reader.Name == "contract") {
                    reader.Read();
                    mathData.Contract = ReadMathExpressionFromXML(
                        reader, tagName, skipEncoding, ref mathData, region, requestType, parsingContext);
                } else if (reader.NodeType == XmlNodeType.Element && reader.Name == "result") {
                    // The action attribute decides the mode; a missing or unknown value gives
                    // None.
                    switch (reader.GetAttribute("action")) {
                        case "numeric":
                            mathData.CalculateType = OptimizationType.Unoptimized;
                            break;
                        case "symbolic":
                            mathData.CalculateType = OptimizationType.Symbolic;
                            break;
                        default:
                            mathData.CalculateType = OptimizationType.None;
                            break;
                    }
                    reader.Read();
                    mathData.Result = ReadMathExpressionFromXML(
                        reader, tagName, skipEncoding, ref mathData, region, requestType, parsingContext);
                } else if (reader.NodeType == XmlNodeType.EndElement &&
                    (reader.Name.ToLower() == tagName || reader.Name.ToLower() == "input"
                    || reader.Name.ToLower() == "contract" || reader.Name.ToLower() == "result")) {
                    // Leaving here keeps the reader on the end element; the calling loop's Read
                    // then moves past it.
                    break;
                }
            } while (reader.Read());
            return terms;
        }

        /// <summary>
        /// Splits the terms at a trailing "@" into expression and contract, then at a trailing "="
        /// into input and result, and writes each part as its own element.
        /// </summary>
        public void WriteMath(XmlWriter writer) {
            Term[] contract = new Term[0];
            Term[] terms = this.Terms;
            Term[] result = new Term[0];
            // Splits off the contract at a trailing "@" and then the result at a trailing "=", the
            // reverse of the joining in ReadMath.
            if (terms.Length != 0 && terms[terms.Length - 1] == new Term("@", TermType.Operator, 2)) {
                Term[][] resTerms = Expression.Split(terms, terms.Length - 1);
                terms = resTerms[0];
                contract = resTerms[1];
            }
            if (terms.Length != 0 && terms[terms.Length - 1] == new Term("=", TermType.Operator, 2)) {
                Term[][] resTerms = Expression.Split(terms, terms.Length - 1);
                terms = resTerms[0];
                result = resTerms[1];
            }
            writer.WriteStartElement("input");
            this.WriteMathExpressionToXML(writer, terms);
            writer.WriteEndElement(); //</input>
            // A contract that is only the "#" placeholder is left out; ReadMath puts it back.
            if (contract.Length != 0 && !(contract.Length == 1 && contract[0] == new Term("#", TermType.Number, 0))) {
                writer.WriteStartElement("contract");
                this.WriteMathExpressionToXML(writer, contract);
                writer.WriteEndElement(); //</contract>
            }
            if (result.Length != 0) {
                writer.WriteStartElement("result");
                // The result records whether it was computed symbolically or numerically, which
                // ReadMathExpressionFromXML reads back into the mode.
                writer.WriteAttributeString("action", this.Optimization == OptimizationType.Symbolic ? "symbolic" : "numeric");
                this.WriteMathExpressionToXML(writer, result);
                writer.WriteEndElement(); //</result>
            }
        }

        /// <summary>
        /// Writes one "e" element per term; operators and functions also store their argument
        /// count, which ReadMathExpressionFromXML reads back.
        /// </summary>
        private void WriteMathExpressionToXML(XmlWriter writer, Term[] terms) {
            for (int i = 0; i < terms.Length; i++) {
                writer.WriteStartElement("e");
                bool isString = false;
                bool isUnit = false;
                switch (terms[i].Type) {
                    case TermType.Number:
                        writer.WriteAttributeString("type", "operand");
                        // Only text with a quote at both ends counts as a string, so a lone quote
                        // character is written as it stands.
                        isString = !string.IsNullOrEmpty(terms[i].Text) && terms[i].Text.Length >= 2
                            && terms[i].Text.StartsWith("\"") && terms[i].Text.EndsWith("\"");
                        isUnit = !string.IsNullOrEmpty(terms[i].Text) && terms[i].Text.Length >= 1
                            && terms[i].Text.StartsWith("'");
                        break;
                    case TermType.Operator:
                        writer.WriteAttributeString("type", "operator");
                        writer.WriteAttributeString("args", terms[i].ArgsCount.ToString());
                        break;
                    case TermType.Function:
                        writer.WriteAttributeString("type", "function");
                        writer.WriteAttributeString("args", terms[i].ArgsCount.ToString());
                        isString = !string.IsNullOrEmpty(terms[i].Text) && terms[i].Text.Length >= 2
                            && terms[i].Text.StartsWith("\"") && terms[i].Text.EndsWith("\"");
                        isUnit = !string.IsNullOrEmpty(terms[i].Text) && terms[i].Text.Length >= 1
                            && terms[i].Text.StartsWith("'");
                        break;
                    case TermType.Bracket:
                        writer.WriteAttributeString("type", "bracket");
                        break;
                    default:
                        break;
                }
                string value = terms[i].Text;
                if (isString) {
                    writer.WriteAttributeString("style", "string");
                    // Strings lose their quotes and are decoded, so the file holds plain text;
                    // GetNormilizedName re-quotes and re-encodes them on reading.
                    writer.WriteString(TermsConverter.DecodeText(value.Substring(1, value.Length - 2)));
                } else if (isUnit) {
                    writer.WriteAttributeString("style", "unit");
                    // Units lose their "'" prefix; for example "'kg" is written as "kg" with style
                    // unit, and reading adds the prefix back.
                    writer.WriteString(value.Substring(1));
                } else {
                    writer.WriteString(value);
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// On success the caller's array is replaced with the repaired term list from
        /// Entry.TryFixStructure; on failure the array is left as it was and false is returned.
        /// </summary>
        public static bool CheckForMissingParenthesis(ref Term[] terms) {
            Entry entry;
            if (Entry.TryFixStructure(terms, out entry)) {
                terms = entry.ToTermsList().ToArray();
                return true;
            }
            return false;
        }
    }
}
