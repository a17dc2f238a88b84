/*
 * Callback signature receiving a Size and returning nothing.
 */
using System.Drawing;

namespace TalviMex.Controls
{
    public delegate void ResizeDelegate(Size size);
}
