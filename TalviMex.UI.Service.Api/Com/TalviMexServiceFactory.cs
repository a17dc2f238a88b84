/*
 * Creates service manager settings and managers for COM clients. When no settings are given, it
 * fills in defaults, so a manager can be built with no arguments.
 */
using System;
using System.Runtime.InteropServices;

namespace TalviMex.UI.Service.Api.Com
{
	[ComVisible(true)]
	[Guid("ED0B426F-37B9-454A-B033-A0C5BFE83FB1")]
	public class TalviMexServiceFactory : ISMathServiceFactory
	{
		public ISMathServiceManagerSettings CreateServiceManagerSettings(string executableFolder = null)
		{
			return new ServiceManagerSettings(executableFolder);
		}

		public ISMathServiceManager CreateServiceManager(ISMathServiceManagerSettings managerSettings = null)
		{
			if (managerSettings == null)
			{
				managerSettings = CreateServiceManagerSettings();
			}

			// Settings must be a ServiceManagerSettings instance; any other implementation of the
			// interface makes this cast throw InvalidCastException.
			return new ServiceManager((ServiceManagerSettings)managerSettings);
		}
	}
}
