/*
 * Reads account options into read-only settings; the server and username are null when absent.
 * RetainPassword is set only when a username is given and its option equals "True" in any letter
 * case, and RandomizeInstallationId needs the same text in its own option.
 */
namespace TalviMex.UI.CLI.Input.Models
{
	public class AccountSettings
	{
		internal bool RandomizeInstallationId { get; }

		public string ServerUrl { get; }
		public string Username { get; }
		public bool RetainPassword { get; }


		public AccountSettings(IProgramCommandLine commandLine)
		{
			ServerUrl = commandLine.GetOption(ProgramArgs.AccountOptions.Server, null);
			Username = commandLine.GetOption(ProgramArgs.AccountOptions.Username, null);
			if (!string.IsNullOrEmpty(Username) && string.Equals(commandLine.GetOption(ProgramArgs.AccountOptions.RetainPassword), bool.TrueString, System.StringComparison.OrdinalIgnoreCase))
			{
				RetainPassword = true;
			}
			if (string.Equals(commandLine.GetOption(ProgramArgs.AccountOptions.RndEnvId), bool.TrueString, System.StringComparison.OrdinalIgnoreCase))
			{
				RandomizeInstallationId = true;
			}
		}
	}
}
