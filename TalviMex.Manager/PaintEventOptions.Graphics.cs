/*
 * Adds to PaintEventOptions the IGraphics surface that a paint handler draws on.
 */
using TalviMex.Drawing;

namespace TalviMex.Manager {
public partial class PaintEventOptions {
	public IGraphics Graphics { get; set; }
}
}
