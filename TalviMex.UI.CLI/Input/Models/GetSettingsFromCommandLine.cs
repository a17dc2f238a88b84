/*
 * Parameterless factory delegate that produces settings of the given type.
 */
namespace TalviMex.UI.CLI.Input.Models
{
	public delegate TSettings GetSettingsFromCommandLine<TSettings>();
}
