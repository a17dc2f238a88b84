/*
 * Common option contract: name, description, required flag, and help formatting that can include
 * the description.
 */
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI.Input.Syntax
{
	public interface ICmdOption
	{
		string Name { get; }
		string Description { get; }
		bool IsRequired { get; }

		void FormatHelpText(ITextOutFlow outflow, bool includeDescription);
	}
}
