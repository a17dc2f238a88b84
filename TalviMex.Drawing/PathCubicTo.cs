/*
 * Cubic Bézier path step: Point1 and Point2 are control points and Point3 is the end point, which
 * DrawPath writes as an SVG C command.
 */
using System.Drawing;

namespace TalviMex.Drawing
{
    public class PathCubicTo : PathStep
    {
        public PointF Point1 { get; set; }

        public PointF Point2 { get; set; }

        public PointF Point3 { get; set; }

        public PathCubicTo(PointF point1, PointF point2, PointF point3)
        {
            Point1 = point1;
            Point2 = point2;
            Point3 = point3;
        }
    }
}
