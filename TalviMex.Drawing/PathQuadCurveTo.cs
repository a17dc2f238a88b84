/*
 * Quadratic curve path step: Point1 is the control point and Point2 is the end point, which
 * DrawPath writes as an SVG Q command.
 */
using System.Drawing;

namespace TalviMex.Drawing
{
    public class PathQuadCurveTo : PathStep
    {
        public PointF Point1 { get; set; }

        public PointF Point2 { get; set; }

        public PathQuadCurveTo(PointF point1, PointF point2)
        {
            Point1 = point1;
            Point2 = point2;
        }
    }
}
