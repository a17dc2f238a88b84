/*
 * Describes an open connection to a service process by its endpoint and version; it must be
 * disposed after use.
 */
using System;
using System.Net;
using TalviMex.UI.Service.Api.Com;

namespace TalviMex.UI.Service.Api
{
	public interface IServiceConnection : ISMathServiceConnection, IDisposable
	{
		IPEndPoint ServiceEndPoint { get; }
		
		Version ServiceVersion { get; }
	}
}
