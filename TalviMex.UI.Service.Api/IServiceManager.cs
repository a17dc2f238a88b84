using TalviMex.UI.Service.Api.Com;

namespace TalviMex.UI.Service.Api {
    /// <summary>
    /// The IServiceManager interface.
    /// </summary>
    public interface IServiceManager : ISMathServiceManager {

        /// <summary>
        /// Application settings.
        /// </summary>
        new IServiceManagerSettings Settings { get; }

        /// <summary>
        /// Starts service process and connects to the service.
        /// </summary>
        /// <param name="tcpPortFrom">First port to try to start service on.</param>
        /// <param name="tcpPortTo">Last port to try to start service on.</param>
        /// <returns>
        /// Service connection.
        /// </returns>
        new IServiceConnection StartService(int tcpPortFrom = 1986, int tcpPortTo = 65535);

        /// <summary>
        /// Tries to establish a connection to the already started service on the specified network port.
        /// </summary>
        /// <param name="tcpPort">The network port.</param>
        /// <returns>
        /// Service connection if the port responds as a service connection, or null otherwise.
        /// </returns>
        new IServiceConnection ConnectToService(int tcpPort);

    }

}
