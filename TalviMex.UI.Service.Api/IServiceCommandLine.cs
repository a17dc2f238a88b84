/*
 * Exposes the parsed service port, when valid, and whether a stop was requested.
 */
using TalviMex.UI.CLI.Input;

namespace TalviMex.UI.Service.Api
{
	public interface IServiceCommandLine : ICLICommandLine
	{
		int? TcpPort { get; }

		bool IsStopRequested { get; }
	}
}
