/*
 * Renders SVG text into a 40 by 40 white bitmap through SvgRenderer and samples pixels to check
 * what was filled. The arc test writes SVG with SvgGraphics and renders it back, and the parser
 * tests inspect the steps SvgPathParser hands to a GraphicsFormatter.
 */
using System.Drawing;
using TalviMex.Drawing;
using TalviMex.Drawing.Svg;
using Xunit;

namespace TalviMex.Tests
{
	public class DrawingTests
	{
		private static Bitmap Render(string svg)
		{
			var bitmap = new Bitmap(40, 40);
			using (var g = System.Drawing.Graphics.FromImage(bitmap))
			{
				// The white clear is the background that every negative pixel check depends on.
				g.Clear(Color.White);
				new SvgRenderer(new TalviMex.Drawing.Graphics(g), svg).Render();
			}
			return bitmap;
		}

		private static bool IsBlack(Bitmap bitmap, int x, int y)
		{
			var c = bitmap.GetPixel(x, y);
			// A threshold of 64 lets dark greys count as black, such as the 16,16,16 fill in the
			// arc test.
			return c.R < 64 && c.G < 64 && c.B < 64;
		}

		[Fact]
		public void SvgPathIsFilledWhereThePathIsAndNowhereElse()
		{
			// A 20x20 square drawn with relative, horizontal and vertical commands.
			var bitmap = Render("<svg xmlns='http://www.w3.org/2000/svg' width='40' height='40'>" +
				"<path d='M10,10 h20 v20 l-20,0 z' fill='black' stroke='none'/></svg>");
			// The square spans 10 to 30 on both axes; (12,27) lies in the part closed by the v and
			// l commands.
			Assert.True(IsBlack(bitmap, 20, 20));
			Assert.True(IsBlack(bitmap, 12, 27));
			Assert.False(IsBlack(bitmap, 5, 5));
			Assert.False(IsBlack(bitmap, 35, 20));
			Assert.False(IsBlack(bitmap, 20, 35));
		}

		[Fact]
		public void SvgShapesAreDrawnInDocumentOrder()
		{
			// The white path comes after the black rectangle, so it covers the rectangle's middle.
			var bitmap = Render("<svg xmlns='http://www.w3.org/2000/svg' width='40' height='40'>" +
				"<rect x='10' y='10' width='20' height='20' fill='black' stroke='none'/>" +
				"<path d='M15,15 h10 v10 h-10 z' fill='white' stroke='none'/></svg>");
			// (12,12) sits in the band from 10 to 15 that the white path, starting at 15, leaves
			// black.
			Assert.True(IsBlack(bitmap, 12, 12));
			Assert.False(IsBlack(bitmap, 20, 20));
		}

		[Fact]
		public void SvgGraphicsWritesAnArcFromItsStartToItsEnd()
		{
			// A quarter of the circle in 0,0,40,40 from 0 to 90 degrees, closed at the centre. The
			// grey is dark enough to count as black; black itself is left to the SVG default fill.
			var stream = new System.IO.MemoryStream();
			using (var svg = new SvgGraphics(stream, new Size(40, 40), false))
				svg.FillPath(new ColorBrush(Color.FromArgb(16, 16, 16)), new PathStep[] { new PathMoveTo(20, 20), new PathArcTo(0, 0, 40, 40, 0, 90) });
			var bitmap = Render(System.Text.Encoding.UTF8.GetString(stream.ToArray()));
			// The 0 to 90 degree sweep is expected to cover the lower-right quarter around the
			// centre (20,20), so (28,28) is filled and (12,28) and (28,12) are not.
			Assert.True(IsBlack(bitmap, 28, 28));
			Assert.False(IsBlack(bitmap, 12, 28));
			Assert.False(IsBlack(bitmap, 28, 12));
		}

		[Fact]
		public void PathParserFeedsAbsoluteStepsToTheFormatter()
		{
			var formatter = new GraphicsFormatter();
			// After "m1 2" the extra pair "3 4" is an implicit line, then H and V add lines, so c
			// lands at index 4, s at 5 and Q at 6; the arc is expected to end as a cubic.
			SvgPathParser.Parse("m1 2 3 4 H10 V20 c1,1 2,2 3,3 s1 1 2 2 Q0 0 1 1 t2 2 A5 5 0 0 1 30 30 z", formatter);
			Assert.True(formatter.IsClosed);
			var steps = formatter.Steps;
			Assert.IsType<PathMoveTo>(steps[0]);
			Assert.IsType<PathLineTo>(steps[1]);
			Assert.IsType<PathCubicTo>(steps[4]);
			Assert.IsType<PathQuadCurveTo>(steps[6]);
			Assert.IsType<PathCubicTo>(steps[steps.Count - 1]);
		}

		[Fact]
		public void PathParserRejectsBadData()
		{
			// Data without a leading move, a move missing its second number, and an arc flag of 2
			// must each throw.
			Assert.Throws<System.FormatException>(() => SvgPathParser.Parse("10 10", new GraphicsFormatter()));
			Assert.Throws<System.FormatException>(() => SvgPathParser.Parse("M10", new GraphicsFormatter()));
			Assert.Throws<System.FormatException>(() => SvgPathParser.Parse("M0 0 A5 5 0 2 1 3 3", new GraphicsFormatter()));
		}
	}
}
