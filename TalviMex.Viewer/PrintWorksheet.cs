using System.Drawing.Printing;

namespace TalviMex.Viewer
{
	/// <summary>
	/// The print job of a worksheet: the document sent to the printer and the printer it goes to
	/// (the default one unless a name is set).
	/// </summary>
	public class PrintWorksheet
	{
		public readonly PrintDocument doc = new PrintDocument();

		public PrinterSettings PrinterSettings
		{
			get { return this.doc.PrinterSettings; }
		}
	}
}
