/*
 * Callback receiving mouse buttons, x and y coordinates and a count.
 */
using TalviMex.Manager;

namespace TalviMex.Controls
{
    public delegate void OnMouseDelegate(MouseInputButtons buttons, float x, float y, int count);
}
