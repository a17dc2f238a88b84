using System;
using TalviMex.UI.Service.Api.Com;

namespace TalviMex.UI.Service.Api {
    /// <summary>
    /// The IServiceManagerSettings interface.
    /// </summary>
    public interface IServiceManagerSettings : ISMathServiceManagerSettings {

        /// <summary>
        /// Gets or sets the calculation timeout.
        /// </summary>
        new TimeSpan CalculationTimeout { get; set; }

        /// <summary>
        /// Gets or sets the interaction timeout.
        /// </summary>
        new TimeSpan InteractionTimeout { get; set; }

        /// <summary>
        /// Gets or sets the wait for port delay.
        /// </summary>
        new TimeSpan WaitForPortDelay { get; set; }

        /// <summary>
        /// Gets or sets the wait for port timeout.
        /// </summary>
        new TimeSpan WaitForPortTimeout { get; set; }

        /// <summary>
        /// Gets or sets the connection timeout.
        /// </summary>
        new TimeSpan ConnectionTimeout { get; set; }

        /// <summary>
        /// Gets or sets the shutdown timeout.
        /// </summary>
        new TimeSpan ShutdownTimeout { get; set; }

    }

}
