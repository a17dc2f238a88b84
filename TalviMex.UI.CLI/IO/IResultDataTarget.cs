/*
 * Result data target: opens a stream for output or takes in a given stream.
 */
using System.IO;

namespace TalviMex.UI.CLI.IO
{
	public interface IResultDataTarget
	{
		Stream OpenResultDataStream();
		void AcquireResultData(Stream stream);
	}
}
