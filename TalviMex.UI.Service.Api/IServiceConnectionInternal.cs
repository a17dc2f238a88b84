using System;
using TalviMex.UI.Service.Api.Com;

namespace TalviMex.UI.Service.Api {
    /// <summary>
    /// The IServiceConnectionInternal interface.
    /// </summary>
    public interface IServiceConnectionInternal : IServiceConnection, ISMathServiceConnection, IDisposable {

        /// <summary>
        /// Gets the actually executed process id.
        /// </summary>
        int? ProcessId { get; }

        /// <summary>
        /// Sends a request to the service to stop itself and waits for process exit.
        /// </summary>
        void Stop();

    }

}
