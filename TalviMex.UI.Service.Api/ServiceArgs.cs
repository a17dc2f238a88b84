/*
 * Defines the service's command-line arguments and builds the argument set that a command line is
 * parsed against.
 */
using TalviMex.UI.CLI.Input;
using TalviMex.UI.CLI.Input.Syntax;

namespace TalviMex.UI.Service.Api
{
	public static class ServiceArgs
	{
		/// <summary>
		/// Also used by ServiceManagerSettings to build the executable path.
		/// </summary>
		internal const string ExecutableName = "TalviMex.UI.Service.exe";
		
		public static readonly ICmdArg Port = new CmdArg("port")
		{
			Description = "TCP port the service must start or stop listening on.",
			ParameterTitle = "<port number>",
			IsRequired = true
		};

		public static readonly ICmdArg Stop = new CmdArg("stop")
		{
			Description = "Stops the service which is currently listening on TCP port\n" +
						  "that is specified by -port argument."
		};

		/// <summary>
		/// Builds a new set on each call, holding the port, stop and help arguments.
		/// </summary>
		public static ICmdArgSet All()
		{
			var all = new CmdArgSet(ExecutableName);
			all.Add(Port);
			all.Add(Stop);
			all.Add(CLIArgs.Help);
			return all;
		}
	}
}
