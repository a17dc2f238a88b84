using System;
using System.Runtime.InteropServices;

namespace TalviMex.UI.Service.Api.Com {

    /// <summary>
    /// The ISMathServiceManagerSettings interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("E621B672-B908-4557-9BA8-845CBDDAAADA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISMathServiceManagerSettings {

        /// <summary>
        /// Gets the name of the service executable.
        /// </summary>
        string ServiceExecutableName { get; }

        /// <summary>
        /// Gets or sets the service executable folder.
        /// </summary>
        string ServiceExecutableFolder { get; set; }

        /// <summary>
        /// Gets the full path of the service executable.
        /// </summary>
        string ServiceExecutablePath { get; }

        /// <summary>
        /// Gets or sets the calculation timeout.
        /// </summary>
        double CalculationTimeoutMs { get; set; }

        /// <summary>
        /// Gets or sets the interaction timeout.
        /// </summary>
        double InteractionTimeoutMs { get; set; }

        /// <summary>
        /// Gets or sets the wait for port delay.
        /// </summary>
        double WaitForPortDelayMs { get; set; }

        /// <summary>
        /// Gets or sets the wait for port timeout.
        /// </summary>
        double WaitForPortTimeoutMs { get; set; }

        /// <summary>
        /// Gets or sets the connection timeout.
        /// </summary>
        double ConnectionTimeoutMs { get; set; }

        /// <summary>
        /// Gets or sets the shutdown timeout.
        /// </summary>
        double ShutdownTimeoutMs { get; set; }

    }

}
