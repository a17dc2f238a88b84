using System;
using System.Runtime.InteropServices;

namespace TalviMex.UI.Service.Api.Com {

    /// <summary>
    /// The ISMathServiceManager interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("0049CA67-34DE-4E83-ABB7-7C70AE641E69")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISMathServiceManager {

        /// <summary>
        /// Application settings.
        /// </summary>
        ISMathServiceManagerSettings Settings { get; }

        /// <summary>
        /// Starts service process and connects to the service.
        /// </summary>
        /// <param name="tcpPortFrom">First port to try to start service on.</param>
        /// <param name="tcpPortTo">Last port to try to start service on.</param>
        /// <returns>
        /// Service connection.
        /// </returns>
        ISMathServiceConnection StartService(int tcpPortFrom = 1986, int tcpPortTo = 65535);

        /// <summary>
        /// Tries to establish a connection to the already started service on the specified network port.
        /// </summary>
        /// <param name="tcpPort">The network port.</param>
        /// <returns>
        /// Service connection if the port responds as a service connection, or null otherwise.
        /// </returns>
        ISMathServiceConnection ConnectToService(int tcpPort);

        /// <summary>
        /// Stops the service with the specified network port number.
        /// </summary>
        /// <param name="tcpPort">The network port.</param>
        /// <param name="waitForProcessEnd">
        /// If set to <c>true</c> waits for the service process end.
        /// </param>
        /// <returns>
        /// True if the stop request was sent successfully.
        /// </returns>
        bool StopService(int tcpPort, bool waitForProcessEnd = true);

    }

}
