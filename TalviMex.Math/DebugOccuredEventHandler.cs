/*
 * Handler signature receiving a Store context and the Entry involved.
 */
using TalviMex.Manager;

namespace TalviMex.Math
{
    public delegate void DebugOccuredEventHandler(Store context, Entry entry);
}
