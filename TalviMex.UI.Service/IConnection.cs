/*
 * Contract for serving one accepted client connection and reporting its remote address.
 */
namespace TalviMex.UI.Service
{
	interface IConnection
	{
		/// <summary>
		/// Remote endpoint address.
		/// </summary>
		System.Net.IPEndPoint RemoteEndPoint { get; }


		/// <summary>
		/// Serves the connection.
		/// </summary>
		void Serve();
	}
}
