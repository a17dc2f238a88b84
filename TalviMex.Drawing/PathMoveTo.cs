/*
 * Starts a new subpath at (X, Y), which DrawPath writes as an SVG M command.
 */
namespace TalviMex.Drawing
{
    public class PathMoveTo : PathStep
    {
        public float X { get; set; }

        public float Y { get; set; }

        public PathMoveTo(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
