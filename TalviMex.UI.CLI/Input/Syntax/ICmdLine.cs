/*
 * Parsed command line: raw tokens, values of recognized arguments keyed by name, and the remaining
 * tokens as paths with resolved and unresolved counts.
 */
using System.Collections.Generic;

namespace TalviMex.UI.CLI.Input.Syntax
{
	public interface ICmdLine
	{
		ICmdLineList<string> Args { get; }
		ICmdArgSet SupportedArgs { get; }
		ICmdLineList<ICmdPath> Paths { get; }
		int NumResolvedPaths { get; }
		int NumUnresolvedPaths { get; }

		IDictionary<string, string> Data { get; }


		bool Exists(ICmdArg cmd);
		string ValueOf(ICmdArg cmd);

		string ToString(ICmdArgSet supportedArgs);
	}
}
