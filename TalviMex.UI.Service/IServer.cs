/*
 * Contract through which connections reach their server: the shared silent-mode session, the
 * listening state, and starting and stopping the listener.
 */
using TalviMex.UI.CLI;
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.Service
{
	interface IServer
	{
		/// <summary>
		/// Gets the local endpoint.
		/// </summary>
		System.Net.IPEndPoint LocalEndPoint { get; }

		SilentModeSession SilentModeSession { get; }

		/// <summary>
		/// Indicates if the server is listening.
		/// </summary>
		bool? IsListening { get; }


		/// <summary>
		/// Starts accepting connections.
		/// </summary>
		void Listen(ITextOutFlow outflow);

		/// <summary>
		/// Stops the service.
		/// </summary>
		void Stop();
	}
}
