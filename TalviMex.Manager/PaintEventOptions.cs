/*
 * Pairs a graphics target with the clip rectangle that painting should cover.
 */
using System.Drawing;
using TalviMex.Drawing;

namespace TalviMex.Manager {
public partial class PaintEventOptions {
	public RectangleF ClipRectangle { get; set; }

	public PaintEventOptions(IGraphics Graphics, RectangleF ClipRectangle) {
		this.Graphics = Graphics;
		this.ClipRectangle = ClipRectangle;
	}
}
}
