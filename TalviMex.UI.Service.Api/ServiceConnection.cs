/*
 * Opens a TCP connection to a service endpoint and sends request messages over it, reading one
 * typed response for each. The constructor connects, giving up after the connection timeout, and
 * wraps the socket stream in a reader and a writer that all later calls share. Init must be called
 * next: it exchanges the init messages that fill in the process id and version, and the version
 * properties read that field. SilentRunWithData switches the socket timeouts to the calculation
 * timeout while it waits for a result. Close and Dispose release the writer, reader and client.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TalviMex.Manager.Logging;
using TalviMex.UI.Service.Api.Messages;

namespace TalviMex.UI.Service.Api
{
	/// <summary>
	/// Represents an active connection to the service.
	/// </summary>
	internal class ServiceConnection : IServiceConnectionInternal, IServiceConnection, TalviMex.UI.Service.Api.Com.ISMathServiceConnection, IDisposable
	{
		private IServiceManager manager;
		private TcpClient tcpClient;
		private StreamReader reader;
		private StreamWriter writer;
		private int? processId;
		private Version version;
		private bool isDisposed;

		protected IServiceManagerSettings ManagerSettings
		{
			get
			{
				return manager.Settings;
			}
		}

		private static readonly ILogger log = new Logger("TalviMex.UI.Service.Api.ServiceConnection");

		internal ServiceConnection(IPEndPoint serviceEndPoint, IServiceManager manager)
		{
			ServiceEndPoint = serviceEndPoint ?? throw new ArgumentNullException("serviceEndPoint");
			this.manager = manager ?? throw new ArgumentNullException("manager");

			var managerSettings = ManagerSettings;

			log.DebugFormat("Establishing TCP connection with {0}", ServiceEndPoint);
			// Both socket timeouts start at the interaction timeout, which governs every exchange
			// except the wait for a silent run's result.
			tcpClient = new TcpClient
			{
				SendTimeout = (int)managerSettings.InteractionTimeout.TotalMilliseconds,
				ReceiveTimeout = (int)managerSettings.InteractionTimeout.TotalMilliseconds,
			};
			var tcpAsync = tcpClient.BeginConnect(ServiceEndPoint.Address, ServiceEndPoint.Port, null, null);
			// The connect runs asynchronously so the wait can be bounded by the connection
			// timeout, which the synchronous connect does not take.
			if (!tcpAsync.AsyncWaitHandle.WaitOne(managerSettings.ConnectionTimeout))
			{
				try
				{
					tcpClient.Close();
				}
				finally
				{
					// The finally block clears the field even if Close throws, so Dispose later
					// skips this client.
					tcpClient = null;
				}
				throw new TimeoutException(string.Format("Timeout for connection to service at {0} has expired", ServiceEndPoint));
			}
			// EndConnect completes the connect and throws here if the connection attempt failed.
			tcpClient.EndConnect(tcpAsync);
			log.DebugFormat("TCP connection is established with {0}", ServiceEndPoint);
			reader = new StreamReader(tcpClient.GetStream(), ServiceProtocol.UTF8NoBOM);
			writer = new StreamWriter(tcpClient.GetStream(), ServiceProtocol.UTF8NoBOM);
		}

		internal void Init()
		{
			// Handshake: the service answers the init message with its process id and version.
			ServiceProtocol.WriteServiceMsg(writer, new MsgInit());
			var msgInitResponse = ServiceProtocol.ReadServiceMsgOfType<MsgInitResponse>(reader);
			processId = msgInitResponse.ProcessId;
			version = msgInitResponse.Version;
		}

		int? IServiceConnectionInternal.ProcessId
		{
			get
			{
				return processId;
			}
		}

		void IServiceConnectionInternal.Stop()
		{
			log.DebugFormat("Stopping the service at {0}", ServiceEndPoint);
			ServiceProtocol.WriteServiceMsg(writer, new MsgStop());
			// The response carries nothing used here; reading it makes Stop wait until the service
			// confirms.
			ServiceProtocol.ReadServiceMsgOfType<MsgStopResponse>(reader);
			log.DebugFormat("Stop of service is confirmed by {0}", ServiceEndPoint);
		}

#region IServiceConnection implementation

		public IPEndPoint ServiceEndPoint { get; }

		public string ServiceEndPointAddress
		{
			get
			{
				return ServiceEndPoint.Address.ToString();
			}
		}

		public int ServiceEndPointPort
		{
			get
			{
				return ServiceEndPoint.Port;
			}
		}

		public string ServiceVersionString
		{
			get
			{
				// Requires Init to have run, since version is only assigned there.
				return version.ToString();
			}
		}

		public Version ServiceVersion
		{
			get
			{
				return version;
			}
		}

		public int SilentRun(string commandLine)
		{
			string resultData;
			// Sends no initial data and discards the result data, returning only the exit code.
			return SilentRunWithData(commandLine, null, out resultData);
		}

		public int SilentRunWithData(string commandLine, string initialData, out string resultData)
		{
			log.DebugFormat("Starting silent run at {0} with command line: {1}", ServiceEndPoint, commandLine);
			ServiceProtocol.WriteServiceMsg(writer, new MsgSilentRun
			{
				CommandLine = commandLine,
				InitialData = initialData
			});

			var managerSettings = ManagerSettings;
			try
			{
				// The timeouts are raised only after the request is written, so the write still
				// uses the interaction timeout.
				tcpClient.ReceiveTimeout = (int)managerSettings.CalculationTimeout.TotalMilliseconds;
				tcpClient.SendTimeout = (int)managerSettings.CalculationTimeout.TotalMilliseconds;

				var msgSilentRunResponse = ServiceProtocol.ReadServiceMsgOfType<MsgSilentRunResponse>(reader);
				resultData = msgSilentRunResponse.ResultData;
				log.DebugFormat("Silent run is complete at {0} with exit code {1}", ServiceEndPoint, msgSilentRunResponse.ExitCodeDetails);
				return (int)msgSilentRunResponse.ExitCode;
			}
			finally
			{
				// The finally block restores the interaction timeouts even when the wait times out
				// or the read fails, so later messages are not held to the calculation timeout.
				tcpClient.ReceiveTimeout = (int)managerSettings.InteractionTimeout.TotalMilliseconds;
				tcpClient.SendTimeout = (int)managerSettings.InteractionTimeout.TotalMilliseconds;
			}
		}

		public void Close()
		{
			Dispose();
		}

		/// <summary>
		/// The writer is released before the reader, then the client. isDisposed is set in a
		/// finally block, so later calls do nothing even if an earlier release threw.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!isDisposed)
			{
				try
				{
					if (disposing)
					{
						if (writer != null)
						{
							writer.Dispose();
							writer = null;
						}
						if (reader != null)
						{
							reader.Dispose();
							reader = null;
						}
						if (tcpClient != null)
						{
							tcpClient.Close();
							tcpClient = null;
						}
						manager = null;
					}
				}
				finally
				{
					isDisposed = true;
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

#endregion IServiceConnection implementation
	}
}
