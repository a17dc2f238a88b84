/*
 * Downloads an HTTP GET response body into a caller-supplied stream and reports the outcome as an
 * HttpStatusCode instead of throwing for server errors. The static constructor runs once before
 * first use and sets process-wide ServicePointManager protocols, which affects every web request
 * in the process. The short Get overload supplies JSON accept, no authorization, no progress, a
 * 10-second timeout and the default user agent, then delegates to the full overload.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using TalviMex.Manager.Logging;

namespace TalviMex.Manager.Network
{
    public static class ApiClient
    {
        private static readonly ILogger log = new Logging.Logger("TalviMex.Manager.ApiClient");

        /// <summary>
        /// Each step tries an assignment and treats NotSupportedException as that protocol being
        /// unavailable: first the Tls13 value alone, then Tls12 added to it or set alone, and plain
        /// Tls only when both failed.
        /// </summary>
        static ApiClient()
        {
            const SecurityProtocolType Tls12 = SecurityProtocolType.Tls12;
            const SecurityProtocolType Tls13 = (SecurityProtocolType)12288;

            bool tls13_supported;
            try
            {
                ServicePointManager.SecurityProtocol = Tls13;
                tls13_supported = true;
            }
            catch (NotSupportedException)
            {
                log.Error("TLS 1.3 is not supported");
                tls13_supported = false;
            }

            bool tls12_supported = false;
            try
            {
                if (tls13_supported)
                {
                    // OR keeps Tls13 enabled, whereas a plain assignment would replace it.
                    ServicePointManager.SecurityProtocol |= Tls12;
                }
                else
                {
                    ServicePointManager.SecurityProtocol = Tls12;
                }
                tls12_supported = true;
            }
            catch (NotSupportedException)
            {
                log.Error("TLS 1.2 is not supported");
                tls12_supported = false;
            }

            if (!tls13_supported && !tls12_supported)
            {
                log.Error("Fallback to TLS 1.0");
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
            }
        }

        internal static string ProgramVersionString { get { return GlobalProfile.Info.Version.ToString(); } }

        public static HttpStatusCode Get(string url, Stream responseStream)
        {
            return Get(url,
                       responseStream: responseStream,
                       authorizationValue: null,
                       accept: "application/json",
                       progress: null,
                       maxTimeout: 10000,
                       userAgent: null);
        }

        /// <summary>
        /// Returns OK after the whole body is copied, BadGateway when the URL cannot become a
        /// request, the server's status for an HTTP error response, and InternalServerError for
        /// other web failures such as timeouts; exceptions of other types propagate.
        /// </summary>
        public static HttpStatusCode Get(string url,
                                         Stream responseStream,
                                         string authorizationValue,
                                         string accept,
                                         ApiClientInProgressEventHandler progress,
                                         int maxTimeout,
                                         string userAgent)
        {
            HttpWebRequest web_request;
            try
            {
                web_request = (HttpWebRequest)HttpWebRequest.Create(url);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return HttpStatusCode.BadGateway;
            }

            IWebProxy proxy = ProxySettings.Obtain();
            if (proxy != null)
            {
                web_request.Proxy = proxy;
            }
            web_request.PreAuthenticate = true;
            web_request.Headers.Add("Authorization", authorizationValue);

            // A null userAgent falls back to a string carrying the program version.
            web_request.UserAgent = userAgent ?? $"TalviMexStudio_Desktop, Version={ProgramVersionString}";

            web_request.Accept = accept;
            web_request.Method = "GET";
            web_request.Timeout = maxTimeout;
            web_request.ContentType = "application/x-www-form-urlencoded";

            try
            {
                using (WebResponse web_response = web_request.GetResponse())
                using (Stream strm = web_response.GetResponseStream())
                {
                    // A missing Content-Length header converts from null to 0, which turns
                    // progress reporting off.
                    int total_length = Convert.ToInt32(((HttpWebResponse)web_response).Headers["Content-Length"]);

                    bool progress_available = progress != null && total_length > 0;

                    int first_bytes_count = 0;
                    byte[] first_bytes = new byte[2048];

                    while ((first_bytes_count = strm.Read(first_bytes, 0, first_bytes.Length)) != 0)
                    {
                        responseStream.Write(first_bytes, 0, first_bytes_count);
                        if (progress_available)
                        {
                            // Uses the stream's total length, so responseStream should start empty
                            // and support Length; e.g. 2048 of 4096 bytes gives 100*2048/4096 =
                            // 50, computed in long to avoid overflow.
                            int progress_percentage = Convert.ToInt32(100L * responseStream.Length / total_length);
                            progress(progress_percentage);
                        }
                    }
                }

                return HttpStatusCode.OK;
            }
            catch (WebException ex)
            {
                log.Error(ex);
                // ex.Response is null when no response arrived, and the method then falls through
                // to InternalServerError.
                using (WebResponse response = ex.Response)
                {
                    var http_response = response as HttpWebResponse;
                    if (http_response != null)
                    {
                        return http_response.StatusCode;
                    }
                }

                return HttpStatusCode.InternalServerError;
            }
        }
    }
}
