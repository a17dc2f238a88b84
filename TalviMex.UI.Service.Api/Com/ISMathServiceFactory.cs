using System;
using System.Runtime.InteropServices;

namespace TalviMex.UI.Service.Api.Com {

    /// <summary>
    /// The ISMathServiceFactory interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("3380FD6A-8102-40E9-A11A-4260D581CDE2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISMathServiceFactory {

        /// <summary>
        /// Creates a new settings object.
        /// </summary>
        /// <param name="executableFolder">The executable folder.</param>
        /// <returns>
        /// Instance.
        /// </returns>
        ISMathServiceManagerSettings CreateServiceManagerSettings(string executableFolder = null);

        /// <summary>
        /// Creates a new service manager.
        /// </summary>
        /// <param name="managerSettings">The manager settings.</param>
        /// <returns>
        /// Instance.
        /// </returns>
        ISMathServiceManager CreateServiceManager(ISMathServiceManagerSettings managerSettings = null);
    }

}
