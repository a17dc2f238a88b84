/*
 * Draws a round floating button in one of two styles and gives its rectangle relative to a corner
 * point. All sizes are given in dp and turned into whole screen pixels through ConvertDp, with the
 * button 48 dp across. Menu draws a red disc with three bars, and Toolboxes draws a translucent
 * dark disc with a dash grid.
 */
using System.Drawing;
using TalviMex.Drawing;
using TalviMex.Manager;
namespace TalviMex.Controls
{
	public partial class FloatingButtonInfo
	{
		private readonly int buttonWidth;
		private readonly FloatingButtonType type;
		public FloatingButtonInfo (FloatingButtonType type)
		{
			this.buttonWidth = ConvertDp(48f);
			this.type = type;
			// Integer division makes the stroke one pixel per whole scale step, so at 96 px it is
			// 2.
			this.pen = new ColorPen(Color.White, this.buttonWidth / 48);
			this.rightBg = new ColorBrush(Color.FromArgb(80, 0, 0, 0));
		}
		public void Draw (IGraphics g, float width, float height)
		{
			if (this.type == FloatingButtonType.Menu) {
				g.FillEllipse(ColorBrushes.Red, 0f, 0f, width, height);
				for (int i = 0; i < 3; i++) {
					int num = this.buttonWidth / 3;
					// Bars sit at 40, 50 and 60 percent down. At 48 px that gives y = 19, 24 and
					// 28, and x runs from 16 to 32.
					int num2 = (i + 4) * this.buttonWidth / 10;
					g.DrawLine(this.pen, num, num2, this.buttonWidth - num, num2);
				}
			} else if (this.type == FloatingButtonType.Toolboxes) {
				g.FillEllipse(this.rightBg, 0f, 0f, width, height);
				int num3 = ConvertDp(3f);
				for (int j = 0; j < 5; j++) {
					// Each of the 5 rows holds 4 dashes, each 3 dp long and spaced 5 dp apart. At
					// 48 px the dashes start at x = 16, 21, 26 and 31.
					int num4 = this.buttonWidth / 2 - ConvertDp(5f) - num3;
					int num5 = (j + 3) * this.buttonWidth / 10;
					for (int k = 0; k < 4; k++) {
						g.DrawLine(this.pen, num4, num5, num4 + num3, num5);
						num4 += ConvertDp(5f);
					}
				}
			}
			// Both styles get the white 1 dp outline.
			g.DrawEllipse(new ColorPen(Color.White, ConvertDp(1f)), 0f, 0f, width, height);
		}
		public RectangleF GetBottomRightBounds ()
		{
			// At 48 px this gives Menu x = 12 + 24 - 48 = -12, Toolboxes x = -36, and y = -36 for
			// both, so the button lies up and to the left of the origin.
			return new RectangleF(this.ConvertDp(12f) + ((this.type == FloatingButtonType.Menu) ? (this.buttonWidth / 2) : 0) - this.buttonWidth, this.ConvertDp(12f) - this.buttonWidth, this.buttonWidth, this.buttonWidth);
		}
		private int ConvertDp (float dp)
		{
			return (int)GlobalProfile.ToScreenDpi(dp);
		}
	}
}
