using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TalviMex.Controls;
using TalviMex.Manager;

namespace TalviMex.Viewer
{
	/// <summary>
	/// The viewer window: one worksheet, opened from a file or from the starting assembly, shown
	/// evaluated in a control that fills the window.
	/// </summary>
	public class Viewer : Form
	{
		private readonly InteractiveWorksheet worksheet;
		private readonly WorksheetControl control;

		/// <summary>
		/// An empty fileName opens the worksheet embedded in the starting assembly (see
		/// ViewerStarter). The other arguments set the worksheet's automatic evaluation and grid and
		/// the window's taskbar button, title and icon.
		/// </summary>
		public Viewer(string fileName, bool autoEvaluation, bool showInTaskbar, bool drawGrid, string text, Icon icon)
		{
			this.worksheet = new InteractiveWorksheet(ViewerStarter.Profile, PresentationMode.Worksheet, 1f, false, false);
			this.worksheet.Params.AutoEvaluation = autoEvaluation;
			this.worksheet.DrawGrid = drawGrid;
			this.ShowInTaskbar = showInTaskbar;
			this.Text = text;
			this.Icon = icon;

			this.control = new WorksheetControl(this.worksheet) { Dock = DockStyle.Fill };
			this.Controls.Add(this.control);
			this.ClientSize = new Size(900, 700);
			this.ActiveControl = this.control;

			string name = fileName;
			using (Stream stream = string.IsNullOrEmpty(fileName) ? ViewerStarter.OpenEmbeddedWorksheet(out name) : File.OpenRead(fileName))
				this.Open(stream, name);
		}

		/// <summary>
		/// The worksheet shown.
		/// </summary>
		public InteractiveWorksheet Worksheet
		{
			get { return this.worksheet; }
		}

		/// <summary>
		/// Reads the worksheet and starts its evaluation; a file that cannot be read is reported
		/// in an alert.
		/// </summary>
		private void Open(Stream stream, string fileName)
		{
			FileContext context = this.worksheet.GetFileContext(fileName);
			context.SuppressUI = true;
			context.ErrorOccured += (ctx, message) => SessionsManager.Current.Specifics.ShowAlert(message, GlobalProfile.Info.PrettyTitle);
			if (DataFiles.OpenFileType(stream, this.worksheet, context))
				this.worksheet.StartEvaluation(0, int.MaxValue, true, false);
		}
	}
}
