/*
 * Factory signature building a RegionBase from a session profile and a string argument.
 */
using TalviMex.Manager;

namespace TalviMex.Controls
{
    public delegate RegionBase DragAndDropAction(SessionProfile sessionProfile, string args);
}
