namespace TalviMex.Controls {
    internal partial class LineEntry {
        // Child regions of the text region, placed when the line holds any.
        private readonly ChildrenRegionsList children;
    }
}
