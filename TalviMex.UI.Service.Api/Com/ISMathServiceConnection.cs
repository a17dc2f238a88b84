using System;
using System.Runtime.InteropServices;

namespace TalviMex.UI.Service.Api.Com {

    /// <summary>
    /// The ISMathServiceConnection interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("CB58DF53-A90E-442E-8CC4-CFEE15784EB1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISMathServiceConnection : IDisposable {

        /// <summary>
        /// Gets the service end point IP address.
        /// </summary>
        string ServiceEndPointAddress { get; }

        /// <summary>
        /// Gets the service end point port number.
        /// </summary>
        int ServiceEndPointPort { get; }

        /// <summary>
        /// Gets the service full version string.
        /// </summary>
        string ServiceVersionString { get; }

        /// <summary>
        /// Runs calculation in silent mode (without user UI interaction).
        /// </summary>
        /// <param name="commandLine">The command lines separated with ';'.</param>
        /// <returns>
        /// The exit code.
        /// </returns>
        int SilentRun(string commandLine);

        /// <summary>
        /// Runs calculation in silent mode (without user UI interaction).
        /// </summary>
        /// <param name="commandLine">The command lines separated with ';'.</param>
        /// <param name="initialData">The way to read initial data document, for example "xml:calculation.smathx,page1"</param>
        /// <param name="resultData">The way to write result data document, for example "xps:calculation1.xps,page2"</param>
        /// <returns>
        /// The exit code.
        /// </returns>
        int SilentRunWithData(string commandLine, string initialData, out string resultData);

        /// <summary>
        /// Closes the service connection.
        /// </summary>
        void Close();

    }

}
