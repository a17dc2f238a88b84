/*
 * Callback signature receiving a single touch point as PointF.
 */
using System.Drawing;

namespace TalviMex.Controls
{
    public delegate void SimpleTouchDelegate(PointF pnt);
}
