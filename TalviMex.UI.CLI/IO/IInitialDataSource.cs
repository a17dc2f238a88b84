/*
 * Supplies a stream of initial data, opened on demand.
 */
using System.IO;

namespace TalviMex.UI.CLI.IO
{
	public interface IInitialDataSource
	{
		Stream OpenInitialDataStream();
	}
}
