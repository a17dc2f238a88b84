using TalviMex.Drawing;

namespace TalviMex.Controls
{
	public partial class FloatingButtonInfo
	{
		// Draws the marks on the button.
		private readonly ColorPen pen;
		// Fills the toolbox button.
		private readonly ColorBrush rightBg;
	}
}
