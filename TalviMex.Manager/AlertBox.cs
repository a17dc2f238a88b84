/*
 * Passes alert messages to the current session's ShowAlert, with an empty title by default.
 */
namespace TalviMex.Manager
{
	public class AlertBox
	{
		public static void Show(string message)
		{
			Show(message, string.Empty);
		}

		public static void Show(string message, string title)
		{
			SessionsManager.Current.Specifics.ShowAlert(message, title);
		}
	}
}
