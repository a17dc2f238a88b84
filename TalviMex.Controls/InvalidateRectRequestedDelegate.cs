/*
 * Callback signature carrying the Rectangle to invalidate.
 */
using System.Drawing;

namespace TalviMex.Controls
{
    public delegate void InvalidateRectRequestedDelegate(Rectangle rect);
}
