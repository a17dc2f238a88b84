using System.Drawing;
using TalviMex.Manager;

namespace TalviMex.Controls
{
    /// <summary>
    /// Represents a generic step event.
    /// </summary>
    public class HistoryStepBase
    {
        /// <summary>
        /// The location of the region.
        /// </summary>
        public Point Location;

        /// <summary>
        /// The text color.
        /// </summary>
        public Color TextColor;

        /// <summary>
        /// The back color.
        /// </summary>
        public Color BackColor;

        /// <summary>
        /// The height of the font.
        /// </summary>
        public float FontHeight;

        /// <summary>
        /// Whether there's a border or not.
        /// </summary>
        public bool Border;

        /// <summary>
        /// Whether the region is focused or not.
        /// </summary>
        public bool Focused;

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryStepBase" /> class.
        /// </summary>
        /// <param name="region">The region.</param>
        public HistoryStepBase(RegionBase region)
        {
            // Captures the appearance shared by every region; subclasses add their own content on
            // top.
            Location = region.Location;
            TextColor = region.TextColor;
            BackColor = region.BackColor;
            FontHeight = region.FontHeight;
            Border = region.Border;
            Focused = region.Focused;
        }

        /// <summary>
        /// Undoes the edit associated with the current step.
        /// </summary>
        /// <param name="region">The region to restore.</param>
        public virtual void Apply(RegionBase region)
        {
            region.Location = Location;
            region.TextColor = TextColor;
            region.BackColor = BackColor;
            region.FontHeight = FontHeight;
            region.Border = Border;
            region.Focused = Focused;

            // Everything is restored before the region repaints, so the repaint sees the complete
            // old state.
            region.PrePainter();
            region.Invalidate();
        }

        /// <summary>
        /// Compares the properties of the two objects and returns true if they have the same properties.
        /// </summary>
        /// <param name="obj">The other object.</param>
        public override bool Equals (object obj)
        {
            HistoryStepBase step = obj as HistoryStepBase;
            if (step == null) return false;

            // Focused is left out, so two steps that differ only in focus compare equal.
            return step.Location == Location &&
                step.TextColor == TextColor &&
                step.BackColor == BackColor &&
                step.FontHeight == FontHeight &&
                step.Border == Border;
                
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash is by reference while Equals compares values, so equal steps can hash
            // differently.
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Represents a modified step event.
    /// </summary>
    public class HistoryStepEvaluable : HistoryStepBase
    {
        /// <summary>
        /// The terms.
        /// </summary>
        public Term[] Terms;

        /// <summary>
        /// Whether it is evaluable or not.
        /// </summary>
        public bool Evaluable;

        /// <summary>
        /// The optimization type.
        /// </summary>
        public OptimizationType Optimization;

        /// <summary>
        /// The indexes of the selected terms.
        /// </summary>
        public int[] SelectedTermsIndexes;

        /// <summary>
        /// The indexes of the current terms.
        /// </summary>
        public int[] CurrentTermIndexes;

        /// <summary>
        /// Whether the description is shown or not.
        /// </summary>
        public bool ShowDescription;

        /// <summary>
        /// The location of the description.
        /// </summary>
        public ElementPosition DescriptionLocation;

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryStepEvaluable" /> class.
        /// </summary>
        /// <param name="region">The region.</param>
        public HistoryStepEvaluable(RegionEvaluable region)
            : base (region)
        {
            Term[] src = region.Terms;
            Terms = new Term[src.Length];
            // Each term is copied so later edits to the region do not change this snapshot.
            for (int i = src.Length - 1; i >= 0; i--)
                Terms[i] = new Term(src[i]);

            Evaluable = region.Evaluable;
            Optimization = region.Optimization;

            ShowDescription = region.ShowDescription;
            DescriptionLocation = region.DescriptionLocation;

            // Only the first two selection and cursor indexes are copied; the region's arrays must
            // hold at least two entries.
            SelectedTermsIndexes = new int[2];
            for (int i = SelectedTermsIndexes.Length - 1; i >= 0; i--)
                SelectedTermsIndexes[i] = region.SelectedTermsIndexes[i];
            CurrentTermIndexes = new int[2];
            for (int i = CurrentTermIndexes.Length - 1; i >= 0; i--)
                CurrentTermIndexes[i] = region.CurrentTermIndexes[i];
        }

        /// <summary>
        /// Implements the undo of current step.
        /// </summary>
        /// <param name="region">The region.</param>
        public override void Apply(RegionBase region)
        {
            // This cast yields null for a region that is not RegionEvaluable, and the following
            // lines would then throw.
            RegionEvaluable evalsheet = region as RegionEvaluable;

            // Terms are copied again so the same step can be applied more than once without the
            // region sharing its arrays.
            Term[] terms = new Term[Terms.Length];
            for (int i = terms.Length - 1; i >= 0; i--)
                terms[i] = new Term(Terms[i]);
            evalsheet.Terms = terms;
            // These assignments go to the fields rather than the properties, bypassing any
            // property-side effects; evaluation is requested once afterwards.
            evalsheet.evaluable = Evaluable;
            evalsheet.optimization = Optimization;

            evalsheet.showDescription = ShowDescription;
            evalsheet.DescriptionLocation = DescriptionLocation;

            evalsheet.SelectedTermsIndexes = new int[2];
            for (int i = SelectedTermsIndexes.Length - 1; i >= 0; i--)
                evalsheet.SelectedTermsIndexes[i] = SelectedTermsIndexes[i];
            evalsheet.CurrentTermIndexes = new int[2];
            for (int i = CurrentTermIndexes.Length - 1; i >= 0; i--)
                evalsheet.CurrentTermIndexes[i] = CurrentTermIndexes[i];

            // The region is evaluated again with the restored terms before the shared appearance
            // is applied and repainted.
            evalsheet.RequestEvaluation(false);

            base.Apply(region);
        }

        /// <summary>
        /// Compares the properties of the two objects and returns <c>true</c> if they have the same properties.
        /// </summary>
        /// <param name="obj">The other object.</param>
        public override bool Equals(object obj)
        {
            HistoryStepEvaluable c = obj as HistoryStepEvaluable;
            if (c == null) return false;

            // Terms on both steps must be either both null or both set before their lengths are
            // compared.
            if (c.Terms == null != (Terms == null) ||
                c.Evaluable != Evaluable ||
                c.Optimization != Optimization ||
                c.ShowDescription != ShowDescription ||
                c.DescriptionLocation != DescriptionLocation)
                return false;

            if (Terms != null)
            {
                if (c.Terms.Length != Terms.Length)
                    return false;

                for (int i = Terms.Length - 1; i >= 0; i--) 
                    if (Terms[i] != c.Terms[i]) return false;
            }

            // The selection and cursor indexes are not compared, so steps that differ only in
            // those compare equal.
            return base.Equals(obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
