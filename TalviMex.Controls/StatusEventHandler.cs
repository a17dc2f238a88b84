/*
 * Handler signature receiving a region and a status message string.
 */
namespace TalviMex.Controls
{
    public delegate void StatusEventHandler(RegionBase region, string message);
}
