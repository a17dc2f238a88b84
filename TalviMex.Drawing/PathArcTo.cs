/*
 * A path step for an elliptical arc: the inherited X and Y give the top-left of its bounding box,
 * Width and Height its size, and the angles are in degrees, as GDI+ AddArc expects.
 */
namespace TalviMex.Drawing 
{
    /// <summary>
    /// Derives from PathLineTo, so any type test for PathLineTo also matches arcs.
    /// </summary>
    public class PathArcTo : PathLineTo
    {
        public float Width
        {
            get;
            set;
        }
        public float Height
        {
            get;
            set;
        }
        public float StartAngle
        {
            get;
            set;
        }
        public float SweepAngle
        {
            get;
            set;
        }
        public PathArcTo(float x, float y, float width, float height, float startAngle, float sweepAngle) : base(x, y)
        {
            Width = width;
            Height = height;
            StartAngle = startAngle;
            SweepAngle = sweepAngle;
        }
    }     
}
