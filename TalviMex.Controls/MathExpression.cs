namespace TalviMex.Controls
{
    /// <summary>
    /// The character cell of a math expression: the room added around a region's content by
    /// its margins.
    /// </summary>
    public static class MathExpression
    {
        public const int CharWidth = 2 * RegionConstants.HorizontalMargin - 1;
        public const int CharHeight = 2 * RegionConstants.VerticalMargin - 1;
    }
}
