/*
 * Parses service arguments against ServiceArgs.All and reads the port and the stop flag from the
 * result.
 */
using System;
using TalviMex.UI.CLI.Input;
using TalviMex.UI.CLI.Input.Syntax;

namespace TalviMex.UI.Service.Api
{
	public class ServiceCommandLine : CLICommandLine, IServiceCommandLine
	{
		public int? TcpPort
		{
			get
			{
				int port;
				// Yields null when the port argument is absent, is not an integer, or lies outside
				// 0 to 65535; for example, 70000 gives null.
				if (Parsed.Exists(ServiceArgs.Port) &&
					Int32.TryParse(Parsed.ValueOf(ServiceArgs.Port), out port) &&
					port >= 0 && port <= 65535)
				{
					return port;
				}

				return null;
			}
		}

		public bool IsStopRequested => Parsed.Exists(ServiceArgs.Stop);

		public ServiceCommandLine(string[] args) : base(new CmdLine(args, ServiceArgs.All())) { }

		public ServiceCommandLine(string args) : base(new CmdLine(args, ServiceArgs.All())) { }
	}
}
