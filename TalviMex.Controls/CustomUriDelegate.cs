/*
 * Callback signature receiving a System.Uri and returning nothing.
 */
using System;

namespace TalviMex.Controls
{
    public delegate void CustomUriDelegate(Uri uri);
}
