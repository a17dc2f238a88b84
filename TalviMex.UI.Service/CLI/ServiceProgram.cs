/*
 * Runs the service from the command line. It prints help, stops a service on a TCP port, or starts
 * a session and serves it on the loopback address until Listen returns. Output goes to both the
 * console and the logger. Any exception is logged as fatal, printed, and turned into exit code
 * Other.
 */
using System;
using System.Reflection;
using TalviMex.Manager.Logging;
using TalviMex.UI.CLI;
using TalviMex.UI.CLI.Input;
using TalviMex.UI.CLI.TextOutput;
using TalviMex.UI.Service.Api;

namespace TalviMex.UI.Service.CLI
{
	public static class ServiceProgram
	{
		static readonly ILogger log = new Logger(typeof(ServiceProgram).FullName);


		/// <returns>Exit code.</returns>
		public static CmdExitCode Run(string[] args, string appNameInternational, string appNameLocal, Type appVersionType, Assembly programAssembly)
		{
			// Stays at its default value when the server path ends normally after Listen returns.
			CmdExitCode exitCode = default(CmdExitCode);
			try
			{
				var outFlow = new TextOut(
					new TextOutToConsole(true),
					new TextOutToLogger(
						log,
						TalviMex.Manager.Logging.LogLevel.Debug,
						TalviMex.Manager.Logging.LogLevel.Warn,
						TalviMex.Manager.Logging.LogLevel.Debug
					)
				).Flow;

				var cmdLine = new ServiceCommandLine(args);
				if (cmdLine.ShowHelp)
				{
					cmdLine.Parsed.SupportedArgs.FormatHelpText(
						outFlow);
					exitCode = CmdExitCode.Success;
				}
				else if (cmdLine.TcpPort.HasValue)
				{
					var port = cmdLine.TcpPort.Value;
					if (cmdLine.IsStopRequested)
					{
						outFlow.WriteLineFormat("Stopping the service on TCP port {0}", port);
						var isStopped = new ServiceManager(new ServiceManagerSettings()).StopService(port, true);
						// False is reported as the port being free.
						if (isStopped)
							outFlow.WriteLine("Service is stopped");
						else
							outFlow.WriteLineFormat("TCP port {0} is free, no need to stop the service", port);
						exitCode = CmdExitCode.Success;
					}
					else
						using (var session = SilentModeStartup.Initialize(appNameInternational, appNameLocal,
							appVersionType, programAssembly, null, null, outFlow, true))
						{
							// A failed login sets exitCode through the out parameter. Returning
							// from inside the using block still disposes the session.
							if (!session.Login(outFlow, out exitCode))
								return exitCode;

							// Loopback binds the server to connections from this machine only.
							using (var server = new Server(System.Net.IPAddress.Loopback, port, session))
							{
								server.Listen(outFlow);
							}
						}
				}
				else
				{
					// Reached when neither help nor a port is given, and ends with exit code
					// CommandLine.
					outFlow.AppendErrorSection("No valid TCP port is specified in the command line");

					exitCode = CmdExitCode.CommandLine;
				}
			}
			catch (Exception ex)
			{
				log.Fatal(ex);
				Console.WriteLine(ex.Message);
				exitCode = CmdExitCode.Other;
			}

			return exitCode;
		}
	}
}
