/*
 * Keeps background image settings: one General entry plus optional per-page entries keyed by page
 * number. Lookups for page -1, or for a page without its own entry, fall back to General, and
 * writes with a negative page number change General in place. DrawBackground resolves the entry,
 * sizes the image for its mode, centers it on the chosen rectangle and draws it under a clip.
 */
using System.Collections.Generic;
using TalviMex.Drawing;
using System.Drawing;

namespace TalviMex.Manager
{
    public class PagesOptions
    {
        public SortedDictionary<int, PageOptions> Pages { get; set; }
        public PageOptions General { get; set; }

        public PagesOptions()
        {
            Pages = new SortedDictionary<int, PageOptions>();
            General = new PageOptions();
        }

        /// <summary>
        /// Any negative number, not only -1, ends up at General.
        /// </summary>
        private PageOptions GetBackground(int pageNum)
        {
            if (pageNum == -1)
            {
                return General;
            }
            if (pageNum > -1 && Pages.ContainsKey(pageNum))
            {
                return Pages[pageNum];
            }
            return General;
        }

        public bool HasBackground(int pageNum)
        {
            return GetBackground(pageNum).Exists;
        }

        public void SetBackground(IBitmap bmp, int pageNum, BackgroundImageSize size, bool fullPage)
        {
            if (pageNum > -1)
            {
                // The indexer replaces any entry this page already has, so setting a page's
                // background twice replaces it.
                Pages[pageNum] = new PageOptions(size, fullPage, bmp);
            }
            else
            {
                General.SetImage(bmp);
                General.ImageSize = size;
                General.FullPage = fullPage;
            }
        }

        public void DrawBackground(int pageNum, IGraphics g, RectangleF printingRect, RectangleF fullRect, bool export)
        {
            PageOptions pageOptions = GetBackground(pageNum);
            if (!pageOptions.Exists)
            {
                return;
            }
            // FullPage places the image against the whole page rectangle; otherwise it is placed
            // within the printing rectangle.
            RectangleF templateRect = pageOptions.FullPage ? fullRect : printingRect;
            Size size = pageOptions.Size;
            float w, h, x, y;
            if (pageOptions.ImageSize ==  BackgroundImageSize.Stretch)
            {
                w = templateRect.Width;
                h = templateRect.Height;
            }
            else if (pageOptions.ImageSize == BackgroundImageSize.Fit)
            {
                // Fit places the whole image inside the rectangle keeping its aspect ratio.
                // For a 200x100 image in a 100x100 rectangle the image is wider, so w = 100 and h
                // = 50.
                if ((size.Width / size.Height) > (templateRect.Width / templateRect.Height))
                {
                    w = templateRect.Width;
                    h = (size.Height * templateRect.Width / size.Width);
                }
                else
                {
                    w = (size.Width * templateRect.Height / size.Height);
                    h = templateRect.Height;
                }
            }
            else  if (pageOptions.ImageSize == BackgroundImageSize.Fill)
            {
                // Fill covers the whole rectangle and lets the overflow be clipped: a 100x200
                // image in a 100x100 rectangle takes the first branch, giving w = 100 and h = 200.
                if ((size.Width / size.Height) < (templateRect.Width / templateRect.Height))
                {
                    w = templateRect.Width;
                    h = (size.Height * templateRect.Width / size.Width);
                }
                else
                {
                    w = (size.Width * templateRect.Height / size.Height);
                    h = templateRect.Height;
                }
            }
            else
            {
                // Any other mode keeps the image's own pixel size.
                w = size.Width;
                h = size.Height;
            }
            // Centering: a result larger than the rectangle gets a negative offset, so the 100x200
            // Fill example starts 50 above the rectangle's top.
            x = templateRect.Left;
            y = templateRect.Top;
            x += (templateRect.Width - w) / 2.0f;
            y += (templateRect.Height - h) / 2.0f;
            // The clip cuts off whatever a Fill or oversized image draws past the rectangle;
            // Restore after the draw undoes the clip.
            g.SaveAndClip(templateRect);
            pageOptions.DrawImage(g, new RectangleF(x, y, w, h), export);
            g.Restore();
        }
    }
}
