/*
 * Reads the gradient's two end points and second colour from the brush's stored fields.
 */
using System.Drawing;

namespace TalviMex.Drawing
{
    public class LinearGradientColorBrush : ColorBrush
    {
        public PointF StartPoint => this.d;
        public PointF EndPoint => this.e;
        public Color Color2 => this.f;
    }
}
