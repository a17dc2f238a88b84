/*
 * Holds the root server URL and three caller-supplied callbacks. One performs an HTTP GET into a
 * stream and returns the status code, and two return strings. ClearCachedUrls drops the cached
 * services value.
 */
using System.IO;
using System.Net;
using TalviMex.Manager.Logging;

namespace TalviMex.Manager.Network
{
    public partial class UrlsManager : IUrlsManager
    {
        private Services services;
        
        private readonly string rootServerUrl;
        private readonly GetPropertyFunc langAbbrFunc;
        private readonly GetPropertyFunc workingServerUrlFunc;
        private readonly HttpGetRequestFunc performGetRequest;
        private static readonly ILogger log = new Logger(typeof(UrlsManager).FullName);

        public delegate string GetPropertyFunc();
        public delegate HttpStatusCode HttpGetRequestFunc(string url, Stream responseStream);
        
        public UrlsManager(string rootServerUrl, HttpGetRequestFunc performGetRequest, GetPropertyFunc langAbbrFunc, GetPropertyFunc workingServerUrlFunc)
        {
            this.rootServerUrl = rootServerUrl;
            this.langAbbrFunc = langAbbrFunc;
            this.workingServerUrlFunc = workingServerUrlFunc;
            this.performGetRequest = performGetRequest;
        }

        public void ClearCachedUrls()
        {
            // Only the cached services value is discarded; the constructor-supplied fields stay as
            // they are.
            services = null;
        }
    }
}
