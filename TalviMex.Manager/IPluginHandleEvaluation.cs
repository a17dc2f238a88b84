using System.Collections.Generic;

namespace TalviMex.Manager
{
	/// <summary>
	/// A plug-in that evaluates terms of its own; it names them for the session.
	/// </summary>
	public interface IPluginHandleEvaluation : IPlugin
	{
		IEnumerable<TermInfo> GetTermsHandled(SessionProfile sessionProfile);
	}
}
