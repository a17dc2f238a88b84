using System;
using System.Drawing;
using System.Drawing.Printing;
using TalviMex.Controls;
using TalviMex.Drawing;
using TalviMex.Manager;

namespace TalviMex.Viewer
{
	/// <summary>
	/// Prints worksheets page by page, as the paged view lays them out, with the page number in
	/// the bottom margin. Any failure, such as a missing printer, goes to HandleException.
	/// </summary>
	public class Printing
	{
		private readonly Font font;
		private readonly PrintWorksheet document;

		/// <summary>
		/// font is the font of the page numbers.
		/// </summary>
		public Printing(Font font, PrintWorksheet document)
		{
			this.font = font;
			this.document = document;
		}

		/// <summary>
		/// Prints the worksheet of the context on the document's printer, without asking
		/// anything.
		/// </summary>
		public void QuickExport(ExportContext context)
		{
			Worksheet worksheet = context.Worksheet;
			PageModelViewMode mode = worksheet.PageModel.Mode;
			int index = 0;
			PrintPageEventHandler printPage = (sender, e) => e.HasMorePages = this.PrintPage(worksheet, index++, e);
			worksheet.PageModel.Mode = PageModelViewMode.Pages;
			this.document.doc.PrintPage += printPage;
			try
			{
				this.document.doc.Print();
			}
			catch (Exception ex)
			{
				this.HandleException(ex);
			}
			finally
			{
				this.document.doc.PrintPage -= printPage;
				worksheet.PageModel.Mode = mode;
				worksheet.UpdateScrollBars();
			}
		}

		/// <summary>
		/// Shows the failure in an alert.
		/// </summary>
		protected virtual void HandleException(Exception ex)
		{
			SessionsManager.Current.Specifics.ShowAlert(ex.Message, GlobalProfile.Info.PrettyTitle);
		}

		/// <summary>
		/// Draws one page, in hundredths of an inch as the document units are; true while pages
		/// follow.
		/// </summary>
		private bool PrintPage(Worksheet worksheet, int index, PrintPageEventArgs e)
		{
			Rectangle bounds = Rectangle.Empty;
			int count = 0;
			PagesEnumerator<RegionBase> pages = new PagesEnumerator<RegionBase>(worksheet);
			while (pages.MoveNext())
			{
				if (pages.CurrentIndex == index)
					bounds = pages.Current.OuterBounds;
				count++;
			}

			// The pages are painted where the paged view puts them, moved so that this one lies
			// on the paper and clipped to it.
			IGraphics g = new TalviMex.Drawing.Graphics(e.Graphics);
			g.Save();
			g.Translate(-bounds.X, -bounds.Y);
			g.SaveAndClip(bounds);
			pages = new PagesEnumerator<RegionBase>(worksheet, g);
			while (pages.MoveNext())
			{
			}
			g.Restore();
			g.Restore();

			string number = string.Format("{0} / {1}", index + 1, count);
			SizeF size = e.Graphics.MeasureString(number, this.font);
			float top = bounds.Height - (worksheet.PageModel.Margins.Bottom + size.Height) / 2;
			e.Graphics.DrawString(number, this.font, Brushes.Black, (bounds.Width - size.Width) / 2, top);
			return index + 1 < count;
		}
	}
}
