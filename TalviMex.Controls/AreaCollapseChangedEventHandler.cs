/*
 * Signature of ISeparatorObject.CollapsedChanged, whose handlers may reassign the password passed
 * by reference.
 */
namespace TalviMex.Controls
{
    public delegate void AreaCollapseChangedEventHandler(RegionBase sender, ref string password);
}
