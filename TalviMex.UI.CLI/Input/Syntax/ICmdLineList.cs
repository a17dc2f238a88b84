/*
 * Read-only, indexed, countable sequence used for tokens, paths and arguments.
 */
using System.Collections.Generic;

namespace TalviMex.UI.CLI.Input.Syntax
{
	public interface ICmdLineList<T> : IEnumerable<T>
	{
		int Count { get; }

		T this[int index] { get; }
	}
}
