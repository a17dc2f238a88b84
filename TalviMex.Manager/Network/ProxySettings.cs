/*
 * Turns the static proxy settings into an IWebProxy for outgoing requests. Obtain chooses no
 * proxy, the system proxy or a manual proxy from Configuration. Both proxy kinds get credentials
 * from ConfigureCredentials according to CredentialsType. An unknown value of either setting
 * throws InvalidOperationException.
 */
using System.Net;

namespace TalviMex.Manager.Network
{
    public static class ProxySettings
    {
	    private static string _server;
	    private static int _port;
	    private static string _username;
	    private static string _password;
	    private static ProxyType _configuration;
	    private static CredentialsType _credentialsType;
	    
	    public static string Server => _server;
	    public static int Port => _port;
	    public static string Username => _username;
	    public static string Password => _password;
	    public static ProxyType Configuration => _configuration;
	    public static CredentialsType CredentialsType => _credentialsType;

	    public static IWebProxy Obtain()
        {
            switch (Configuration)
            {
                case ProxyType.NoProxy:
                    // A null proxy is the result for NoProxy and also for a manual configuration
                    // without a server.
                    return null;
                case ProxyType.System:
                    IWebProxy systemWebProxy = WebRequest.GetSystemWebProxy();
                    systemWebProxy.Credentials = ConfigureCredentials();
                    return systemWebProxy;
                case ProxyType.Manual:
                    if (string.IsNullOrEmpty(Server))
                    {
                        return null;
                    }

                    // A port of zero or less leaves the port out: Port 8080 builds
                    // WebProxy(Server, 8080), while Port 0 builds WebProxy(Server).
                    var proxy = Port > 0 ? new WebProxy(Server, Port) : new WebProxy(Server);
                    // Local addresses are sent through the proxy as well.
                    proxy.BypassProxyOnLocal = false;
                    proxy.UseDefaultCredentials = CredentialsType == CredentialsType.WindowsDefault;
                    // Set after UseDefaultCredentials, which replaces the credentials.
                    proxy.Credentials = ConfigureCredentials();
                    return proxy;
                default:
                    throw new System.InvalidOperationException("Proxy configuration is not supported.");
            }
        }
        
        private static ICredentials ConfigureCredentials()
        {
            switch (CredentialsType)
            {
                case CredentialsType.None:
                    return null;
                case CredentialsType.Basic:
                    return new NetworkCredential(Username, Password);
                case CredentialsType.WindowsDefault:
                    return CredentialCache.DefaultCredentials;
                case CredentialsType.WindowsManual:
                    // The credential cache applies only to the https URI built from Server and
                    // Port, and only to NTLM challenges. A Port of zero or less falls back to the
                    // scheme's default port.
                    var serverUri = Port > 0 ? new System.UriBuilder("https", Server, Port) : new System.UriBuilder("https", Server);
                    return new CredentialCache()
                    {
                        {
                            serverUri.Uri, 
                            "NTLM", 
                            new NetworkCredential(Username, Password)
                        }
                    };
                default:
                    throw new System.InvalidOperationException("Credentials type is not supported.");
            }
        }
    }
}
