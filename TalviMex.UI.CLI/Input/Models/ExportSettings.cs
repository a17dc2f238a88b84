/*
 * Normalizes the export extension to exactly one leading dot, e.g. "pdf" and "..pdf" both become
 * ".pdf".
 */
namespace TalviMex.UI.CLI.Input.Models
{
	public class ExportSettings
	{
		public string FileExtension { get; }
		public string Options { get; }


		public ExportSettings(ISilentModeCommandLine commandLine)
		{
			FileExtension = "." + commandLine.Parsed.ValueOf(SilentModeArgs.Export).TrimStart(new[] { '.' });
			Options = commandLine.Parsed.ValueOf(SilentModeArgs.ExportOptions);
		}
	}
}
