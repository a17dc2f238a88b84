/*
 * Serves one client connection of the service by reading messages one at a time from the TCP
 * stream and answering each on the same stream. An init message gets the current process id and
 * assembly version in reply. A silent-run message runs its command line in silent mode against the
 * server's shared SilentModeSession and returns the exit code and any result data. A stop message
 * is acknowledged at once, but the server is stopped only after the client closes the stream. A
 * message type not handled here ends the connection with an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using TalviMex.Manager.Logging;
using TalviMex.UI.CLI;
using TalviMex.UI.CLI.IO;
using TalviMex.UI.CLI.Input;
using TalviMex.UI.CLI.Input.Syntax;
using TalviMex.UI.CLI.TextOutput;
using TalviMex.UI.Service.Api;
using TalviMex.UI.Service.Api.Messages;

namespace TalviMex.UI.Service
{
	/// <summary>
	/// Connection of a client to the service via TCP/IP, which is served.
	/// </summary>
	internal sealed class Connection : IConnection
	{
		static readonly ILogger log = new Logger(typeof(Connection).FullName);


		readonly IServer server;
		readonly System.Net.Sockets.TcpClient tcpClient;


		public System.Net.IPEndPoint RemoteEndPoint
		{
			get;
		}


		/// <summary>
		/// Serves the connection.
		/// </summary>
		public void Serve()
		{
			// Declared outside the loop, so it is reassigned only for silent-run messages that get
			// past the argument check and reach PrepareAndCheckFiles.
			SortedDictionary<string, ICmdPath> files = null;

			log.DebugFormat("Serving {0} in thread #{1}", RemoteEndPoint, Thread.CurrentThread.ManagedThreadId);
			// A stop message only sets this flag, so the stop response is still written and the
			// loop keeps reading until the client ends the stream.
			bool isStop = false;
			// Reader and writer share the client's network stream and encoding; the loop ends only
			// when ReadServiceMsg returns null, and an exception leaves Serve without stopping the
			// server.
			using (var reader = new StreamReader(tcpClient.GetStream(), ServiceProtocol.UTF8NoBOM))
				using (var writer = new StreamWriter(tcpClient.GetStream(), ServiceProtocol.UTF8NoBOM))
					// Stream is endless - we could try and avoid exceptions here
					for (ServiceMsg msg; (msg = ServiceProtocol.ReadServiceMsg(reader)) != null; )
					{
						log.DebugFormat("Message is received: {0}", msg.MsgTypeId);

						if (msg is MsgInit)
						{
							using (var process = Process.GetCurrentProcess())
								ServiceProtocol.WriteServiceMsg(writer, new MsgInitResponse {
									ProcessId = process.Id,
									Version = typeof(Connection).Assembly.GetName().Version,
								});
						}
						else if (msg is MsgSilentRun msgRun)
						{
							var cmdLine = new SilentModeCommandLine(new CmdLine(msgRun.CommandLine, SilentModeArgs.All(string.Empty)));
							log.DebugFormat("Starting in silent mode with arguments: {0}", cmdLine);

							// Command output goes to this class's logger, not back to the client;
							// the client receives only the exit code and, if requested, the result
							// data.
							var log2 = new TextOut(
								// Logging level INFO -> lower level of logger
								new TextOutToLogger(
									log,
									TalviMex.Manager.Logging.LogLevel.Info,
									TalviMex.Manager.Logging.LogLevel.Warn,
									TalviMex.Manager.Logging.LogLevel.Debug
								)
							) {
								IsBrief = cmdLine.IsBriefOutput,
							};

							StringInitialData initialData = null;
							StringResultData resultData = null;
							// Initial and result data are created only when the client sent
							// initial data; otherwise the response carries no result data.
							if (msgRun.InitialData != null)
							{
								initialData = new StringInitialData(msgRun.InitialData, ServiceProtocol.UTF8NoBOM);
								resultData = new StringResultData(ServiceProtocol.UTF8NoBOM);
							}
							CmdExitCode exitCode;
							// The checks short-circuit: if the first fails, files are not prepared
							// and exitCode comes from it; SilentMode runs only when both pass, and
							// its result then replaces exitCode.
							if (cmdLine.CheckNotResolvedArgs(log2.Flow, out exitCode)
								&& cmdLine.PrepareAndCheckFiles(log2.Flow, out exitCode, out files))
							{
								exitCode = new SilentMode(
									server.SilentModeSession,
									cmdLine,
									log2.Flow,
									files,
									initialData,
									resultData
								).Run();
							}

							var response = new MsgSilentRunResponse {
								ExitCode = exitCode,
							};
							if (resultData != null)
								response.ResultData = resultData.Result;
							ServiceProtocol.WriteServiceMsg(writer, response);
						}
						else if (msg is MsgStop)
						{
							ServiceProtocol.WriteServiceMsg(writer, new MsgStopResponse());
							isStop = true;
						}
						else
							throw new NotSupportedException(string.Format("Message class is not supported: {0}", msg.GetType().FullName));
					}

			// Stop runs only after both streams are disposed, so the stop response has been
			// written before the blocked Listen is released.
			if (isStop)
				server.Stop();

			log.DebugFormat("Connection is closed: {0}", RemoteEndPoint);
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="Connection"/> class.
		/// </summary>
		/// <param name="server">Local server, i.e. service.</param>
		/// <param name="tcpClient">TCP/IP client with connection to be served.</param>
		/// <exception cref="ArgumentException">The remote endpoint of <paramref name="tcpClient"/> is not an <see cref="System.Net.IPEndPoint"/>.</exception>
		public Connection(IServer server, System.Net.Sockets.TcpClient tcpClient)
		{
			// The endpoint is checked before any field is set, so a constructed Connection always
			// has a non-null RemoteEndPoint.
			if (!(tcpClient.Client.RemoteEndPoint is System.Net.IPEndPoint))
				throw new ArgumentException(string.Format("{0}.{1} must be {2}", "Client", "RemoteEndPoint", nameof(System.Net.IPEndPoint)), nameof(tcpClient));
			this.server = server;
			this.tcpClient = tcpClient;
			this.RemoteEndPoint = (System.Net.IPEndPoint)tcpClient.Client.RemoteEndPoint;
		}
	}
}
