using TalviMex.Drawing;

namespace TalviMex.Manager
{
    /// <summary>
    /// Background image of a page, with how it is sized and whether it covers the whole sheet.
    /// </summary>
    public class PageOptions : ThreadSafeImageContainer
    {
        public BackgroundImageSize ImageSize { get; set; }
        public bool FullPage { get; set; }

        public PageOptions()
        {
        }

        public PageOptions(BackgroundImageSize imageSize, bool fullPage, IBitmap bmp)
        {
            this.ImageSize = imageSize;
            this.FullPage = fullPage;
            SetImage(bmp);
        }
    }
}
