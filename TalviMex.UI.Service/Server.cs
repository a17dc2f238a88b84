/*
 * Runs the TCP service on the loopback address. Listen starts the listener, begins an asynchronous
 * accept, and then blocks on a ManualResetEvent until Stop sets it. Each accepted client whose
 * address equals the local one is served on its own thread by a Connection. Every accept callback
 * starts the next accept while the server is still listening. The event records the state, with
 * signalled meaning stopped, and also wakes the blocked Listen; Dispose closes and clears it,
 * after which IsListening is null.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TalviMex.Manager.Logging;
using TalviMex.UI.CLI;
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.Service
{
	internal sealed class Server : IServer, IDisposable
	{
		static readonly ILogger log = new Logger(typeof(Server).FullName);


		readonly TcpListener tcpListener;
		readonly SilentModeSession silentModeSession;
		/// <summary>
		/// Starts signalled, so a new server reports not listening; it is null after Dispose.
		/// </summary>
		ManualResetEvent isStopped = new ManualResetEvent(true);


#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
		public IPEndPoint LocalEndPoint
		{
			get;
		}
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member


		/// <summary>
		/// Initializes a new instance of the <see cref="Server"/> class.
		/// </summary>
		/// <param name="ipAddress"><see cref="IPAddress"/> to listen on.</param>
		/// <param name="port">TCP/IP listening port.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="ipAddress"/> is not loopback <see cref="IPAddress"/>.</exception>
		internal Server(IPAddress ipAddress, int port, SilentModeSession session)
		{
			// Any address other than IPAddress.Loopback is rejected before the listener is
			// created.
			if (!ipAddress.Equals(IPAddress.Loopback)
				|| ipAddress.Equals(IPAddress.IPv6Loopback)
			)
				throw new ArgumentOutOfRangeException(nameof(ipAddress), string.Format("Only loopback IP addresses are supported by {0}", GetType().FullName));

			this.tcpListener = new TcpListener(ipAddress, port);
			this.silentModeSession = session;
			this.LocalEndPoint = (IPEndPoint)this.tcpListener.LocalEndpoint;
		}

		SilentModeSession IServer.SilentModeSession { get { return this.silentModeSession; } }

		/// <summary>
		/// Indicates if the server is listening.
		/// </summary>
		public bool? IsListening
		{
			get
			{
				var h = this.isStopped;
				// An unsignalled event makes WaitOne(0) return false, giving true; a signalled one
				// gives false; a disposed server gives null.
				return h == null ? (bool?)null : !h.WaitOne(0);
			}
		}

		/// <exception cref="InvalidOperationException">The server is already listening.</exception>
		public void Listen(ITextOutFlow outflow)
		{
			var isListening = this.IsListening;

			// A disposed server has a null state, so Listen returns at once without listening.
			if (isListening.HasValue)
			{
				if (isListening.Value)
					throw new InvalidOperationException("The server is already listening");

				// The event is reset before the listener starts, so the first accept callback
				// already sees the server as listening.
				this.isStopped.Reset();
				this.tcpListener.Start();
				outflow.WriteLineFormat("Listening on {0}", this.LocalEndPoint);

				this.tcpListener.BeginAcceptTcpClient(this.KeepListening, null);
				// Service is stopping when and if waiting for connaction stops
				this.isStopped?.WaitOne();
				this.tcpListener.Stop();
				outflow.WriteLineFormat("Stopped listening on {0}", this.LocalEndPoint);
			}
		}

		public void Stop()
		{
			log.DebugFormat("Stop is requested on {0}", this.LocalEndPoint);
			this.isStopped?.Set();
		}


		void KeepListening(IAsyncResult ar)
		{
			try
			{
				// After Stop, the pending accept still completes; this check then skips
				// EndAcceptTcpClient, and the second block starts no new accept.
				if (this.IsListening.GetValueOrDefault())
				{
					var tcpClient = this.tcpListener.EndAcceptTcpClient(ar);
					var remoteEP = tcpClient.Client.RemoteEndPoint;
					// Only clients whose address equals the listener's address get a serving
					// thread; any other endpoint is just logged.
					if (this.IsSecure(remoteEP))
					{
						log.DebugFormat("Incoming connection is accepted: {0} -> {1}", remoteEP, this.LocalEndPoint);
						new Thread(this.ServeConnection).Start(tcpClient);
					}
					else
						log.DebugFormat("Incoming connection is ignored: {0} -> {1}", remoteEP, this.LocalEndPoint);
				}
			}
			catch (Exception e)
			{
				log.Error(e);
			}

			// Kept apart from the first try so that a failed accept or an ignored client does not
			// end the accept chain.
			try
			{
				// We may still want to keep listening
				if (this.IsListening.GetValueOrDefault())
					this.tcpListener.BeginAcceptTcpClient(this.KeepListening, null);
			}
			catch (Exception e)
			{
				log.Error(e);
			}
		}


		bool IsSecure(System.Net.EndPoint remoteEndPoint)
		{
			var remoteIP = remoteEndPoint as IPEndPoint;
			return remoteIP != null && remoteIP.Address.Equals(this.LocalEndPoint.Address);
		}


		/// <summary>
		/// Serves the specified TCP/IP connection.
		/// </summary>
		/// <param name="obj"><see cref="TcpClient"/> connection object.</param>
		/// <remarks>
		/// Throws no exceptions as this function is executed in an independent thread.
		/// Logs them instead.
		/// </remarks>
		void ServeConnection(object obj)
		{
			int threadId = Thread.CurrentThread.ManagedThreadId;
			log.DebugFormat("Start of thread #{0}", threadId);
			try
			{
				// A failed cast reaches the outer catch; once the cast succeeds, the inner finally
				// closes the client even if Connection throws.
				var tcpClient = (TcpClient)obj;
				try
				{
					var connection = new Connection(this, tcpClient);
					connection.Serve();
				}
				finally
				{
					tcpClient.Close();
				}
			}
			catch (Exception e)
			{
				log.Error(e);
			}
			log.DebugFormat("End of thread #{0}", threadId);
		}


		void Dispose(bool disposing)
		{
			// Clearing the field makes IsListening null, and Stop and Listen's wait become no-ops
			// through their null checks.
			if (disposing && this.isStopped != null)
			{
				this.isStopped.Close();
				this.isStopped = null;
			}
		}


		/// <summary>
		/// Releases resources used by this object.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
