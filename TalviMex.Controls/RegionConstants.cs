namespace TalviMex.Controls
{
    /// <summary>
    /// The empty border between a region's bounds and its content, on each side.
    /// </summary>
    public static class RegionConstants
    {
        public const int HorizontalMargin = 4;
        public const int VerticalMargin = 4;
    }
}
