/*
 * Receives the steps of a path in order, from MoveTo through line, curve and arc segments to
 * ClosePath.
 */
using System.Drawing;
namespace TalviMex.Drawing.Svg
{
	public interface ISourceFormatter
	{
		void MoveTo (PointF pt);
		void LineTo (PointF pt);
		void QuadCurveTo (PointF pt1, PointF pt2);
		void CurveTo (PointF pt1, PointF pt2, PointF pt3);
		void ArcTo (PointF size, float angle, bool isLarge, bool sweep, PointF ep, PointF sp);
		void ClosePath();
	}
}
