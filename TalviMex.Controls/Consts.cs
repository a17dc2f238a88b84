namespace TalviMex.Controls
{
    /// <summary>
    /// Limits shared by the worksheet.
    /// </summary>
    public static class Consts
    {
        /// <summary>
        /// The greatest height of a region that is drawn in full, for example in a clipboard
        /// picture.
        /// </summary>
        public const int MaxRegionHeight = 4096;
    }
}
