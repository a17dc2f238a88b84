/*
 * Reads the printer name; "default" in any letter case becomes an empty name, and any other value
 * is kept unchanged.
 */
namespace TalviMex.UI.CLI.Input.Models
{
	public class PrintingSettings
	{
		public string PrinterName { get; }


		public PrintingSettings(ISilentModeCommandLine commandLine)
		{
			string printerName = commandLine.Parsed.ValueOf(SilentModeArgs.Print);
			if (printerName.Equals("default", System.StringComparison.InvariantCultureIgnoreCase))
			{
				PrinterName = string.Empty;
			}
			else
			{
				PrinterName = printerName;
			}
		}
	}
}
