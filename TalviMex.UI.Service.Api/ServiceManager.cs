/*
 * Launches the service executable on a free local TCP port, connects to it over loopback, and
 * stops a running service through a connection. StartService picks the lowest free port in a range
 * and starts the process with that port as its argument. It then hands off to ConnectToService,
 * which polls until the port is occupied and initializes a connection. StopService reuses
 * ConnectToService, sends a stop through the connection and optionally waits for the process to
 * exit, with all timings taken from the settings given at construction.
 */
using System;
using System.Diagnostics;
using System.Net;
using TalviMex.UI.CLI.Input.Syntax;
using TalviMex.UI.Service.Api.Com;

using logger = TalviMex.Manager.Logging.Logger;
using L = TalviMex.Manager.Logging.ILogger;

namespace TalviMex.UI.Service.Api
{
	public class ServiceManager : IServiceManager, ISMathServiceManager
	{
		private static readonly L log = new logger("TalviMex.UI.Service.Api.ServiceManager");

		public IServiceManagerSettings Settings { get; }
		/// <summary>
		/// The COM-facing interface members forward to the public ones, so both views share the
		/// same settings and behavior.
		/// </summary>
		ISMathServiceManagerSettings ISMathServiceManager.Settings => Settings;

		public ServiceManager(IServiceManagerSettings managerSettings)
		{
			Settings = managerSettings ?? throw new ArgumentNullException(nameof(managerSettings));
		}

		public IServiceConnection StartService(int tcpPortFrom = 1986, int tcpPortTo = 65535)
		{
			var range = new TcpPortRange(tcpPortFrom, tcpPortTo);
			// Takes a snapshot of occupied ports and picks the lowest free one, which with the
			// defaults is the first free port from 1986 upward. Throws InvalidOperationException
			// when every port in the range is taken.
			int port = range.FindFreePort();

			string arguments = CmdLine.BuildString(ServiceArgs.Port.ToString(), port.ToString());

			var psi = new ProcessStartInfo(Settings.ServiceExecutablePath, arguments)
			{
				WorkingDirectory = Settings.ServiceExecutableFolder,
				UseShellExecute = false,
				CreateNoWindow = true
			};

			// Disposing the Process object only releases this handle; the started service keeps
			// running and is reached through its port afterwards.
			using (var process = new Process())
			{
				process.StartInfo = psi;
				process.Start();

				log.InfoFormat("Service process #{0} is started with arguments {1}", process.Id, arguments);
			}

			return ConnectToService(port);
		}

		ISMathServiceConnection ISMathServiceManager.StartService(int tcpPortFrom, int tcpPortTo)
		{
			return StartService(tcpPortFrom, tcpPortTo);
		}

		public IServiceConnection ConnectToService(int tcpPort)
		{
			log.DebugFormat("Waiting until TCP port {0} becomes occupied", tcpPort);
			// The port counts as ready once anything occupies it. It is checked every
			// WaitForPortDelay until WaitForPortTimeout, by default every 100 ms for up to one
			// minute.
			if (!TcpPortRange.WaitForPort(tcpPort, false, Settings.WaitForPortDelay, Settings.WaitForPortTimeout))
			{
				throw new TimeoutException(
					String.Format("Wait until TCP port {0} becomes occupied is timed out", tcpPort));
			}

			var serviceEndPoint = new IPEndPoint(IPAddress.Loopback, tcpPort);
			var conn = new ServiceConnection(serviceEndPoint, this);
			try
			{
				conn.Init();

				log.DebugFormat("Connection to service at {0} is initialized - version {1}, process #{2}",
					conn.ServiceEndPoint, conn.ServiceVersion, ((IServiceConnectionInternal)conn).ProcessId.Value);
			}
			catch (Exception)
			{
				// Disposes a connection whose Init failed so it is not left open, then rethrows
				// the original exception.
				conn.Dispose();
				throw;
			}

			return conn;
		}

		ISMathServiceConnection ISMathServiceManager.ConnectToService(int tcpPort)
		{
			return ConnectToService(tcpPort);
		}

		public bool StopService(int tcpPort, bool waitForProcessEnd = true)
		{
			// A free port means no service to stop, so false is returned without connecting.
			if (TcpPortRange.IsPortFree(tcpPort))
			{
				return false;
			}

			IServiceConnection conn;

			int processId;
			Process process = null;

			try
			{
				using ((conn = ConnectToService(tcpPort)))
				{
					var csi = (IServiceConnectionInternal)conn;
					processId = csi.ProcessId.Value;
					// The process handle is opened before the stop request, so it can still be
					// waited on after the service begins shutting down.
					process = Process.GetProcessById(processId);

					csi.Stop();
				}

				if (waitForProcessEnd)
				{
					// The connection is already disposed at this point. The wait uses
					// ShutdownTimeout, by default 5 minutes or 300000 ms; a timeout raises
					// TimeoutException while the finally block still releases the handle.
					if (process.WaitForExit((int) Settings.ShutdownTimeout.TotalMilliseconds))
					{
						log.InfoFormat("Service process #{0} has exited", processId);
					}
					else
					{
						throw new TimeoutException(String.Format(
							"Timeout for shutdown of service process #{0} has expired", processId));
					}
				}
				else
				{
					log.InfoFormat("Wait for service process #{0} is not needed", processId);
				}

				return true;
			}
			finally
			{
				process?.Dispose();
			}
		}
	}
}
