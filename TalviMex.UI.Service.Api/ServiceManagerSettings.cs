/*
 * Holds where the service executable lives and the timeouts used when starting, connecting to and
 * stopping it. Each TimeSpan has a millisecond double twin that reads and writes the same value,
 * so clients that pass plain numbers see the same setting.
 */
using System;
using System.IO;

namespace TalviMex.UI.Service.Api
{
	public class ServiceManagerSettings : IServiceManagerSettings
	{
		public string ServiceExecutableName => ServiceArgs.ExecutableName;

		public string ServiceExecutableFolder { get; set; }

		/// <summary>
		/// Recomputed from the folder on each read, so changing ServiceExecutableFolder also
		/// changes the path.
		/// </summary>
		public string ServiceExecutablePath => Path.Combine(ServiceExecutableFolder, ServiceExecutableName);

		public TimeSpan CalculationTimeout { get; set; } = TimeSpan.FromMinutes(4);

		/// <summary>
		/// Setting 1500 stores a TimeSpan of 1.5 seconds, and reading converts back, so the two
		/// views never hold separate values.
		/// </summary>
		public double CalculationTimeoutMs
		{
			get { return CalculationTimeout.TotalMilliseconds; }
			set { CalculationTimeout = TimeSpan.FromMilliseconds(value); }
		}

		public TimeSpan InteractionTimeout { get; set; } = TimeSpan.FromSeconds(10);

		public double InteractionTimeoutMs
		{
			get { return InteractionTimeout.TotalMilliseconds; }
			set { InteractionTimeout = TimeSpan.FromMilliseconds(value); }
		}

		/// <summary>
		/// Interval between port checks in ServiceManager.ConnectToService; WaitForPortTimeout
		/// bounds the total wait.
		/// </summary>
		public TimeSpan WaitForPortDelay { get; set; } = TimeSpan.FromMilliseconds(100);
		
		public double WaitForPortDelayMs
		{
			get { return WaitForPortDelay.TotalMilliseconds; }
			set { WaitForPortDelay = TimeSpan.FromMilliseconds(value); }
		}

		public TimeSpan WaitForPortTimeout { get; set; } = TimeSpan.FromMinutes(1);

		public double WaitForPortTimeoutMs
		{
			get { return WaitForPortTimeout.TotalMilliseconds; }
			set { WaitForPortTimeout = TimeSpan.FromMilliseconds(value); }
		}

		public TimeSpan ConnectionTimeout { get; set; } = TimeSpan.FromSeconds(30);

		public double ConnectionTimeoutMs
		{
			get { return ConnectionTimeout.TotalMilliseconds; }
			set { ConnectionTimeout = TimeSpan.FromMilliseconds(value); }
		}

		public TimeSpan ShutdownTimeout { get; set; } = TimeSpan.FromMinutes(5);

		public double ShutdownTimeoutMs
		{
			get { return ShutdownTimeout.TotalMilliseconds; }
			set { ShutdownTimeout = TimeSpan.FromMilliseconds(value); }
		}

		public ServiceManagerSettings() : this(null) { }

		public ServiceManagerSettings(string serviceExecutableFolder)
		{
			// A null or empty folder falls back to the folder containing this assembly, so by
			// default the service executable is expected beside it.
			if (String.IsNullOrEmpty(serviceExecutableFolder))
			{
				// Path pointing to the location of this assembly
				ServiceExecutableFolder = System.IO.Path.GetDirectoryName(typeof(ServiceManagerSettings).Assembly.Location);
			}
			else
			{
				ServiceExecutableFolder = serviceExecutableFolder;
			}
		}
	}
}
