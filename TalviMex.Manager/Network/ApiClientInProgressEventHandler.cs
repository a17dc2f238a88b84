/*
 * Delegate for progress callbacks that receive a single integer ratio.
 */
namespace TalviMex.Manager.Network
{
    public delegate void ApiClientInProgressEventHandler(int ratio);
}
