using TalviMex.Controls;

namespace TalviMex.Viewer
{
	/// <summary>
	/// What an export works on: the worksheet to print or write out.
	/// </summary>
	public class ExportContext
	{
		public ExportContext(Worksheet worksheet)
		{
			this.Worksheet = worksheet;
		}

		public Worksheet Worksheet { get; private set; }
	}
}
