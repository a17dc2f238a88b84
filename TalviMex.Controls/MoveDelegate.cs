/*
 * Callback taking a point and x and y distances, returning a TouchSelectionType.
 */
using System.Drawing;

namespace TalviMex.Controls
{
    public delegate TouchSelectionType MoveDelegate(PointF pnt, float distanceX, float distanceY);
}
