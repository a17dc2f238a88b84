/*
 * Callback receiving a scale factor, a focus point, a size and a double-tap flag.
 */
using System.Drawing;

namespace TalviMex.Controls
{
    public delegate void ZoomDelegate(float scaleFactor, float focusX, float focusY, SizeF size, bool doubleTap);
}
