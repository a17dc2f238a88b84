/*
 * Option base with a name fixed at construction, a settable description and required flag;
 * subclasses format help, ToString returns the name.
 */
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI.Input.Syntax
{
	public abstract class CmdOption : ICmdOption
	{
		public string Name { get; }
		public string Description { get; set; }
		public bool IsRequired { get; set; }


		protected CmdOption(string name)
		{
			Name = name;
		}


		public abstract void FormatHelpText(ITextOutFlow outflow, bool includeDescription);


		public override string ToString() => Name;
	}
}
