namespace TalviMex.Manager.Network
{
    public partial class UrlsManager
    {
        /// <summary>
        /// The service addresses that UrlsManager caches.
        /// </summary>
        private class Services
        {
        }
    }
}
