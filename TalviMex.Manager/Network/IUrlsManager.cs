/*
 * Contract with one operation, ClearCachedUrls, that takes no arguments and returns nothing.
 */
namespace TalviMex.Manager.Network
{
    public interface IUrlsManager
    {
        void ClearCachedUrls();
    }
}
