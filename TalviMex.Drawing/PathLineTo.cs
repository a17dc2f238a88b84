/*
 * A straight segment to (X, Y), which DrawPath writes as an SVG L command.
 */
namespace TalviMex.Drawing
{
    public class PathLineTo : PathStep
    {
        public float X { get; set; }

        public float Y { get; set; }

        public PathLineTo(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
