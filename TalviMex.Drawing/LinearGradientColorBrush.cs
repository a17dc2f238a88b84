/*
 * A brush for a two-color linear gradient: the base Color is the color at StartPoint and Color2
 * the color at EndPoint, and Graphics turns these into a GDI+ linear gradient brush.
 */
namespace TalviMex.Drawing
{
    using System.Drawing;

    public class LinearGradientColorBrush : ColorBrush
    {

        public PointF StartPoint
        {
            get;
            set;
        }

        public PointF EndPoint
        {
            get;
            set;
        }

        public Color Color2
        {
            get;
            set;
        }

        public LinearGradientColorBrush(PointF startPnt, PointF endPnt, Color startColor, Color endColor)
            : base(startColor)
        {
            StartPoint = startPnt;
            EndPoint = endPnt;
            Color2 = endColor;
        }

    }
}
