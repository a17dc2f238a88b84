using System.Net;

namespace TalviMex.Manager.Licensing
{
    /// <summary>
    /// The answer of the working server to an account's last request.
    /// </summary>
    public class ServerConnection
    {
        /// <summary>
        /// Null before the first request.
        /// </summary>
        internal HttpStatusCode? LastStatus { get; set; }

        /// <summary>
        /// The texts are English for every language.
        /// </summary>
        public string FormatErrorMessage(string langAbbr)
        {
            if (LastStatus == null)
                return "The server has not been contacted";
            if (LastStatus == HttpStatusCode.OK)
                return "The server has accepted the request";
            return string.Format("The server has refused the request ({0} {1})", (int)LastStatus.Value, LastStatus.Value);
        }
    }
}
