/*
 * Holds the page layout and print settings of a document: view mode, print flags, paper id,
 * orientation, page size, margins, and running header and footer. The printable canvas size is
 * derived from page size and margins and cached; assigning Size or Margins drops the cache so the
 * next read recomputes it. The parameterless constructor seeds paper id and size from
 * GlobalProfile. The copy constructor creates new margins and running-title objects through their
 * own copy constructors rather than sharing the source's.
 */
using System;
using System.Drawing;

namespace TalviMex.Manager
{
    public class PageModel
    {
        public PageModelViewMode Mode { get; set; }
        public bool PrintAreas { get; set; }
        public bool PrintGrid { get; set; }
        public bool SimpleEqualsOnly { get; set; }
        public bool PrintBackgroundImages { get; set; }
        public bool PrintEmptyPages { get; set; }
        public bool PrintHeaderFooter { get; set; }

        /// <summary>
        /// Size.Empty marks this cache as stale for the CanvasSize getter.
        /// </summary>
        private Size size;
        private Size canvasSize;

        public int PaperId { get; set; }
        public PageOrientation Orientation { get; set; }
        public Size Size
        {
            get { return this.size; }
            set
            {
                this.size = value;
                this.canvasSize = Size.Empty;
            }
        }

        /// <summary>
        /// Computed lazily as page size minus margins. For a 827x1169 page with the default margins
        /// (39, 39, 49, 49) this gives 749x1071, assuming the constructor order is left, right,
        /// top, bottom. The cache is cleared by the Size and Margins setters. A zero-sized result
        /// also counts as empty and is recomputed on each read.
        /// </summary>
        public Size CanvasSize
        {
            get
            {
                if (this.canvasSize.IsEmpty)
                    this.canvasSize = new Size(Size.Width - Margins.Left - Margins.Right, Size.Height - Margins.Top - Margins.Bottom);
                return this.canvasSize;
            }
        }

        private PageMargins margins;
        public PageMargins Margins
        {
            get { return this.margins; }
            set
            {
                this.margins = value;
                this.canvasSize = Size.Empty;
            }
        }

        public RunningTitle Header { get; set; }
        public RunningTitle Footer { get; set; }

        public PageModel()
        {
            this.Mode = PageModelViewMode.Pages;

            this.PrintGrid = false;
            this.PrintAreas = true;
            this.SimpleEqualsOnly = false;
            this.PrintBackgroundImages = true;
            this.PrintEmptyPages = true;
            this.PrintHeaderFooter = true;

            // Paper id and size are read from the global profile once, here; both are value types,
            // so later profile changes do not reach this instance.
            this.PaperId = GlobalProfile.PaperId;
            this.Orientation = PageOrientation.Portrait;
            this.Size = GlobalProfile.PaperSize;
            this.Margins = new PageMargins(39, 39, 49, 49);
            this.Header = new RunningTitle("&[DATE] &[TIME] - &[FILENAME]", Color.DarkGray, TextAlignment.Center);
            this.Footer = new RunningTitle("&[PAGENUM] / &[COUNT]", Color.DarkGray, TextAlignment.Center);
        }

        /// <summary>
        /// Goes through the Size and Margins setters, so the new instance starts with an empty
        /// canvas cache and computes its own.
        /// </summary>
        public PageModel(PageModel pageModel)
        {
            this.Mode = pageModel.Mode;

            this.PrintGrid = pageModel.PrintGrid;
            this.PrintAreas = pageModel.PrintAreas;
            this.SimpleEqualsOnly = pageModel.SimpleEqualsOnly;
            this.PrintBackgroundImages = pageModel.PrintBackgroundImages;
            this.PrintEmptyPages = pageModel.PrintEmptyPages;
            this.PrintHeaderFooter = pageModel.PrintHeaderFooter;

            this.PaperId = pageModel.PaperId;
            this.Orientation = pageModel.Orientation;
            this.Size = new Size(pageModel.Size.Width, pageModel.Size.Height);
            this.Margins = new PageMargins(pageModel.Margins);
            this.Header = new RunningTitle(pageModel.Header);
            this.Footer = new RunningTitle(pageModel.Footer);
        }

        /// <summary>
        /// Compares every setting with each member's own Equals. canvasSize is left out because it
        /// is derived from Size and Margins.
        /// </summary>
        public override bool Equals(object obj)
        {
            PageModel pageModel = obj as PageModel;
            if (pageModel == null)
            {
                return false;
            }
            return
                this.Mode.Equals(pageModel.Mode) &&
                this.PrintGrid.Equals(pageModel.PrintGrid) &&
                this.PrintAreas.Equals(pageModel.PrintAreas) &&
                this.SimpleEqualsOnly.Equals(pageModel.SimpleEqualsOnly) &&
                this.PrintBackgroundImages.Equals(pageModel.PrintBackgroundImages) &&
                this.PrintEmptyPages.Equals(pageModel.PrintEmptyPages) &&
                this.PrintHeaderFooter.Equals(pageModel.PrintHeaderFooter) &&
                this.PaperId.Equals(pageModel.PaperId) &&
                this.Orientation.Equals(pageModel.Orientation) &&
                this.Size.Equals(pageModel.Size) &&
                this.Margins.Equals(pageModel.Margins) &&
                this.Header.Equals(pageModel.Header) &&
                this.Footer.Equals(pageModel.Footer);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
