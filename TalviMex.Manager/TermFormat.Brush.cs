using TalviMex.Drawing;

namespace TalviMex.Manager {
public partial class TermFormat {
	/// <summary>
	/// Brush of the text colour, built with the font.
	/// </summary>
	public ColorBrush Brush {
		get;
		private set;
	}
}
}
