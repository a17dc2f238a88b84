/*
 * Sub-option of an argument, adding a display title.
 */
namespace TalviMex.UI.CLI.Input.Syntax
{
	public interface ICmdArgOption : ICmdOption
	{
		string Title { get; }
	}
}
