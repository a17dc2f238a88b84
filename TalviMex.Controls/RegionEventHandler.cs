/*
 * Handler signature receiving only the region that raised it.
 */
namespace TalviMex.Controls
{
    public delegate void RegionEventHandler(RegionBase sender);
}
