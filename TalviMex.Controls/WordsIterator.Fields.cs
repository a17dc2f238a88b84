namespace TalviMex.Controls
{
    public partial class WordsIterator
    {
        // Region whose child regions and fields the words refer to.
        private readonly TextRegion textRegion;
        // Graphics the words are measured with.
        private readonly TalviMex.Drawing.IGraphics g;
    }
}
