/*
 * Handler signature receiving the region and a Rectangle.
 */
using System.Drawing;

namespace TalviMex.Controls
{
    public delegate void PaintEventHandler(RegionBase sender, Rectangle e);
}
